/*
 * Code-behind for an FX forward trade view. Opening an id loads the trade and binds its
 * definition. A Price title button then prices the trade between the schedule's pricing and
 * settlement dates and binds the resulting report.
 */
#region using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalriTia;
using TalriTia.Trades;

#endregion

namespace WinApp.Views
{
	/// <summary>
	///  FX forward trade view class
	/// </summary>
	public partial class ForwardView : TradeView
	{
		private FXForward thisModel;

		public ForwardView(string tag_)
		{
			this.InitializeComponent();
			tradeDateBox.Path = "TradeDate";
			maturityBox.Path = "Maturity";
			tag = tag_;
			title = tag;
			displayType = "FX Forward";

			// set the binding context for the settl date and pv boxes
			pricingScheduleLayout.DataContext = pricingSchedule;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			AddTitleButton(Price_Handler, "Price", null);
		}

		private void Price_Handler(object sender, RoutedEventArgs e)
		{
			// The cursor is reset in finally, so a failed pricing still restores it after the
			// error is shown.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				model.Set(WinDb.ConfigDb, true);

				// take the pricing and settlement dates from the schedule
				Date T = pricingSchedule.PricingDate;
				Date S = pricingSchedule.SettlDate;
				thisModel.SetMarketData(T, WinDb.MarketDb);
				thisModel.SetCalculateAll(true);
				thisModel.Calculate(T, S);
				pricingLayout.DataContext = thisModel.PricingReport();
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

		protected override void OpenObject(string id)
		{
			model = TradeFactory.Get(id, WinDb.ConfigDb, true, true);
			// The cast throws unless the factory returns an FX forward; Price_Handler depends on
			// thisModel being set here.
			thisModel = (FXForward)model;
			definitionLayout.DataContext = model;
			// Clearing the pricing context stops a report from the previous trade showing against
			// this one.
			pricingLayout.DataContext = null;
		}
	}
}
