/*
 * Editor view for discount curves whose type is "CSA" or "CTD". OpenObject loads the curve by id
 * from the config database and binds it to the definition layout. It then collapses every
 * type-specific panel and shows only the panels for the loaded type. For CTD curves, the add and
 * remove handlers edit the list of source curve names through sourceCurveGrid and assign the
 * returned list back to SourceCurves. SetDisplayType maps the stored type string to a display
 * label.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TalriTia;
using TalriTia.Market;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for DiscountCurveView.xaml
    /// </summary>
    public partial class DiscountCurveView : YieldCurveView
    {
        /// <summary>
        /// Set by OpenObject to the inherited model cast to YieldCurve; the handlers below use
        /// their own local CTDCurve cast instead of this field.
        /// </summary>
        private YieldCurve thisModel;
        #region Constructor
        public DiscountCurveView()
        {
            InitializeComponent();

            // modelType is also used in the "Invalid ... type" messages thrown by OpenObject and
            // SetDisplayType.
            tag = "Discount";
            modelType = "discount curve";
            title = "Discount Curve";
        }
        #endregion
        #region GUIEvents
        private void RemoveItem_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only CTD curves carry source curves, so for a CSA curve this throws and the
                // catch shows the message rather than editing anything.
                if (!(model is CTDCurve)) throw new Exception("Curve type: " + model.Type + " does not have CTD source curves");
                CTDCurve thisModel = (CTDCurve)model;

                if (Prompt.OKCancel("Remove curve", "Are you sure you want to remove the selected curve?"))
                {
                    // RemoveItem returns the updated list, and that list replaces SourceCurves, so
                    // the model holds the result of the removal.
                    thisModel.SourceCurves = sourceCurveGrid.RemoveItem<string>(thisModel.SourceCurves);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }
        private void AddItem_Handler(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(model is CTDCurve)) throw new Exception("Curve type: " + model.Type + " does not have CTD source curves");
                CTDCurve thisModel = (CTDCurve)model;

                // The clicked control's Tag is passed to AddItem with the chosen curve name; a
                // control with no Tag fails here and is reported through Prompt.Error.
                string tag = ((Control)sender).Tag.ToString();
                string selected;
                // Nothing is added unless Select returns true with a chosen curve id, so leaving
                // the picker without a choice keeps SourceCurves unchanged.
                if (ObjectLoader.Select("Curves", out selected))
                {
                    thisModel.SourceCurves = sourceCurveGrid.AddItem<string>(selected, thisModel.SourceCurves, tag);
                }
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
        }

        #endregion
        #region Inherited
        protected override void OpenObject(string id)
        {
            model = YieldCurveFactory.Get(id, WinDb.ConfigDb, true);
            thisModel = (YieldCurve)model;

            definitionLayout.DataContext = model;
            Visibility show = Visibility.Visible;
            // Collapsing all panels first keeps panels from a previously opened curve of the other
            // type from staying visible.
            HideAll();

            string type = model.Type;
            switch (type)
            {
                case "CSA":
                    csaLayout.Visibility = show;
                    break;
                case "CTD":
                    ctdLayout.Visibility = show;
                    ctdSourceCurveLayout.Visibility = show;
                    // For CTD the grid is bound directly to the model's SourceCurves list.
                    sourceCurveGrid.ItemsSource = ((CTDCurve)model).SourceCurves;
                    break;
                default:
                    // Any other type aborts with all panels already collapsed, leaving only the
                    // definition layout bound.
                    throw new Exception("Invalid " + modelType + " type: " + type);
            }
        }

        private void HideAll()
        {
            Visibility hide = Visibility.Collapsed;

            csaLayout.Visibility = hide;
            ctdLayout.Visibility = hide;
            ctdSourceCurveLayout.Visibility = hide;
        }

        protected override void SetDisplayType()
        {
            // Both known types use their type string unchanged as the label; any other type
            // throws.
            string type = model.Type;
            switch (type)
            {
                case "CSA":
                    model.DisplayType = "CSA";
                    break;
                case "CTD":
                    model.DisplayType = "CTD";
                    break;
                default:
                    throw new Exception("Invalid " + modelType + " type: " + type);
            }
        }
        #endregion
    }
}
