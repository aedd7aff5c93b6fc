/*
 * Holds the appearance panel's choices: 19 named accent colours, the Dark and Light themes and two
 * font sizes. The constructor builds these lists, then preselects the entries that match
 * AppearanceManager.Current, falling back to the first entry of a list when nothing matches.
 */
using System.Linq;
using System.Windows.Media;
using FirstFloor.ModernUI.Presentation;

namespace WinApp.Views
{
    /// <summary>
    /// Choices of the appearance panel: accent colour (a WPF colour name), theme and font size.
    /// They start at the appearance in use; nothing is applied until the configuration is.
    /// </summary>
    public class AppearanceViewModel
    {
        public class Accent
        {
            public string Name { get; set; }
            public Color Color { get; set; }
        }

        public class Theme
        {
            public string DisplayName { get; set; }
            public System.Uri Source { get; set; }
        }

        public AppearanceViewModel()
        {
            string[] names = { "Turquoise", "Green", "LimeGreen", "Teal", "DodgerBlue", "Blue", "DarkBlue", "Indigo",
                               "Purple", "Magenta", "Crimson", "Red", "OrangeRed", "Orange", "Gold", "SaddleBrown",
                               "Olive", "SteelBlue", "SlateGray" };
            // ColorConverter turns each WPF colour name into its Color, so "DodgerBlue" gives that
            // named colour's RGB value.
            AccentColors = names.Select(n => new Accent { Name = n, Color = (Color)ColorConverter.ConvertFromString(n) }).ToArray();
            Themes = new Theme[]
            {
                new Theme { DisplayName = "Dark", Source = AppearanceManager.DarkThemeSource },
                new Theme { DisplayName = "Light", Source = AppearanceManager.LightThemeSource }
            };
            FontSizes = new string[] { "Large", "Small" };

            AppearanceManager current = AppearanceManager.Current;
            // Colours match by exact Color equality, so a current accent colour outside this list
            // selects Turquoise.
            SelectedAccentColor = AccentColors.FirstOrDefault(a => a.Color == current.AccentColor) ?? AccentColors[0];
            // Themes match by Uri equality; a current theme that is neither built-in source
            // selects Dark.
            SelectedTheme = Themes.FirstOrDefault(t => t.Source.Equals(current.ThemeSource)) ?? Themes[0];
            // Holds the text form of the current font size, which the FontSizes strings are
            // compared with.
            SelectedFontSize = current.FontSize.ToString();
        }

        public Accent[] AccentColors { get; private set; }
        public Theme[] Themes { get; private set; }
        public string[] FontSizes { get; private set; }

        public Accent SelectedAccentColor { get; set; }
        public Theme SelectedTheme { get; set; }
        public string SelectedFontSize { get; set; }
    }
}
