/*
 * Base class and factory for scheduler views. The factory turns a tag into one of five concrete
 * scheduler views and opens the object id obtained from that tag. The base class fixes the
 * scheduler category and saves or removes models through the scheduler factories.
 */
#region using directives

using System;
using System.Collections.Generic;

using TalriTia;
using WinApp.Utils;

#endregion

namespace WinApp.Views
{
	public abstract class SchedulerView : ObjectView
	{
		public SchedulerView()
		{
			factory = new SchedulerViewFactory();
			modelType = "scheduler";
			objectCategory = ObjectCategory.Schedulers;
		}

		protected override void SaveObject(string id)
		{
			SchedulerFactory.Create((Scheduler)model, WinDb.ConfigDb);
			ObjectFactory<Scheduler>.Remove(id);
		}

		protected override void RemoveObject(string id)
		{
			ObjectFactory<Scheduler>.Remove(id);
		}
	}

	public class SchedulerViewFactory : ObjectViewFactory
	{
		public SchedulerViewFactory()
		{
			category = "Schedulers";
			categoryName = "scheduler";
		}

		public override bool GetView(string tag, out ObjectView view)
		{
			string id;
			bool ok = GetObjectID(tag, out id);

			// view stays null when GetObjectID fails, and the method then returns false without
			// opening anything.
			view = null;
			if (ok)
			{
				// The tag picks the view class; an unknown tag throws even when an id was found.
				switch (tag)
				{
				case "CashRate":
					view = new IndexSchedulerView(tag);
					break;

				case "FRA":
					view = new FRASchedulerView(tag);
					break;

				case "Futures":
					view = new FuturesSchedulerView(tag);
					break;

				case "Leg":
					view = new LegSchedulerView(tag);
					break;

				case "Swap":
					view = new SwapSchedulerView();
					break;

				default:
					throw new Exception("Unknown " + categoryName + ": " + tag);
				}
				view.Open(id);
			}
			return ok;
		}

		/// <summary>
		/// Lists the model types allowed for each tag; for Leg and Swap these match the types their
		/// views switch on, for example Leg gives Standard and IMM.
		/// </summary>
		protected override string[] AcceptableTypes(string tag)
		{
			List<string> types = new List<string>();
			switch (tag)
			{
			case "CashRate":
				types.Add("Overnight");
				types.Add("Libor");
				break;

			case "FRA":
				types.Add("FRA");
				break;

			case "Futures":
				types.Add("Futures");
				break;

			case "Leg":
				types.Add("Standard");
				types.Add("IMM");
				break;

			case "Swap":
				types.Add("FixFloat");
				types.Add("FloatFloat");
				break;

			default:
				throw new Exception("Unknown " + categoryName + ": " + tag);
			}
			return types.ToArray();
		}
	}
}
