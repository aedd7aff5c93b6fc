/*
 * Opens a scheduler record by id from the configuration database and binds it to the definition
 * layout. Only the "Futures" scheduler type is accepted for display.
 */
using TalriTia;
using System;
using System.Windows;

namespace WinApp.Views
{
    public partial class FuturesSchedulerView : SchedulerView
    {
        public FuturesSchedulerView(string tag_) : base()
        {
            InitializeComponent();
            tag = tag_;
            title = "Futures Scheduler";
        }

        protected override void OpenObject(string id)
        {
            model = SchedulerFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;
        }

        /// <summary>
        /// Any Type other than exactly "Futures" (case-sensitive) throws, so a scheduler of another
        /// kind cannot be labelled by this view.
        /// </summary>
        protected override void SetDisplayType()
        {
            var schType = model.Type;
            if (schType == "Futures")
            {
                model.DisplayType = "Futures";
            }
            else 
            {
                throw new Exception("Invalid " + modelType + " type: " + schType);
            }
        }
    }
}
