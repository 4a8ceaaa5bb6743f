// Stand-in for TELTATRA.BusinessCore's endpoint factories, which NavigationHelper only registers.

using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.BusinessCore.Factories
{
    public class EndpointFactory : IEndpointFactory
    {
    }

    public class NavigationEndpointFactory : INavigationEndpointFactory
    {
    }
}
