using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;

using TalriTia;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using CustomUI;
using FirstFloor.ModernUI.Windows.Controls;

namespace WinApp.Views
{
	/// <summary>
	/// An implied-volatility surface of a financial asset.
	/// </summary>
	public abstract class VolatilityView : ObjectView
	{
		#region Protected

		protected ObservableCollection<VolatilityPeriod> expiryList;

		protected ObservableCollection<Record> quoteMatrix;

		protected CustomUI.DataGrid quoteDataGrid;

		#region Abstract

		protected abstract void RefreshModel();

		protected abstract string StrikeName(int i);

		protected abstract void DisplayCalibration(Date date);

		protected abstract Quote[][] QuotesToDisplay();

		#endregion // Abstract

		#endregion // Protected

		public VolatilityView() : base()
		{
			this.factory = new VolatilityViewFactory();
			this.modelType = "volatility";
			this.objectCategory = ObjectCategory.Volatilities;
		}

		#region Protected
		#region Implementation

		#region Overrides
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.AddTitleButton(this.Calibrate_Handler, "Calibrate", null);
		}
		#endregion // Overrides

		/// <summary>
		/// Parses the grid into the quotes in memory, calibrates from them and then reverts the
		/// quotes, so the market database is never written here.
		/// </summary>
		protected void Calibrate_Handler(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				Date date = this.pricingSchedule.PricingDate;
				DataBase db = WinDb.MarketDb;

				Quote[][] quotes = this.QuotesToDisplay();

				// Update model
				ImpliedVolatility volSurface = (ImpliedVolatility)this.model;
				// Reporting is on only while calibrating and is switched off before the result is
				// displayed.
				volSurface.SetOutputReport(true);
				try
				{
					volSurface.SetMarketData(date, db);

					int nrows = quotes.Length;
					// An empty quote set throws here, and the catch below reports it like any other
					// failure.
					int ncols = quotes[0].Length;

					// Only the first grid row's column count is compared with the quote width.
					if ((this.quoteMatrix.Count != nrows) || (this.quoteMatrix[0].Properties.Count != ncols))
						throw new Exception("Mismatch between volatility configuration and quotes");

					for (int irow = 0; irow < nrows; ++irow)
					{
						for (int icol = 0; icol < ncols; ++icol)
						{
							double x;
							// A cell still holding a "data not found" message from a download fails to
							// parse and stops calibration at that cell.
							if (Double.TryParse(quoteMatrix[irow].Properties[icol].Value.ToString(), out x))
								quotes[irow][icol].UpdateFromDbValue(x);
							else
								throw new Exception("Invalid input at Row = " + (irow + 1).ToString()
									+ ", Column = " + (icol + 1).ToString());
						}
					}

					volSurface.Calibrate(date); // Does not modify market data

					volSurface.SetOutputReport(false);
					this.DisplayCalibration(date);
				}
				finally
				{
					volSurface.SetOutputReport(false);

					// Re-assign quotes even though neither market data nor resources are modified, 
					// because quote may contain its own data (ignoring db) that must be set back
					for (int irow = 0; irow < quotes.Length; ++irow)
					{
						for (int icol = 0; icol < quotes[irow].Length; ++icol)
						{
							quotes[irow][icol].Revert();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Prompt.Error(ex);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		protected void UploadData_Handler(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				this.UploadData();
			}
			catch (Exception ex)
			{
				Prompt.Error(ex);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		protected void DownloadData_Handler(object sender, RoutedEventArgs e)
		{
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				this.DownloadData();
			}
			catch (Exception ex)
			{
				Prompt.Error(ex);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		protected void QuoteGrid_Update(object sender, EventArgs e)
		{
			this.DownloadData();
		}

		protected override void SaveObject(string id)
		{
			// RefreshModel must run first so the configuration written to the config database
			// reflects the current model.
			this.RefreshModel();

			ImpliedVolatilityFactory.Create((ImpliedVolatility)this.model, WinDb.ConfigDb);
			// Drops the cached instance for this id from the shared store after saving, so the
			// store no longer holds the pre-save object under it.
			ObjectFactory<ImpliedVolatility>.Remove(id);
		}

		protected override void RemoveObject(string id)
		{
			ObjectFactory<ImpliedVolatility>.Remove(id);
		}

		// Upload under market data
		protected virtual void UploadData()
		{
			Date date = this.pricingSchedule.PricingDate;
			DataBase db = WinDb.MarketDb;

			Quote[][] quotes = this.QuotesToDisplay();

			int nrows = quotes.Length;
			int ncols = quotes[0].Length;

			if ((this.quoteMatrix.Count != nrows) || (this.quoteMatrix[0].Properties.Count != ncols))
				throw new Exception("Mismatch between volatility configuration and quotes");

			for (int irow = 0; irow < nrows; ++irow)
			{
				for (int icol = 0; icol < ncols; ++icol)
				{
					string id = quotes[irow][icol].ID;
					double x;
					// Each cell is added as soon as it parses, so when a later cell is invalid the
					// earlier ones are already written under the pricing date.
					if (Double.TryParse(quoteMatrix[irow].Properties[icol].Value.ToString(), out x))
						db.AddQuote(id, date, x);
					else
						throw new Exception("Invalid input at Row = " + (irow + 1).ToString()
							+ ", Column = " + (icol + 1).ToString());
				}
			}
		}

		// Download from market data
		protected void DownloadData()
		{
			Date date = this.pricingSchedule.PricingDate;
			DataBase db = WinDb.MarketDb;

			Quote[][] quotes = this.QuotesToDisplay();

			int nrows = quotes.Length;
			int ncols = quotes[0].Length;

			// Regular downloads
			object[][] values = TalriTia.NestedArrayExtension.SetSize<object>(new object[nrows][], ncols);

			// A quote missing from the database becomes a message string in its cell instead of
			// failing the whole download.
			for (int irow = 0; irow < nrows; ++irow)
			{
				for (int icol = 0; icol < ncols; ++icol)
				{
					string id = quotes[irow][icol].ID;
					try
					{ values[irow][icol] = db.GetQuote(id, date); }
					catch
					{ values[irow][icol] = id + " data not found"; }
				}
			}

			// Get strikes
			string[] Columns = new string[ncols];
			for (int i = 0; i < ncols; ++i) Columns[i] = this.StrikeName(i);

			// Bind to grid
			this.quoteMatrix = RecordHelper.Records(Columns, values);
			// A new record collection replaces quoteMatrix, so unsaved grid edits are discarded on
			// every download, including the one from QuoteGrid_Update.
			this.BindRecordsToGrid(this.quoteDataGrid, this.quoteMatrix);
		}

		/// <summary>
		/// Column headers come from the first record, so records must be non-empty because First()
		/// throws otherwise; all records are assumed to share that property layout.
		/// </summary>
		protected void BindRecordsToGrid(CustomUI.DataGrid dg, ObservableCollection<Record> records)
		{
			// Prepare columns
			var Strikes = records.First().Properties
				.Select((Property x, int i) => new { Name = x.Name, Index = i }).ToArray();

			// Clear columns; only the columns built here are shown
			dg.AutoGenerateColumns = false;
			dg.Columns.Clear();

			// Set increasing index on editable fields
			foreach (var item in Strikes)
			{
				// Columns bind by position, so Properties[i] of every record must hold quote
				// column i for Calibrate and Upload to match cells to quotes.
				Binding textBinding = new Binding(String.Format("Properties[{0}].Value", item.Index));
				IValueConverter d4_converter = new D4ToStringConverter();
				textBinding.Converter = d4_converter;

				// Update on every change, as opposed to default LostFocus
				textBinding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

				DataGridTextColumn txtColumn = new DataGridTextColumn();
				txtColumn.Header = item.Name;
				txtColumn.Binding = textBinding;
				txtColumn.Width = 70.0;
				dg.Columns.Add(txtColumn);
			}
			dg.ItemsSource = records;
			dg.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// This function generates the candidate expiries.
		/// </summary>
		protected ObservableCollection<VolatilityPeriod> VolatilityPeriods(string[] terms)
		{
			// Terms keep their input order, and an empty array gives an empty collection.
			var export = new ObservableCollection<VolatilityPeriod>();

			foreach (string term in terms)
				export.Add(new VolatilityPeriod { Term = term });

			return export;
		}

		#endregion //Implementation
		#endregion //Protected
	}

	public class VolatilityPeriod
	{
		//the expiries which will be in the row header.
		private string term;

		public string Term { get { return this.term; } set { this.term = value; } }

		public VolatilityPeriod() { }
	}

	/// <summary>
	/// Factory is a helper that creates and manages objects of the same type / category.
	/// The factory will be able to create new instances of default type and load existing instances.
	/// This functionality is different from ObjectFactory which is a static store-by-id-only singleton
	/// that otherwise works very well with grammar rule ObjectTerm. The singleton store is to avoid 
	/// recreating and reinitializing the same object repeatedly,
	/// which is apparently critical in derivatives pricing.
	/// </summary>
	public class VolatilityViewFactory : ObjectViewFactory
	{
		public VolatilityViewFactory() : base()
		{
			this.category = "Volatilities";
			this.categoryName = "volatility";
		}

		public override bool GetView(string tag, out ObjectView view)
		{
			string id;
			// The view stays null and nothing is opened when no object id is found for the tag.
			bool ret = this.GetObjectID(tag, out id);

			view = null;

			if (ret)
			{
				switch (tag)
				{
					case "FX":
						view = new FXSurfaceView();
						break;
					case "Cap":
						view = new CapSurfaceView();
						break;
					case "Swaption":
						view = new SwaptionCubeView();
						break;
					default:
						throw new Exception("Unknown " + this.categoryName + ": " + tag);
				}

				view.Open(id);
			}
			return ret;
		}

		#region Protected
		#region Implementation

		/// <summary>
		/// Each known tag accepts only its own type; an unknown tag throws instead of returning an
		/// empty list.
		/// </summary>
		protected override string[] AcceptableTypes(string tag)
		{
			List<string> acceptableTypes = new List<string>();

			if (tag == "FX")
			{
				acceptableTypes.Add("FX");
			}
			else if (tag == "Cap")
			{
				acceptableTypes.Add("Cap");
			}
			else if (tag == "Swaption")
			{
				acceptableTypes.Add("Swaption");
			}
			else
				throw new Exception("Unknown " + this.categoryName + ": " + tag);

			return acceptableTypes.ToArray();
		}

		#endregion // Implementation
		#endregion // Protected
	}
}
