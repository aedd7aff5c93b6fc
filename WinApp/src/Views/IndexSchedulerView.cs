/*
 * Opens an index scheduler by id from the configuration database and binds it to the definition
 * layout. Two scheduler types map to display labels and any other type is rejected.
 */
using TalriTia;
using System;
using System.Windows;

namespace WinApp.Views
{
    public partial class IndexSchedulerView : SchedulerView
    {
        public IndexSchedulerView(string tag_) : base()
        {
            InitializeComponent();
            tag = tag_;
            title = "Index Scheduler";
        }

        protected override void OpenObject(string id)
        {
            model = SchedulerFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;
        }

        /// <summary>
        /// "Overnight" becomes "Overnight Index" and "Libor" becomes "Libor Index". Any other
        /// value, including a null Type, fails both comparisons and throws.
        /// </summary>
        protected override void SetDisplayType()
        {
            var schType = model.Type;
            if (schType == "Overnight")
            {
                model.DisplayType = "Overnight Index";
            }
            else if (schType == "Libor")
            {
                model.DisplayType = "Libor Index";
            }
            else
            {
                throw new Exception("Invalid " + modelType + " type: " + schType);
            }
        }
    }
}
