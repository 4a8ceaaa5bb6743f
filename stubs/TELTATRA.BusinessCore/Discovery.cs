// Stand-in for TELTATRA.BusinessCore's discovery: an endpoint is a plain gRPC channel to a module,
// and the navigation invoker calls a code-first gRPC service over it.

using System;
using System.Threading.Tasks;
using Grpc.Net.Client;
using ProtoBuf.Grpc.Client;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.Extensions;

namespace TELTATRA.BusinessCore.Discovery
{
    /// <summary>
    /// Opens an HTTP/2 channel without TLS to http://MachineName:Port; the lock factory, settings,
    /// certificate manager and logger are taken as the framework's Endpoint takes them.
    /// </summary>
    public class Endpoint : IEndpoint
    {
        public Endpoint(ModuleInformation moduleInformation, IAsyncLockFactory lockFactory, IAppSettings appSettings,
            ICertificateManager certificateManager, ILogger logger)
        {
            Channel = GrpcChannel.ForAddress($"http://{moduleInformation.MachineName}:{moduleInformation.Port}");
        }

        public GrpcChannel Channel { get; }

        public void Dispose()
        {
            Channel.Dispose();
        }
    }

    public class NavigationEndpointProvider : INavigationEndpointProvider
    {
    }

    public class Invoker<TService> : IInvoker<TService>
    {
    }

    public class EndpointInvoker<TService> : IEndpointInvoker<TService>
    {
    }

    public class NavigationInvoker<TService> : INavigationInvoker<TService> where TService : class
    {
        /// <summary>
        /// The stand-in never handles a port mismatch: every failure comes back as a failed result.
        /// </summary>
        public bool IsPortMismatchHandled { get; set; }

        public async Task<TResult> TryInvokeAsync<TResult>(Func<TService, Task<TResult>> operation, IEndpoint endpoint)
            where TResult : GenericResult, new()
        {
            try
            {
                return await operation(endpoint.Channel.CreateGrpcService<TService>());
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"Failed to call {typeof(TService).Name}");
                return new TResult { Succeeded = false, Error = ex.Message };
            }
        }
    }
}
