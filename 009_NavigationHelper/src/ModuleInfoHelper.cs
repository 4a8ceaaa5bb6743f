/*
 * Queries a navigation service on a given machine and port for the modules it knows about.
 * ModuleInfoHelper builds a short-lived Endpoint from the injected settings, certificate manager,
 * logger and lock factory. It passes that endpoint, with a GetAllModulesInformation call, to the
 * shared navigation invoker and returns the invoker's result unchanged. NoActionPortMismatch is a
 * port-mismatch handler that does no work and reports a new GenericResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.Interfaces.Services;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.Security;
using TELTATRA.Extensions;

namespace NavigationHelper
{
    class ModuleInfoHelper : IModuleInfoHelper
    {
        private readonly IAppSettings _appSettings;
        private readonly ILogger _logger;
        private readonly ICertificateManager _certificateManager;
        private readonly INavigationInvoker<INavigationMapService> _navigationInvoker;
        private readonly IAsyncLockFactory _lockFactory;

        public ModuleInfoHelper(IAppSettings appSettings, ILogger logger, ICertificateManager certificateManager, INavigationInvoker<INavigationMapService> navigationInvoker, IAsyncLockFactory lockFactory)
        {
            _lockFactory = lockFactory;
            _appSettings = appSettings;
            _logger = logger;
            _certificateManager = certificateManager;
            _navigationInvoker = navigationInvoker;
        }

        public async Task<GenericResult<List<ModuleInformation>>> GetNavigationModules(string navigationMachineName, int port)
        {
            var navigationEndpoint = GetNavigationEndpoint(navigationMachineName, port);

            // The await sits inside the using, so the endpoint is disposed only after the remote
            // call has finished.
            using (navigationEndpoint)
            {
                // The invoker is registered as a singleton, so this flag also stays false for any
                // later caller of the same invoker.
                _navigationInvoker.IsPortMismatchHandled = false;
                return await _navigationInvoker.TryInvokeAsync(async s => await s.GetAllModulesInformation(), navigationEndpoint);
            }

        }

        private Endpoint GetNavigationEndpoint(string navigationMachineName, int port)
        {
            // The module record only describes the target: its Type is fixed to Navigation and no
            // System is set.
            return new Endpoint(new ModuleInformation { Type = "Navigation", MachineName = navigationMachineName, Port = port }, _lockFactory, _appSettings, _certificateManager, _logger);
        }
    }


    public class NoActionPortMismatch : IPortMismatch
    {
        public ValueTask<GenericResult> HandlePortMismatch(IEndpoint endpoint)
        {
            return ValueTask.FromResult(new GenericResult());
        }
    }
}
