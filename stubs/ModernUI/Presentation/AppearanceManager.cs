// Stand-in for FirstFloor.ModernUI's AppearanceManager: applies a theme (a resource dictionary of
// window colours), an accent colour and a font size to the application's resources, where the
// styles pick them up as DynamicResource "WindowBackground", "WindowText", "AccentColor",
// "Accent" and "DefaultFontSize".
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace FirstFloor.ModernUI.Presentation
{
    public enum FontSize
    {
        Large,
        Small
    }

    public class AppearanceManager
    {
        public static readonly Uri DarkThemeSource = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Dark.xaml", UriKind.Relative);
        public static readonly Uri LightThemeSource = new Uri("/FirstFloor.ModernUI;component/Assets/ModernUI.Light.xaml", UriKind.Relative);

        private const string ThemeKey = "WindowBackground";

        private static readonly AppearanceManager current = new AppearanceManager();

        private AppearanceManager() { }

        public static AppearanceManager Current
        {
            get { return current; }
        }

        /// <summary>
        /// The theme dictionary in use; setting it replaces the application's theme dictionary
        /// (the merged dictionary that holds "WindowBackground") with the one at the given source.
        /// </summary>
        public Uri ThemeSource
        {
            get
            {
                ResourceDictionary theme = ThemeDictionary();
                return theme != null ? theme.Source : null;
            }
            set
            {
                ResourceDictionary old = ThemeDictionary();
                var dictionaries = Application.Current.Resources.MergedDictionaries;
                dictionaries.Add(new ResourceDictionary { Source = value });
                if (old != null)
                {
                    dictionaries.Remove(old);
                }
            }
        }

        public Color AccentColor
        {
            get
            {
                object color = Application.Current.Resources["AccentColor"];
                return color is Color ? (Color)color : Colors.Transparent;
            }
            set
            {
                Application.Current.Resources["AccentColor"] = value;
                Application.Current.Resources["Accent"] = new SolidColorBrush(value);
            }
        }

        public FontSize FontSize
        {
            get
            {
                object size = Application.Current.Resources["DefaultFontSize"];
                return size is double && (double)size < 13D ? FontSize.Small : FontSize.Large;
            }
            set
            {
                Application.Current.Resources["DefaultFontSize"] = value == FontSize.Small ? 11D : 13D;
            }
        }

        private static ResourceDictionary ThemeDictionary()
        {
            return Application.Current.Resources.MergedDictionaries.FirstOrDefault(d => d.Contains(ThemeKey));
        }
    }
}
