/*
 * Defines the code-behind for several WPF views: views for PowerLeg and PRDCLeg legs, options, and
 * portfolios. The cash flow grid views only put a given CashFlow array into their grid. OptionView
 * loads a trade by id and shows the input boxes for its type. Its Price button prices the trade on
 * the calling thread and binds the report. PortfolioView loads a portfolio and lists its trades in
 * a grid, where trades can be added, removed, inspected or opened. It can build a regression, and
 * it prices through a ParallelWorker whose callback shows the report.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using TalriTia;
using TalriTia.Trades;


#endregion

namespace WinApp.Views
{
	#region Partial Legs

	/// <summary>
	/// View for PowerLeg
	/// </summary>
	public partial class PowerLegView : System.Windows.Controls.UserControl
	{
		public PowerLegView()
		{
			InitializeComponent();
		}
	}

	/// <summary>
	/// Cash flow grid view for PowerLeg
	/// </summary>
	public partial class PowerLegGridView : System.Windows.Controls.UserControl, ISpecificLegView
	{
		public PowerLegGridView()
		{
			InitializeComponent();
		}

        /// <summary>
        /// The grid binds to the array passed in, so a later call replaces the whole schedule
        /// shown.
        /// </summary>
        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }

	/// <summary>
	/// View for PRDCLeg
	/// </summary>
	public partial class PRDCLegView : System.Windows.Controls.UserControl
	{
		public PRDCLegView()
		{
			InitializeComponent();
		}
	}

	/// <summary>
	/// Cash flow grid view for PRDCLeg
	/// </summary>
	public partial class PRDCLegGridView : System.Windows.Controls.UserControl, ISpecificLegView
	{
		public PRDCLegGridView()
		{
			InitializeComponent();
		}

        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }
	#endregion

	#region Options

	/// <summary>
	/// View for options
	/// </summary>
	public partial class OptionView : TradeView
	{
		#region Members

		/// <summary>
		/// Holds the same object as the inherited model, typed as Option. OpenObject sets both
		/// together.
		/// </summary>
		private Option thisModel;
        #endregion

		public OptionView(string tag_)
		{
			InitializeComponent();
			// These paths name the model properties the two date boxes bind to.
			tradeDateBox.Path = "TradeDate";
			maturityBox.Path = "Maturity";
			tag = tag_;
			title = tag;

            // Binds the schedule panel to the inherited pricingSchedule, whose PricingDate and
            // SettlDate are read when pricing.
            pricingScheduleLayout.DataContext = pricingSchedule;
		}

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base template step and adds a Price button to the title bar.
            AddTitleButton(Price_Handler, "Price", null);
        }

		#region Events

		/// <summary>
		/// Prices synchronously under a wait cursor. It writes the model with Set(ConfigDb, true),
		/// loads market data for the pricing date, asks for all results, calculates from pricing to
		/// settlement date, and binds the report. Any exception is shown by Prompt.Error, and the
		/// finally block restores the cursor on success and failure alike.
		/// </summary>
		private void Price_Handler(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
			try
			{
				model.Set(WinDb.ConfigDb, true);
				TalriTia.Date pDate = (TalriTia.Date)pricingSchedule.PricingDate;
				TalriTia.Date settl = (TalriTia.Date)pricingSchedule.SettlDate;
				
				thisModel.SetMarketData(pDate, WinDb.MarketDb);
				thisModel.SetCalculateAll(true);
				thisModel.Calculate(pDate, settl);

				// Reached only if every earlier step succeeded; after an exception the previous
				// report stays bound.
				pricingLayout.DataContext = thisModel.PricingReport();
			}
			catch (Exception ex)
			{
				Prompt.Error(ex);
			}
			finally
			{
				System.Windows.Input.Mouse.OverrideCursor = null;
			}
		}

		#endregion

		/// <summary>
		/// Loads the trade through TradeFactory and casts it to Option, so a trade of another class
		/// throws an InvalidCastException here. Only "FXOption" and "Swaption" get a visible box
		/// group; any other type throws after HideAll, leaving every type-specific box collapsed.
		/// </summary>
		override protected void OpenObject(string id)
		{
			this.model = TalriTia.Trades.TradeFactory.Get(id, WinDb.ConfigDb, true, false);
			this.thisModel = (Option)this.model;
			definitionLayout.DataContext = this.model;

			// Collapsing both groups first means reopening with a different type, for example
			// Swaption after FXOption, does not leave the old group's boxes visible.
			HideAll();

			System.Windows.Visibility v = System.Windows.Visibility.Visible;
			string type = this.model.Type;
			switch (type)
			{
				case "FXOption":
					SetFXOptionVisibility(v);
					break;
				case "Swaption":
					SetSwaptionVisibility(v);
					break;
				default:
					throw new Exception("Unknown " + modelType + "type: " + type);
			}

            // Clears results so a newly opened trade does not show the previous trade's pricing.
            pricingLayout.DataContext = null;
		}

		private void HideAll()
		{
			System.Windows.Visibility c = System.Windows.Visibility.Collapsed;
			SetFXOptionVisibility(c);
            SetSwaptionVisibility(c);
		}

		private void SetFXOptionVisibility(System.Windows.Visibility v)
		{
			strikeCurrencyBox.Visibility = v;
			tradeCcyPremiumBox.Visibility = v;
			strikeCcyPremiumBox.Visibility = v;
			fxOptionTypeBox.Visibility = v;
		}

		private void SetSwaptionVisibility(System.Windows.Visibility v)
		{
            swaptionTypeBox.Visibility = v;
            swaptionIndexBox.Visibility = v;
            swaptionSettlementBox.Visibility = v;
            swaptionPremiumBox.Visibility = v;
            swaptionFwdPremiumBox.Visibility = v;
            swaptionFwdAnnuityBox.Visibility = v;
        }

        /// <summary>
        /// Maps the internal type to the label stored in DisplayType, for example "FXOption"
        /// becomes "FX Option". An unknown type throws.
        /// </summary>
        override protected void SetDisplayType()
        {
			string type = this.model.Type;
			switch (type)
			{
				case "FXOption":
					this.model.DisplayType = "FX Option";
					break;
				case "Swaption":
					this.model.DisplayType = "Swaption";
					break;
				default:
					throw new Exception("Invalid " + modelType + " type: " + type);
			}
        }

    }

	#endregion //Options
	
	#region Portfolio

	/// <summary>
	/// View for portfolios
	/// </summary>
	public partial class PortfolioView : ObjectView
	{
        #region Members

        private TalriTia.Trades.Portfolio thisModel;
        /// <summary>
        /// Wraps thisModel to give the trade grid its ListArray. OpenFromObject rebuilds it for
        /// each portfolio opened.
        /// </summary>
        private PortfolioWrapper w;
        /// <summary>
        /// Built with Price as the work and UpdatePricing as the handler, which receives null on
        /// success or the exception.
        /// </summary>
        private CustomUI.ParallelWorker parallelPricer;

        #endregion

        /// <summary>
        /// Opens the given portfolio at once. The parameterless constructor leaves the model unset
        /// until OpenObject runs.
        /// </summary>
        public PortfolioView(TalriTia.Trades.Portfolio p)
		{
            InitializeComponent();

            factory = new PortfolioViewFactory();
			tag = "Portfolio";
			modelType = "portfolio";
			displayType = "Portfolio";
			objectCategory = TalriTia.ObjectCategory.Portfolios;
			title = "Portfolio";

            valDateBox.DataContext = pricingSchedule;

            parallelPricer = new CustomUI.ParallelWorker(Price, UpdatePricing);

            OpenFromObject(p);
		}

        public PortfolioView()
        {
            InitializeComponent();

            factory = new PortfolioViewFactory();
            tag = "Portfolio";
            modelType = "portfolio";
            displayType = "Portfolio";
            objectCategory = TalriTia.ObjectCategory.Portfolios;
            title = "Portfolio";

            valDateBox.DataContext = pricingSchedule;

            parallelPricer = new CustomUI.ParallelWorker(Price, UpdatePricing);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AddTitleButton(Price_Handler, "Price", null);
            AddTitleButton(CreateRegression_Handler, "Create Regression", null);
        }

        #region Events

        /// <summary>
        /// Uses the selected grid row as an index into the portfolio's trade list, which assumes
        /// the grid rows are in list order. It then reads DisplayType and Description from that
        /// trade's XML file. Results come back in the order of queryTags, so index 0 is the type
        /// and 1 the description.
        /// </summary>
        private void TradeSelection_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            try
            {
                int row = CustomUI.DataGridHelper.SelectedRowIndex(tradeGrid);
                // Copying into a List gives indexed access to the trade ids.
                List<TalriTia.Trades.PortfolioItem> pList = new List<TalriTia.Trades.PortfolioItem>(thisModel.TradeIDList);
                string id = pList[row].ID;

                tradeID.Text = "Trade ID: " + id;
                string xmlFile = WinDb.ConfigDb.XmlFile(id, TalriTia.ObjectCategory.Trades, true);
                string[] queryTags = new string[] { "DisplayType", "Description" };
                string[] queryValues = WinDb.ConfigDb.ObjectPropertiesFromFile(xmlFile, queryTags);
                tradeType.Header = "Type: " + queryValues[0];
                tradeDescription.Text = queryValues[1];
            }
            catch (Exception ex)
            {
                tradeID.Text = "Trade not found";
                tradeType.Header = "Error";
                tradeDescription.Text = ex.Message;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void OpenTrade_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                int row = CustomUI.DataGridHelper.SelectedRowIndex(tradeGrid);
                List<TalriTia.Trades.PortfolioItem> pList = new List<TalriTia.Trades.PortfolioItem>(thisModel.TradeIDList);
                string id = pList[row].ID;

                // Opening the trade is left to the main window, which receives the id.
                App.GetMainWindow().OpenTrade(id);
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Does nothing unless the user confirms an id. The model is written with Set(configDb,
        /// true) before the regression is built. The pricing date is parsed from the text of
        /// valDateBox, and the result is stored in the config database under Regressions.
        /// </summary>
        private void CreateRegression_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string id;
                if (Prompt.Input("Regression ID", "ID", out id))
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    TalriTia.DataBase configDb = WinDb.ConfigDb;
                    TalriTia.DataBase marketDb = WinDb.MarketDb;

                    this.model.Set(configDb, true);
                    TalriTia.Date pricingDate = new TalriTia.Date(this.valDateBox.Text);

                    TalriTia.Regressions.Regression reg = TalriTia.Regressions.RegressionEngine.CreatePortfolioRegression(
                        configDb, marketDb, thisModel, pricingDate, id
                    );

                    configDb.Create(reg, TalriTia.ObjectCategory.Regressions);

                    // Restores the cursor before the success prompt, so the message is not shown
                    // under a wait cursor.
                    System.Windows.Input.Mouse.OverrideCursor = null;
                    Prompt.Success("Regression created under ID: " + id);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }

        private void RemoveTrade_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (Prompt.OKCancel("Remove trade", "Are you sure you want to remove the selected trade?"))
                {
                    // RemoveItem returns the updated list, which is assigned back so the portfolio
                    // itself changes.
                    thisModel.TradeIDList = tradeGrid.RemoveItem<TalriTia.Trades.PortfolioItem>(thisModel.TradeIDList);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        private void AddTrade_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The Tag of the clicked control is passed to AddItem with the new item. The item
                // carries only the chosen trade id.
                string tType = ((System.Windows.Controls.Control)sender).Tag.ToString();

                string id;
                if (ObjectLoader.Select("Trades", out id, null, false))
                {
                    thisModel.TradeIDList = tradeGrid.AddItem<TalriTia.Trades.PortfolioItem>(new TalriTia.Trades.PortfolioItem()
                    {
                        ID = id
                    }, thisModel.TradeIDList, tType);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        /// <summary>
        /// Runs as the worker's job and prices the whole portfolio from scratch for the schedule's
        /// pricing date under the "PVRun" label.
        /// </summary>
        private void Price()
        {
            TalriTia.DataBase configDb = WinDb.ConfigDb;
            TalriTia.DataBase marketDb = WinDb.MarketDb;
            TalriTia.Date pDate = pricingSchedule.PricingDate;

            thisModel.PriceFromScratch(pDate, configDb, marketDb, "PVRun");
        }

        /// <summary>
        /// Restores the arrow cursor set by Price_Handler. On success it binds the portfolio report
        /// and shows the result grid and PV box that HideAll collapsed. On failure it shows the
        /// error.
        /// </summary>
        private void UpdatePricing(Exception ex)
        {
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            if (ex == null)
            {
                TalriTia.Trades.PortfolioReport pr = thisModel.PricingReport();
                reportLayout.DataContext = pr;
                resultGrid.Visibility = System.Windows.Visibility.Visible;
                pvBox.Visibility = System.Windows.Visibility.Visible;
            }
            else
                Prompt.Error(ex);
        }


        /// <summary>
        /// Sets a wait cursor and starts the worker. The catch here covers only errors from
        /// Execute; errors from the pricing itself are handled by UpdatePricing.
        /// </summary>
        private void Price_Handler(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                parallelPricer.Execute();
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        #endregion //Events

        override protected void RemoveObject(string id)
        {
            TalriTia.ObjectFactory<TalriTia.Trades.Portfolio>.Remove(id);
        }

        /// <summary>
        /// Writes the portfolio to the config database through PortfolioFactory, then makes the
        /// same ObjectFactory Remove call for the id that RemoveObject makes.
        /// </summary>
        override protected void SaveObject(string id)
        {
            TalriTia.Trades.PortfolioFactory.Create(thisModel, WinDb.ConfigDb);
            TalriTia.ObjectFactory<TalriTia.Trades.Portfolio>.Remove(id);
        }

        override protected void OpenObject(string id)
        {
            TalriTia.Trades.Portfolio port = TalriTia.Trades.PortfolioFactory.Get(id, WinDb.ConfigDb, false, true);
            OpenFromObject(port);
        }

        /// <summary>
        /// Shared by the portfolio constructor and OpenObject. It sets both model fields, rebuilds
        /// the wrapper and grid source, and collapses everything. It shows the trade grid only for
        /// type "Portfolio", so results stay hidden until a pricing run completes.
        /// </summary>
        private void OpenFromObject(TalriTia.Trades.Portfolio p)
        {
            this.model = p;
            this.thisModel = (TalriTia.Trades.Portfolio)this.model;
            definitionLayout.DataContext = this.model;
            w = new PortfolioWrapper(thisModel);
            tradeGrid.ItemsSource = w.ListArray;

            HideAll();

            System.Windows.Visibility v = System.Windows.Visibility.Visible;
            string type = this.model.Type;
            switch (type)
            {
                case "Portfolio":
                    tradeGrid.Visibility = v;
                    break;
                default:
                    throw new Exception("Unknown " + modelType + "type: " + type);
            }
        }

        private void HideAll()
        {
            System.Windows.Visibility vCollapsed = System.Windows.Visibility.Collapsed;
            tradeGrid.Visibility = vCollapsed;
            resultGrid.Visibility = vCollapsed;
            pvBox.Visibility = vCollapsed;
        }
    }
	#endregion
}
