using System.Windows;
using System.Windows.Media;
using CertificateHelper.Interfaces;

namespace WIN_911_Account_Editor.Managers
{
    /// <summary>
    /// Puts the theme's brushes into the application's resources, where the windows take them as
    /// dynamic resources.
    /// </summary>
    public class Win911ThemeManager
    {
        public const string BackgroundBrushKey = "BackgroundBrush";
        public const string ForegroundBrushKey = "ForegroundBrush";

        public static Win911ThemeManager Singleton { get; } = new Win911ThemeManager();

        /// <summary>
        /// With usePreferences the settings' "IsDarkTheme" decides; otherwise darkThemePreference.
        /// </summary>
        public void InitializeTheme(IBaseSettings settings, bool usePreferences, bool darkThemePreference)
        {
            var isDarkTheme = usePreferences ? settings.TryGetValue("IsDarkTheme", false) : darkThemePreference;

            Application.Current.Resources[BackgroundBrushKey] = isDarkTheme ? new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x30)) : Brushes.White;
            Application.Current.Resources[ForegroundBrushKey] = isDarkTheme ? Brushes.White : Brushes.Black;
        }
    }
}
