using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;
using TalriTia;

namespace WinApp
{
    /// <summary>
    /// The application: its name, version and build date, and the session's configuration
    /// (appearance, system date and databases).
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Upload quotes writes its boxes as they are typed: the boxes keep the text typed so
            // far ("0.", "1/9/2") instead of showing back the value it was read as.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
        }

        public static string AppName
        {
            get { return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product; }
        }

        public static string VersionNumber
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// The day the program file was written.
        /// </summary>
        public static Date BuildDate
        {
            get { return new Date(File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location)); }
        }

        /// <summary>
        /// The session's date: new views price and look up quotes on it.
        /// </summary>
        public static Date SystemDate { get; private set; }

        /// <summary>
        /// Applies a configuration to the session: theme ("Dark" or "Light"), accent colour (a
        /// colour name), font size ("Large" or "Small"), system date and databases. Null applies
        /// the default configuration.
        /// </summary>
        public static void UpdateConfiguration(Config config)
        {
            if (config == null) config = new Config();

            AppearanceManager appearance = AppearanceManager.Current;
            appearance.ThemeSource = config.Theme == "Light" ? AppearanceManager.LightThemeSource : AppearanceManager.DarkThemeSource;
            appearance.AccentColor = (Color)ColorConverter.ConvertFromString(config.AccentColor);
            appearance.FontSize = config.FontSize == "Small" ? FirstFloor.ModernUI.Presentation.FontSize.Small : FirstFloor.ModernUI.Presentation.FontSize.Large;

            SystemDate = config.SystemDate;
            WinDb.Connect(config);
        }

        public static MainWindow GetMainWindow()
        {
            return (MainWindow)Current.MainWindow;
        }
    }
}
