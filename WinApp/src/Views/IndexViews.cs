/*
 * Three views share the index view base: FX spot indexes, cash-rate indexes (Overnight, Libor) and
 * CMS or CMS spread indexes. Each constructor sets a tag and a title. OpenObject loads the index
 * by ID from the static database and binds it to the definition panel. SetDisplayType maps the
 * stored type to its readable name and throws for any type the view does not handle.
 */
using System;
using System.Windows;
using TalriTia.Trades;

namespace WinApp.Views
{
    /// <summary>
    /// View for FX indexes (SpotFX)
    /// </summary>
    public partial class FXIndexView : IndexView
    {
        public FXIndexView()
        {
            InitializeComponent();
            // Tag and title are only stored here; the base view uses them.
            tag = "FX";
            title = "FX Index";
        }

        protected override void OpenObject(string id)
        {
            // The loaded index becomes the model that SetDisplayType later reads, and the fields
            // bind to it.
            model = IndexFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;
        }

        protected override void SetDisplayType()
        {
            // SpotFX is the only type accepted here. Any other type throws, and the message uses
            // the inherited modelType.
            if (model.Type == "SpotFX")
                model.DisplayType = "Spot FX";
            else
                throw new Exception("Invalid " + modelType + " type: " + model.Type);
        }
    }

    /// <summary>
    /// View for cash-rate indexes (Overnight and Libor), which share their fields.
    /// </summary>
    public partial class LiborIndexView : IndexView
    {
        public LiborIndexView()
        {
            InitializeComponent();
            tag = "CashRate";
            title = "Cash Rate Index";
        }

        protected override void OpenObject(string id)
        {
            model = IndexFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;
        }

        protected override void SetDisplayType()
        {
            // Overnight and Libor indexes share one view and differ only in the display name.
            if (model.Type == "Overnight")
                model.DisplayType = "Overnight Index";
            else if (model.Type == "Libor")
                model.DisplayType = "Libor Index";
            else
                throw new Exception("Invalid " + modelType + " type: " + model.Type);
        }
    }

    /// <summary>
    /// View for swap-rate indexes: CMS, or the spread of two CMS indexes.
    /// </summary>
    public partial class CMSIndexView : IndexView
    {
        public CMSIndexView()
        {
            InitializeComponent();
            tag = "CMS";
            title = "CMS Index";
        }

        /// <summary>
        /// Only the panel of the opened type is shown.
        /// </summary>
        protected override void OpenObject(string id)
        {
            model = IndexFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;

            // Both panels are hidden first. Without this, a panel shown for a CMS index could stay
            // visible after a CMS spread index is opened in the same view.
            cmsLayout.Visibility = Visibility.Collapsed;
            cmsSpreadLayout.Visibility = Visibility.Collapsed;
            // For an unknown type the model is already bound and both panels stay hidden when the
            // exception is thrown.
            if (model.Type == "CMS")
                cmsLayout.Visibility = Visibility.Visible;
            else if (model.Type == "CMSSpread")
                cmsSpreadLayout.Visibility = Visibility.Visible;
            else
                throw new Exception("Invalid " + modelType + " type: " + model.Type);
        }

        protected override void SetDisplayType()
        {
            if (model.Type == "CMS")
                model.DisplayType = "CMS Index";
            else if (model.Type == "CMSSpread")
                model.DisplayType = "CMS Spread Index";
            else
                throw new Exception("Invalid " + modelType + " type: " + model.Type);
        }
    }
}
