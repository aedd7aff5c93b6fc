/*
 * Edits the application configuration. Open reads the Config from the configuration file, or
 * builds a default when the file is missing or the user accepts a default after a read error, and
 * binds it as DataContext. Changing the static or market database type shows either the path field
 * or the server field for that database. Export copies the appearance choices into the model and
 * writes it back to the file.
 */
using TalriTia;
using CustomUI;
using System;
using System.Windows;
using System.Windows.Controls;
using WinApp.Utils;


namespace WinApp.Views
{
    public partial class ConfigureDbView : UserControl
    {
        Config model;
       
        public ConfigureDbView()
        {
            InitializeComponent();
            Open();
        }

        /// <summary>
        /// Clears whichever TextBox raised the event.
        /// </summary>
        private void EraseContent(object sender, RoutedEventArgs e)
        {
            ((TextBox)sender).Text = "";
        }

        private void StaticDb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // true selects the static database controls and false the market ones.
            SetVisibility(true);
        }

        private void MarketDb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetVisibility(false);
        }

        /// <summary>
        /// Returns the same Config instance that is bound to the view, after writing it to the
        /// file. Any failure is rethrown with a "Could not save configuration" prefix on its
        /// message.
        /// </summary>
        public Config Export()
        {
            try
            {
                model.AccentColor = appearanceView.SelectedAccent;
                model.Theme = appearanceView.SelectedTheme;
                model.FontSize = appearanceView.SelectedFontSize;

                WinDb.ExportToFile(model);
                return model;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("Could not save configuration \n" + ex.Message); ;
            }
        }

        private void Open()
        {
            if (!FileManager.FileExists(WinDb.ConfigurationFile()))
            {
                // A missing file silently falls back to the default, with no prompt.
                model = Default();
            }
            else
            {
                try
                {
                    model = WinDb.ReadConfigFromFile();
                }
                catch (System.Exception ex)
                {
                    string msg = "Configuration file corrupted \n" + ex.Message + "\n";
                    msg += "Do you want to use the default configuration?";
                    // On a read error the user chooses. Refusing the default throws, and when
                    // called from the constructor this ends construction of the view.
                    if (Prompt.OKCancel("Configuration error", msg))
                    {
                        model = Default();
                    }
                    else
                    {
                        throw new Exception("Configuration file corrupted, default configuration refused");
                    }
                }
            }

            this.DataContext = model;
        }
        private void SetVisibility(bool isStatic)
        {
            if (isStatic)
            {
                SetDbVisibility(staticType, staticPath, staticServer);
            }
            else
            {
                SetDbVisibility(marketType, marketPath, marketServer);
            }
        }

        private void SetDbVisibility(ComboBox typeBox, UIElement path, UIElement server)
        {
            // Both fields are hidden first, so exactly one ends up visible. "XML" shows the path
            // field; any other value, including no selection, shows the server field.
            path.Visibility = Visibility.Collapsed;
            server.Visibility = Visibility.Collapsed;
            if (((String)typeBox.SelectedValue) == "XML")
            {
                path.Visibility = Visibility.Visible;
            }
            else
            {
                server.Visibility = Visibility.Visible;
            }
        }

        private Config Default()
        {
            Config model = new Config();
            model.SystemDate = App.BuildDate;
            model.AccentColor = "Turquoise";
            model.Theme = "Dark";
            model.FontSize = "Large";
            // Overwrites the BuildDate value set above, so a default configuration always starts
            // at this fixed date.
            model.SystemDate = new Date("28/09/2012");
            String desktopPath = FileManager.DesktopPath();

            // Both databases default to the XML type stored on the desktop, with empty name and
            // server.
            model.StaticDatabase = new DbConfig()
            {
                Type = "XML",
                Path = desktopPath,
                Name = "",
                Server = "",
            };

            model.MarketDatabase = new DbConfig()
            {
                Type = "XML",
                Path = desktopPath,
                Name = "",
                Server = "",
            };

            model.ShowStartPage = true;

            return model;
        }

    }
}
