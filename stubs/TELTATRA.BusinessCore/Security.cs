// Stand-in for TELTATRA.BusinessCore's security helpers, which NavigationHelper only registers
// and hands on.

using TELTATRA.BusinessCore.Interfaces;

namespace TELTATRA.BusinessCore.Security
{
    public class CryptoHelper : ICryptoHelper
    {
    }

    public class CertificateManager : ICertificateManager
    {
    }
}
