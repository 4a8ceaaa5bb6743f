// Stand-in for TELTATRA.BusinessCore's interfaces, with only the members that NavigationHelper
// calls; an interface that it only registers or hands on holds none.

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Grpc.Net.Client;
using ProtoBuf.Grpc.Configuration;
using TELTATRA.BusinessCore.MessageData;

namespace TELTATRA.BusinessCore.Interfaces
{
    public interface IAppSettings
    {
    }

    public interface ILogger
    {
    }

    public interface ICryptoHelper
    {
    }

    public interface ICertificateManager
    {
    }

    public interface INavigationEndpointProvider
    {
    }

    public interface IEndpointFactory
    {
    }

    public interface INavigationEndpointFactory
    {
    }

    public interface IInvoker<TService>
    {
    }

    public interface IEndpointInvoker<TService>
    {
    }

    public interface INavigationInvoker<TService>
    {
        bool IsPortMismatchHandled { get; set; }

        Task<TResult> TryInvokeAsync<TResult>(Func<TService, Task<TResult>> operation, IEndpoint endpoint)
            where TResult : GenericResult, new();
    }

    public interface IEndpoint : IDisposable
    {
        GrpcChannel Channel { get; }
    }

    public interface IPortMismatch
    {
        ValueTask<GenericResult> HandlePortMismatch(IEndpoint endpoint);
    }
}

namespace TELTATRA.BusinessCore.Interfaces.Services
{
    /// <summary>
    /// The navigation service's contract, served over code-first gRPC.
    /// </summary>
    [Service("TELTATRA.BusinessCore.NavigationMapService")]
    public interface INavigationMapService
    {
        Task<GenericResult<List<ModuleInformation>>> GetAllModulesInformation();
    }
}
