/*
 * Main application window that opens object views as tabs in an AvalonDock document pane. Handlers
 * build a view directly, through a tag-keyed factory, or by looking up an object's stored type in
 * the configuration database, then pass it to AddTab, which wraps it in a LayoutDocument and
 * selects it. Most handlers catch exceptions and report them through Prompt.Error instead of
 * letting them propagate. On load, configuration is read from WinDb and handed to App, with a null
 * fallback when that fails. tabControl_ChildrenCollectionChanged swaps between backWindow and the
 * docking manager depending on whether any document is open.
 */
using TalriTia;
using TalriTia.Market;
using TalriTia.Trades;
using CustomUI;
using FirstFloor.ModernUI.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using WinApp.Views;
using System.Diagnostics;
using WinApp.Utils;
using Xceed.Wpf.AvalonDock.Layout;

namespace WinApp
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // FindResource throws if the key is not found, and the `as` cast yields null if the
            // resource is not a Style, so Style would then be set to null.
            var style = FindResource("BlankWindow") as Style;
            Style = style;

            Padding = new Thickness(0.0);
            Title = App.AppName;

            // Configuration is loaded in the Loaded handler rather than here, so the docking
            // manager and tabControl are ready before AddTab or an error prompt runs.
            Loaded += OnLoaded;
            _dockingManager.Theme = new AvalonDock.Themes.ChromeTheme();

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from reading the configuration, applying it or building the start
                // page falls through to the catch block below.
                Config fSettings = WinDb.Configuration();
                App.UpdateConfiguration(fSettings);
                // On the normal path the start page opens only when the stored setting asks for
                // it.
                if (fSettings.ShowStartPage)
                {
                    AddTab(new Views.StartPageView(), "Start page");
                }
            }
            catch(Exception ex)
            {
                // On failure, null is passed to App.UpdateConfiguration and the start page is
                // added whatever the setting says. An exception thrown after a successful
                // UpdateConfiguration call, such as one from the start page, also lands here and
                // replaces that configuration with null.
                Prompt.Error("Configuration not found, starting with default. \n" + ex.Message);
                App.UpdateConfiguration(null);
                AddTab(new Views.StartPageView(), "Start page");
            }

        }

        private void OpenObject_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sending control's Tag is both the factory key and the tab title. A sender
                // that is not a Control, or one with a null Tag, throws here and is reported
                // through the catch block.
                string fTag = ((Control)sender).Tag.ToString();
                ObjectView fView;
                // When GetView returns false, no tab is opened and no message is shown.
                if (FactoryFactory.GetView(fTag, out fView))
                {
                    AddTab(fView, fTag);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open object \n" + ex.Message);
            }
        }

        private void OpenZeroCurve_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                YieldCurveViewFactory zrCurveFactory = new YieldCurveViewFactory();
                ObjectView fView;
                // As with GetView, a false result leaves the window unchanged without a prompt.
                if (zrCurveFactory.GetZeroRateView(out fView))
                {
                    AddTab(fView, "Zero-Rate Curve");
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open object \n" + ex.Message);
            }
        }

        public void OpenCurve(string id)
        {
            try
            {
                // Id to stored type for the Curves category, then the factory maps that type to a
                // tag, and OpenView builds the view for that tag and id. The tag becomes the tab
                // title. The other public Open methods repeat this lookup for their own category
                // and factory.
                string fType = WinDb.ConfigDb.ObjectType(id, ObjectCategory.Curves);
                YieldCurveViewFactory zrCurveFactory = new YieldCurveViewFactory();
                string fTag = zrCurveFactory.Tag(fType);
                ObjectView fView = zrCurveFactory.OpenView(fTag, id);
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open curve \n" + ex.Message);
            }
        }

        public void OpenQuote(string id)
        {
            try
            {
                string fType = WinDb.ConfigDb.ObjectType(id, ObjectCategory.Quotes);
                QuoteViewFactory fQuoteFactory = new QuoteViewFactory();
                string fTag = fQuoteFactory.Tag(fType);
                ObjectView fView = fQuoteFactory.OpenView(fTag, id); 
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open quote \n" + ex.Message);
            }
        }

        public void OpenCounterparty(string id)
        {
            try
            {
                string fType = WinDb.ConfigDb.ObjectType(id, ObjectCategory.Counterparties);
                CounterpartyViewFactory fCptyFactory = new CounterpartyViewFactory();
                string fTag = fCptyFactory.Tag(fType);
                ObjectView fView = fCptyFactory.OpenView(fTag, id);
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open counterparty \n" + ex.Message);
            }

        }

        public void OpenPortfolio(Portfolio p)
        {
            try
            {
                // This overload takes a Portfolio already in memory, so it skips the database
                // lookup and uses a fixed tab title.
                PortfolioView fView = new PortfolioView(p);  
                AddTab(fView, "Portfolio");
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open portfolio \n" + ex.Message);
            }
        }

        public void OpenPortfolio(string id)
        {
            try
            {
                // Same type-to-tag-to-view lookup as OpenCurve, using the Portfolios category and
                // PortfolioViewFactory.
                string fType = WinDb.ConfigDb.ObjectType(id, ObjectCategory.Portfolios);                
                PortfolioViewFactory fFactory = new PortfolioViewFactory();
                string fTag = fFactory.Tag(fType);
                ObjectView fView = fFactory.OpenView(fTag, id);
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open portfolio \n" + ex.Message);
            }

        }

        public void OpenTrade(string id)
        {
            try
            {
                string fType = WinDb.ConfigDb.ObjectType(id, ObjectCategory.Trades);
                TradeViewFactory fTradeFactory = new TradeViewFactory();
                string fTag = fTradeFactory.Tag(fType);
                ObjectView fView = fTradeFactory.OpenView(fTag, id);
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open trade \n" + ex.Message);
            }

        }


        // MENU ITEM HANDLERS
        private void Test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path;
                // Shows the chosen folder path. When GetFolderPath returns false, for example on
                // cancel, nothing is shown.
                if (FileBrowser.GetFolderPath(out path))
                {
                    Prompt.Success(path);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open object \n" + ex.Message);
            }
        }

        private void CSAMap_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CSAMapView fView = new CSAMapView();
                var fTag = "CSA Map";
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open CSA map \n" + ex.Message);
            }
        }

        private void CptyList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CounterpartyListView fView = new CounterpartyListView();
                var fTag = "Counterparties";
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open counterparties \n" + ex.Message);
            }
        }

        private void Inventory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                InventoryView fView = new InventoryView();
                var fTag = "Inventory";
                AddTab(fView, fTag);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not open inventory \n" + ex.Message);
            }
        }

        private void CheckQuote_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckQuoteView fView = new CheckQuoteView();
                // This view appears in a modal OK prompt rather than as a tab.
                Prompt.OK("Check quote value", fView);
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not find quote \n" + ex.Message);
            }
        }

        private void UploadDb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prompt.UploadQuote runs the whole upload, and this handler only adds error
                // reporting around it.
                Prompt.UploadQuote();                
            }
            catch (Exception ex)
            {
                Prompt.Error("Could not upload quote \n" + ex.Message);
            }
        }

        private void Regression_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the other menu handlers, this one and SearchDb_Click have no try/catch, so an
            // exception from building the view leaves the handler unhandled.
            RegressionView fView = new RegressionView();
            var fTag = "Regression";
            AddTab(fView, fTag);
        }

        private void SearchDb_Click(object sender, RoutedEventArgs e)
        {
            SearchDbView fView = new SearchDbView();
            var fTag = "Search db";
            AddTab(fView, fTag);
        }

        private void ChangeVolInterpolation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChangeVolInterpolationView fView = new ChangeVolInterpolationView();
                // Changes are applied only when the user confirms the dialog. The chosen text is
                // then written to every ImpliedVolatility returned by AllItems.
                if(Prompt.OKCancel("Change volatility interpolations", fView))
                {
                    string type = fView.Text;
                    foreach(var vol in ObjectFactory<ImpliedVolatility>.AllItems())
                    {
                        vol.ZeroSurfaceType = type;
                    }
                    // Calibration is reset once, after all surfaces have the new type, rather than
                    // once per item.
                    FactoryManager.ResetCalibration();
                    Prompt.Success("Volatility interpolations changed to: " + type);
                }
            }
            catch(Exception ex)
            {
                Prompt.Error("Volatility interpolations could not be changed\n" + ex.Message);
            }
        }

        private void ChangeInterpolation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ChangeInterpolationView fView = new ChangeInterpolationView();
                // Mirrors the volatility handler, but sets InterpolationType on every YieldCurve
                // returned by AllItems before the single calibration reset.
                if (Prompt.OKCancel("Change interpolations", fView))
                {
                    string type = fView.Text;
                    foreach (var curve in ObjectFactory<YieldCurve>.AllItems())
                    {
                        curve.InterpolationType = type;
                    }
                    FactoryManager.ResetCalibration();
                    Prompt.Success("Curve interpolations changed to: " + type);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Curve interpolations could not be changed\n" + ex.Message);
            }
        }


        private void ResetCalibration_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Can also be triggered indirectly by the two interpolation handlers above, which
                // call the same reset after changing types.
                FactoryManager.ResetCalibration();
                Prompt.Success("Calibration reset!");
            }
            catch (Exception ex)
            {
                Prompt.Error("Calibration could not be reset\n" + ex.Message);
            }
        }

        private void RefreshDb_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Success is reported only if FactoryManager.Empty returns without throwing.
                FactoryManager.Empty();
                Prompt.Success("Session refreshed");
            }
            catch (Exception ex)
            {
                Prompt.Error("Session could not be refreshed\n" + ex.Message);
            }
        }

        private void Configure_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ConfigureDbView fView = new ConfigureDbView();
                // The exported settings are applied only when the dialog is confirmed, and Cancel
                // leaves the current configuration untouched.
                if (Prompt.OKCancel("Configure", fView))
                {
                    App.UpdateConfiguration(fView.Export());
                }
            }
            catch (Exception ex)
            {
                Prompt.Error("Database could not be configured \n" + ex.Message);
            }
        }

        public void WebSite_Click(object sender, RoutedEventArgs e)
        {
            // Hands a fixed web address to the shell. This handler has no try/catch, so a failure
            // to launch propagates.
            Process.Start("http://vendor.example");
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            // Builds the text "Version <VersionNumber>, built on <BuildDate>." for the AboutView.
            string version = "Version " + App.VersionNumber;
            string buildDate = "built on " + App.BuildDate;
            AboutView fView = new AboutView(version + ", " + buildDate + ".");
            Prompt.OK("About " + App.AppName, fView);
        }



        // INTERNAL
        private void AddTab(object view, string tag)
        {
            // Nothing checks for an existing tab, so opening the same object twice gives two
            // documents with the same title.
            var fTab = new LayoutDocument { Content = view, Title = tag };
            tabControl.Children.Add(fTab);
            // Add appends, so the last child is the document just added. Selecting it brings the
            // new tab to the front.
            tabControl.Children[tabControl.Children.Count - 1].IsSelected = true;
        }

        private void tabControl_ChildrenCollectionChanged(object sender, EventArgs e)
        {
            // Runs when tabControl's children change. With zero documents the back window is shown
            // and the docking manager hidden, and one or more documents reverses that.
            if(tabControl.ChildrenCount == 0)
            {
                backWindow.Visibility = Visibility.Visible;
                _dockingManager.Visibility = Visibility.Hidden;
            }
            else
            {
                backWindow.Visibility = Visibility.Hidden;
                _dockingManager.Visibility = Visibility.Visible;
            }
        }
    }
}
