#region using directives

using System;
using System.Windows;

using TalriTia;

#endregion

namespace WinApp.Views
{
	/// <summary>
	///  Swap scheduler view class
	/// </summary>
	public partial class SwapSchedulerView : SchedulerView
	{
		private SwapScheduler thisModel;

		public SwapSchedulerView()
		{
			this.InitializeComponent();
			tag = "Swap";
			title = "Swap Schedule";
		}

		protected override void OpenObject(string id)
		{
			model = SchedulerFactory.Get(id, WinDb.ConfigDb, true);
			thisModel = (SwapScheduler)model;

			// bind the definition fields to the model
			definitionLayout.DataContext = model;

			// Collapse all areas first. FixFloat then shows floatIndex only, and FloatFloat shows
			// refIndex and adjIndex.
			HideAll();

			// make specific fields visible
			Visibility v = Visibility.Visible;
			switch (model.Type)
			{
			case "FixFloat":
				floatIndex.Visibility = v;
				break;

			case "FloatFloat":
				refIndex.Visibility = v;
				adjIndex.Visibility = v;
				break;

			// Types here must match the "Swap" entries in AcceptableTypes; any other type throws
			// with everything collapsed.
			default:
				throw new Exception("Invalid " + modelType + " type: " + model.Type);
			}
		}

		// hide all type-specific areas
		private void HideAll()
		{
			Visibility v = Visibility.Collapsed;
			refIndex.Visibility = v;
			floatIndex.Visibility = v;
			adjIndex.Visibility = v;
		}

		// set the type to display in the details div
		protected override void SetDisplayType()
		{
			// Uses the same type keys as OpenObject, so a type added there needs a display name
			// here too.
			switch (model.Type)
			{
			case "FixFloat":
				model.DisplayType = "Fix/Float";
				break;

			case "FloatFloat":
				model.DisplayType = "Float/Float";
				break;

			default:
				throw new Exception("Invalid " + modelType + " type: " + model.Type);
			}
		}
	}
}
