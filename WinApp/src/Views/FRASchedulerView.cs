/*
 * Opens a scheduler record by id from the configuration database and binds it to the definition
 * layout. Only the "FRA" scheduler type is accepted for display.
 */
using TalriTia;
using System;
using System.Windows;

namespace WinApp.Views
{
    public partial class FRASchedulerView : SchedulerView
    {
        public FRASchedulerView(string tag_) : base()
        {
            InitializeComponent();
            tag = tag_;
            title = "FRA Scheduler";
        }

        protected override void OpenObject(string id)
        {
            model = SchedulerFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;
        }

        /// <summary>
        /// Any Type other than exactly "FRA" (case-sensitive) throws, so a scheduler of another
        /// kind cannot be labelled by this view.
        /// </summary>
        protected override void SetDisplayType()
        {
            var schType = model.Type;
            if (schType == "FRA")
            {
                model.DisplayType = "FRA";
            }
            else 
            {
                throw new Exception("Invalid " + modelType + " type: " + schType);
            }
        }
    }
}
