/*
 * Sets up the WPF application. The constructor creates settings, starts the logger with a
 * session-start entry, and resolves the UI culture for both the app's and the certificate helper's
 * string resources. It then applies the saved theme, all before any window exists. OnStartup hooks
 * three global exception sources and then shows the main window. Every caught exception is logged,
 * and dispatcher and app-domain failures are also shown in an error dialog.
 */
#region

using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using WIN_911_Account_Editor.Log;
using WIN_911_Account_Editor.Managers;
using WIN_911_Account_Editor.Resources;
using WIN_911_Account_Editor.Settings;
using CertificateHelper;

#endregion

namespace WIN_911_Account_Editor
{
    public partial class App
    {
        public const string Name = "TorbeTix Security Configuration";
        public static AppSettings Settings { get; private set; }
        private Logger Logger = new Logger();
        private MainWindow _mainWindow;

        /// <summary>
        /// Order matters here: the logger and the theme both read Settings, so it is created first.
        /// The theme falls back to light (false) when "IsDarkTheme" is missing.
        /// </summary>
        public App()
        {
            //create settings
            Settings = new AppSettings(null, null);

            //load up logger class
            Logger.InitializeLogger(Settings);

            //log that the system has started up
            Logger.DoLog(LogType.INFO, 0, 0, $"***************      {Name} {Assembly.GetExecutingAssembly().GetName().Version} session started      ***************");

            //load up culture manager and string resources
            StringResources.Culture = Task.Run(() => CultureManagerProgramData.GetCultureInfo()).Result;

            // The helper library is given the culture resolved just above, so its strings match
            // the app's language.
            CertificateHelper.Resources.HelperStringResources.Culture = StringResources.Culture;

            //initialize the theme
            Win911ThemeManager.Singleton.InitializeTheme(Settings, usePreferences: false, darkThemePreference: Settings.TryGetValue<bool>("IsDarkTheme", false));
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Handlers are attached before MainWindow is built, so failures during its
            // construction are also caught.
            SetupExceptionHandling();

            _mainWindow = new MainWindow();

            _mainWindow.Show();
        }

        private void SetupExceptionHandling()
        {
            AppDomain.CurrentDomain.UnhandledException += ShowErrorMessage;
            DispatcherUnhandledException += ShowErrorMessage;
            // Unobserved task exceptions are only logged, with no dialog.
            TaskScheduler.UnobservedTaskException += ShowErrorMessage;
        }

        private void ShowErrorMessage(object s, UnobservedTaskExceptionEventArgs e)
        {
            Logger.LogException(e.Exception, 0);
        }

        private void ShowErrorMessage(object s, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.LogException(e.Exception, 0);

            Helpers.RadDialog.Show(_mainWindow, e.Exception.ToString(), null, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void ShowErrorMessage(object s, UnhandledExceptionEventArgs e)
        {
            Logger.Log(LogType.ERROR, e.ExceptionObject.ToString());

            // If this fires while MainWindow is still being constructed, _mainWindow is still null
            // and is passed as the owner.
            Helpers.RadDialog.Show(_mainWindow, e.ExceptionObject.ToString(), null, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
