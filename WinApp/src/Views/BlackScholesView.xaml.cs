/*
 * Loads a model by id, binds it to the definition layout and shows only the layout for its type.
 * BlackSurface shows the surface layout and BlackSwaption the cube layout; any other type throws
 * after both are collapsed.
 */
using System;
using System.Windows;
using TalriTia.Valuation;

namespace WinApp.Views
{
	public partial class BlackScholesView : ModelView
	{
		private Model			thisModel;

		public					BlackScholesView()
		{
			InitializeComponent();

			tag = "BlackScholes";
			title = tag;
		}

		protected override void		OpenObject(string id)
		{
			this.model = ModelFactory.Get(id, WinDb.ConfigDb, true);
			this.thisModel = (Model)this.model;

			this.definitionLayout.DataContext = this.model;

			// Both layouts are collapsed first so that a view reopened with another id does not
			// keep the previous type's layout visible.
			this.HideAll();
			string type = this.model.Type;
			Visibility show = Visibility.Visible;
			if (type == "BlackSurface")
			{
				this.surfaceLayout.Visibility = show;
			}
			else if (type == "BlackSwaption")
			{
				this.cubeLayout.Visibility = show;
			}
			else
			{
				throw new Exception("Invalid " + this.modelType + " type: " + type);
			}
		}

		private void				HideAll()
		{
			Visibility hidden = Visibility.Collapsed;
			this.surfaceLayout.Visibility = hidden;
			this.cubeLayout.Visibility = hidden;
		}
	}
}
