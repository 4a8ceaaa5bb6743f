/*
 * Fetches the module map from a navigation service, stores it as one string value in the registry
 * and reports the outcome through the process exit code. Main first clears the registry value. It
 * then starts a generic host whose container supplies the module helper and its dependencies,
 * reads the target machine and an optional port from the arguments, queries the service and writes
 * the flattened list back. Each failure path sets its own ResponseType code and returns, and
 * anything thrown without being caught lower down ends as GeneralError.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Win32;
using ProtoBuf.Meta;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using TELTATRA.BusinessCore.Defaults;
using TELTATRA.BusinessCore.Discovery;
using TELTATRA.BusinessCore.Factories;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.BusinessCore.Interfaces.Services;
using TELTATRA.BusinessCore.MessageData;
using TELTATRA.BusinessCore.Security;
using TELTATRA.Extensions;

namespace NavigationHelper
{
    class Program
    {
        private static IHost _serviceHost;
        private const string NetworkMapKey = "NetworkMap";
        private const string FullKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Classes\CLSID\{28348216-4658-427C-AD63-EBADD20F1ED2}";

        static async Task Main(string[] args)
        {
            try
            {
                // Lets protobuf-net serialize types that expose Parse and ToString as strings;
                // this is set before any service is built.
                RuntimeTypeModel.Default.AllowParseableTypes = true;
                // Makes the executable's folder the working directory, so the relative settings
                // file added in TryStartingServices is found there and not in the folder the tool
                // was launched from.
                Directory.SetCurrentDirectory(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString());

                // Clearing the value first means a later failure leaves it empty rather than
                // holding the previous run's map.
                if (!TrySetWin911RegistryValue(NetworkMapKey, string.Empty))
                {
                    Environment.ExitCode = (int)ResponseType.ErrorWritingToRegistry;
                    return;
                }

                // start to host service
                var startSuccess = await TryStartingServices();

                if (!startSuccess.Succeeded)
                {
                    Logger.LogException(new Exception(startSuccess.Error));
                    Environment.ExitCode = (int) ResponseType.ErrorHostingService;
                    return;
                }

                Logger.Log(LogType.Info, "Starting to get modules information from navigation service...");
                var serverHelper = _serviceHost.Services.GetRequiredService<IModuleInfoHelper>();


                // The host is already running here, so a missing machine name still starts the
                // services before the tool exits with InvalidArgument.
                var targetMachineName = args.Length > 0 ? args[0] : null;
                if (string.IsNullOrEmpty(targetMachineName))
                {
                    Logger.Log(LogType.Error, "Target machine name is not specified.");
                    Environment.ExitCode = (int)ResponseType.InvalidArgument;
                    return;
                }

                // A missing or non-numeric second argument falls back to 4020; for example, the
                // args "srv01 abc" query srv01 on 4020.
                if (!int.TryParse(args.Length > 1 ? args[1] : null, out int navigationPort))
                    navigationPort = 4020;

                var modulesResult = await serverHelper.GetNavigationModules(targetMachineName, navigationPort);

                if (!modulesResult.Succeeded)
                {
                    Logger.Log(LogType.Error, "Failed to get modules information from navigation service. Error: " + modulesResult.Error);
                    Environment.ExitCode = (int)ResponseType.UnableToGetModuleMap;
                    return;
                }

                var modules = modulesResult.Result;
                Logger.Log(LogType.Info, $"Found {modules.Count} modules on {targetMachineName}.");

               
                if (!TryWritingModulesToRegistry(modules))
                {
                    Environment.ExitCode = (int)ResponseType.ErrorWritingToRegistry;
                    return;
                }

                Environment.ExitCode = (int)ResponseType.Success;
            }
            catch (Exception ex)
            {
                // This also catches failures from Build in TryStartingServices, which runs outside
                // that method's own try.
                Logger.LogException(ex);
                Environment.ExitCode = (int)ResponseType.GeneralError;
            }
        }
        private static async Task<GenericResult> TryStartingServices()
        {
            _serviceHost = Host.CreateDefaultBuilder()
                .ConfigureAppConfiguration(app => { app.AddJsonFile(AppSettings.AppSettingsFileName); })
                .ConfigureServices((context, services) => ConfigureServices(context.Configuration, services)).Build();

            // The logger is initialized after Build but before StartAsync, so start-up failures
            // below can be logged.
            Logger.InitializeLogger(_serviceHost.Services.GetService<IAppSettings>());

            try
            {
                await _serviceHost.StartAsync(default);
                return new GenericResult { Succeeded = true };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return new GenericResult { Succeeded = false, Error = ex.ToString() };
            }
        }

        private static void ConfigureServices(IConfiguration contextConfiguration, IServiceCollection services)
        {
            // Every registration is a singleton, so one navigation invoker is shared by all its
            // consumers; the open generic entries resolve the
            // INavigationInvoker<INavigationMapService> that ModuleInfoHelper needs.
            services.AddSingleton<IAppSettings, AppSettings>()
                .AddSingleton<ILogger, RuntimeLogger>()
                .AddSingleton<ICryptoHelper, CryptoHelper>()
                .AddSingleton<ICertificateManager, CertificateManager>()
                .AddSingleton<INavigationEndpointProvider, NavigationEndpointProvider>()
                .AddSingleton<IEndpointFactory, EndpointFactory>()
                .AddSingleton<INavigationEndpointFactory, NavigationEndpointFactory>()
                .AddSingleton(typeof(IInvoker<>), typeof(Invoker<>))
                .AddSingleton(typeof(IEndpointInvoker<>), typeof(EndpointInvoker<>))
                .AddSingleton(typeof(INavigationInvoker<>), typeof(NavigationInvoker<>))
                .AddSingleton<IAsyncLockFactory, AsyncLockFactory>()
                .AddSingleton<IModuleInfoHelper, ModuleInfoHelper>();
        }

        /// <summary>
        /// Flattens the modules into machine|type|system entries, each followed by a comma; for
        /// example, two modules give "A|Navigation|S1,B|T2|S2,". An empty list yields an empty
        /// string, which clears the value.
        /// </summary>
        private static bool TryWritingModulesToRegistry(List<ModuleInformation> modules)
        {
            StringBuilder moduleBuilder = new StringBuilder();
            foreach (var module in modules)
            {
                moduleBuilder.Append($"{module.MachineName}|{module.Type}|{module.System},");
            }

            return TrySetWin911RegistryValue(NetworkMapKey, moduleBuilder.ToString());
        }

        public static bool TrySetWin911RegistryValue(string valueName, string value)
        {
            try
            {
                // Null or whitespace is stored as an empty string, because Registry.SetValue
                // rejects a null value.
                if (string.IsNullOrWhiteSpace(value))
                    value = "";

                // Registry.SetValue creates the key if it is absent; any exception, such as
                // missing rights, is logged and reported as false.
                Registry.SetValue(FullKey, valueName, value, RegistryValueKind.String);
                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error writing to registry.");
                return false;
            }

        }
    }

    internal interface IModuleInfoHelper
    {
        Task<GenericResult<List<ModuleInformation>>> GetNavigationModules(string navigationMachineName, int port);
    }

    /// <summary>
    /// Process exit codes set by Main; 0 means the map was written.
    /// </summary>
    public enum ResponseType
    {
        Success = 0,
        InvalidArgument = 1,
        GeneralError = 2,
        ErrorHostingService = 3,
        UnableToGetModuleMap = 4,
        ErrorWritingToRegistry = 5
    }
}
