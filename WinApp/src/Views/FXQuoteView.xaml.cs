/*
 * Loads a quote by id and binds it to the definition layout. The forward layout shows only for
 * ForwardFX, while SpotFX leaves it collapsed. SetDisplayType maps the same two type strings to
 * display names, and both methods throw for any other type.
 */
using System;
using System.Windows;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class FXQuoteView : QuoteView
	{
		private Quote			thisModel;

		public					FXQuoteView()
		{
			InitializeComponent();

			tag = "FX";
			modelType = "fx quote";
			title = "FX Quote";
		}

		protected override void		OpenObject(String id)
		{
			this.model = QuoteFactory.Get(id, WinDb.ConfigDb, true);
			this.thisModel = (Quote)this.model;

			this.definitionLayout.DataContext = this.model;

			// The forward layout is collapsed first, so a SpotFX quote opened after a ForwardFX
			// one does not keep it visible.
			HideAll();
			Visibility show = Visibility.Visible;
			switch (this.model.Type)
			{
				case ("SpotFX"): break;
				case ("ForwardFX"): this.fwdLayout.Visibility = show; break;
				default: throw new Exception("Invalid " + this.modelType + " type: " + this.model.Type);
			}
		}

		private void				HideAll()
		{
			Visibility hidden = Visibility.Collapsed;
			this.fwdLayout.Visibility = hidden;
		}

		protected override void		SetDisplayType()
        {
			switch (this.model.Type)
			{
				case ("SpotFX"): this.model.DisplayType = "FX Spot"; break;
				case ("ForwardFX"): this.model.DisplayType = "FX Forward"; break;
				default: throw new Exception("Invalid " + this.modelType + " type: " + this.model.Type);
			}
		}
	}
}
