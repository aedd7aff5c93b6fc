#region using directives

using System;
using System.Windows;
using System.Windows.Controls;

using TalriTia;

#endregion

namespace WinApp.Views
{
	/// <summary>
	///  Leg scheduler view class
	/// </summary>
	public partial class LegSchedulerView : SchedulerView
	{
		private LegScheduler thisModel;

		public LegSchedulerView(string tag_)
		{
			this.InitializeComponent();
			tag = tag_;
			title = "Leg Scheduler";
		}

		protected override void OpenObject(string id)
		{
			model = SchedulerFactory.Get(id, WinDb.ConfigDb, true);
			// The cast throws if the factory returns a scheduler of another class.
			thisModel = (LegScheduler)model;

			// bind the definition fields to the model
			definitionLayout.DataContext = model;

			// Collapse every type-specific area first, so only the current type's fields end up
			// visible.
			HideAll();

			// make specific fields visible
			Visibility v = Visibility.Visible;
			switch (model.Type)
			{
			case "Standard":
				standardLayout.Visibility = v;
				break;

			case "IMM":
				immLayout.Visibility = v;
				break;

			// Only "Standard" and "IMM" are handled, matching the "Leg" entry in AcceptableTypes;
			// any other type throws with all areas left collapsed.
			default:
				throw new Exception("Invalid " + modelType + " type: " + model.Type);
			}
		}

		// hide all type-specific areas
		private void HideAll()
		{
			Visibility v = Visibility.Collapsed;
			standardLayout.Visibility = v;
			immLayout.Visibility = v;
		}

		// set the type to display in the details div
		protected override void SetDisplayType()
		{
			switch (model.Type)
			{
			case "Standard":
				model.DisplayType = "Bond/Swap Leg";
				break;

			case "IMM":
				model.DisplayType = "IMM Leg";
				break;

			default:
				throw new Exception("Invalid " + modelType + " type: " + model.Type);
			}
		}
	}
}
