/*
 * Edits risk scenarios with one view class for all scenario kinds. Opening an id loads the
 * scenario from the configuration database, collapses all five kind-specific panels, and then
 * shows the one named by the scenario's Type string. Saving writes the scenario back and then
 * calls ObjectFactory<Scenario>.Remove with the id.
 */
using TalriTia;
using TalriTia.Risk.Scenarios;
using System;
using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    public partial class ScenarioView : ObjectView
    {
        /// <summary>
        /// This constructor sets the factory and category itself rather than getting them from an
        /// intermediate base like QuoteView.
        /// </summary>
        public ScenarioView(string tag_) : base()
        {
            InitializeComponent();
            factory = new ScenarioViewFactory();
            objectCategory = ObjectCategory.Scenarios;
            modelType = "scenario";
            tag = tag_;
            title = "Risk Scenario";
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<Scenario>.Remove(id);
        }

        /// <summary>
        /// Create runs before Remove, so Remove is reached only after a write that did not throw.
        /// </summary>
        protected override void SaveObject(string id)
        {
            ScenarioFactory.Create((Scenario)model, WinDb.ConfigDb);
            ObjectFactory<Scenario>.Remove(id);
        }

        protected override void OpenObject(string id)
        {
            model = ScenarioFactory.Get(id, WinDb.ConfigDb, true);

            definitionLayout.DataContext = model;
            // Collapsing first stops a panel left visible by a previously opened scenario from
            // staying shown alongside the new one.
            ClearLayouts();
            string scenType = model.Type;

            var commonVisibility = Visibility.Visible;

            // Type strings are matched exactly. An unknown type throws after the panels are
            // already collapsed, leaving none visible.
            if (scenType == "SingleQuote") 
            {
                singleQuoteLayout.Visibility = commonVisibility;
            }
            else if (scenType == "CurveShift")
            {
                curveShiftLayout.Visibility = commonVisibility;
            }
            else if (scenType == "FXSpot")
            {
                fxSpotLayout.Visibility = commonVisibility;
            }
            else if (scenType == "FXVolatilityShift")
            {
                fxVolatilityShiftLayout.Visibility = commonVisibility;
            }
            else if (scenType == "CubeShift")
            {
                cubeShiftLayout.Visibility = commonVisibility;
            }
            else
            {
                throw new Exception("Invalid " + modelType + " type: " + scenType);
            }
        }

        private void ClearLayouts()
        {
            var commonVisibility = Visibility.Collapsed;
            singleQuoteLayout.Visibility = commonVisibility;
            curveShiftLayout.Visibility = commonVisibility;
            fxSpotLayout.Visibility = commonVisibility;
            fxVolatilityShiftLayout.Visibility = commonVisibility;
            cubeShiftLayout.Visibility = commonVisibility;
        }

        /// <summary>
        /// Uses the same five type names as OpenObject and ScenarioViewFactory.AcceptableTypes; for
        /// example, "CurveShift" displays as "Curve Parallel Shift".
        /// </summary>
        protected override void SetDisplayType()
        {
            string scenType = model.Type;
            switch (scenType)
            {
            case "SingleQuote":
                model.DisplayType = "Single Quote";
                break;
            case "CurveShift":
                model.DisplayType = "Curve Parallel Shift";
                break;
            case "FXSpot":
                model.DisplayType = "FX Spot";
                break;
            case "FXVolatilityShift":
                model.DisplayType = "FX Volatility Shift";
                break;
            case "CubeShift":
                model.DisplayType = "Swaption Cube Shift";
                break;
            default:
                throw new Exception("Invalid " + modelType + " type: " + scenType);
            }
        }
    }
}
