/*
 * Defines the WPF controllers for the interest-rate models: a Heston IR view and a short-rate view
 * that handles either Hull-White or CIR. Each view's OpenObject loads the model by id, binds it to
 * the definition layout and sets up the panels for that model's type string. SetDisplayType maps
 * type strings to labels. The short-rate view also runs calibration on the pricing date and binds
 * the resulting report. Hull-White pillars are edited in a separate collection that RefreshModel
 * copies back into the model as a new array.
 */
using System;

using System.Collections.Generic;

using System.Linq;



using TalriTia;

using TalriTia.Valuation;

using System.Windows.Controls;

using CustomUI;


using System.Windows;

using WinApp;



namespace WinApp.Views {
     /* **********************************************************************

      * Controller class to show Heston IR models.

      * **********************************************************************/

     public partial class HestonIRView : ModelView {

          private HestonIR thisModel;



          public HestonIRView(string tag_) {

               InitializeComponent();

               tag = tag_;

               title = "Heston Model";

          }



          protected override void OpenObject(string id) {

               model = ModelFactory.Get(id, WinDb.ConfigDb, true);

               // The direct cast throws InvalidCastException if the id names a model that is not a
               // HestonIR.
               thisModel = (HestonIR)model;

               definitionLayout.DataContext = model;

               // The grid binds straight to the model's user parameter collection, with no
               // intermediate copy, so no write-back step is needed for this view.
               parameterGrid.ItemsSource = thisModel.UserParameters.Parameters;

          }



          protected override void SetDisplayType() {

               string s = model.Type;



               if (s == "HestonIR") {

                    model.DisplayType = "Heston IR";



               } else {

                    throw new Exception("Invalid " + modelType + " type: " + s);

               }

          }

     }



     /* **********************************************************************

      * Controller class to show short-rate models (Hull-White or CIR).

      * **********************************************************************/

     public partial class ShortRateView : ModelView{

          private ShortRate1FModel thisModel;

          private System.Collections.ObjectModel.ObservableCollection<HWPillar> parameters;



          public ShortRateView() {

               InitializeComponent();

               tag = "ShortRate";

               title = "Short-Rate Model";

               // Binding the date box to the shared pricing schedule lets Calibrate_Handler read
               // the pricing date the user picked.
               dateBox.DataContext = pricingSchedule;

          }



          private void Calibrate_Handler(Object sender, RoutedEventArgs e) {

               // The wait cursor is set before the try block so that the finally block always
               // restores it, whether calibration succeeds or fails.
               System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

               try {

                    // The model is passed to the config database before market data is loaded and
                    // calibration runs on the chosen pricing date.
                    model.Set(WinDb.ConfigDb, true);

                    var pricingDate = pricingSchedule.PricingDate;

                    thisModel.SetMarketData(pricingDate, WinDb.MarketDb);

                    // Full calculation stays on only for the length of this calibration, because
                    // the finally block switches it back off.
                    thisModel.SetCalculateAll(true);

                    // Clearing first makes Calibration the only timing started here, and timeBox
                    // then shows the cell at row 0, column 1 of GetTimes.
                    Timer.Clear(); Timer.Start("Calibration");

                    thisModel.Calibrate(pricingDate);

                    Timer.Stop("Calibration");



                    var s = model.Type;

                    if (s == "HullWhite") {

                         calibrationLayout.DataContext = ((HullWhite)model).CalibrationReport();

                    } else if (s == "CIR") {

                         // The CIR report is kept in a local so the same object supplies both the
                         // calibration layout and the optimum-parameter panel.
                         var report_ = ((CIR)model).CalibrationReport();

                         calibrationLayout.DataContext = report_;

                         cirOptParams.DataContext = report_.OptimumParameters;

                    }



                    // Selecting the first expiry row makes the grid show a row from the newly
                    // bound report.
                    expiryGrid.SelectedIndex = 0;



                    Object[,] times = Timer.GetTimes();

                    timeBox.Text = times[0, 1].ToString();



               } catch (Exception except) {

                    // Any failure along the way, from a bad date to a failed calibration or a
                    // report of the wrong type, ends up here as a message box and is not rethrown.
                    Prompt.Error("Could not calibrate model \n" + except.Message);

               } finally {

                    thisModel.SetCalculateAll(false);

                    System.Windows.Input.Mouse.OverrideCursor = null;

               }

          }



          private void Target_SelectionChanged(object sender, SelectionChangedEventArgs e) {

               SetTargetCalibration();

          }



          // Loading Hull-White or CIR model

          protected override void OpenObject(string id) {

               model = ModelFactory.Get(id, WinDb.ConfigDb, true);

               definitionLayout.DataContext = model;

               // All type-specific panels are collapsed first, so switching from a Hull-White
               // model to a CIR model (or back) leaves only the new type's panels visible.
               HideAll();

               var type = model.Type;



               if (type == "HullWhite") {

                    hwCalibLayout.Visibility = Visibility.Visible;

                    hwParamLayout.Visibility = Visibility.Visible;

                    hwMR.Visibility = Visibility.Visible;

                    hwVol.Visibility = Visibility.Visible;

                    optIt.Visibility = Visibility.Visible;

                    thisModel = (HullWhite)model;

                    // The Hull-White pillars are copied into a separate observable collection for
                    // the grid, and RefreshModel writes that collection back to the model. The CIR
                    // branch builds no such collection.
                    parameters = new System.Collections.ObjectModel.ObservableCollection<HWPillar>(((HullWhite)model).Parameters);

                    parameterGrid.ItemsSource = parameters;

               } else if (type == "CIR") {

                    cirCalibLayout.Visibility = Visibility.Visible;

                    cirDiscretizationLayout.Visibility = Visibility.Visible;

                    cirParamLayout.Visibility = Visibility.Visible;

                    cirOptParams.Visibility = Visibility.Visible;

                    thisModel = (CIR)model;

               } else {

                    throw new Exception("Invalid " + modelType + " type: " + type);

               }

          }



          private void HideAll() {

               var v = Visibility.Collapsed;



               hwCalibLayout.Visibility = v;

               hwParamLayout.Visibility = v;

               hwMR.Visibility = v;

               hwVol.Visibility = v;

               optIt.Visibility = v;



               cirCalibLayout.Visibility = v;

               cirDiscretizationLayout.Visibility = v;

               cirParamLayout.Visibility = v;

               cirOptParams.Visibility = v;

          }



          protected override void SetDisplayType() {

               string s = model.Type;



               if (s == "HullWhite") {

                    model.DisplayType = "Hull-White";



               } else if (s == "CIR") {

                    model.DisplayType = "CIR";



               } else {

                    throw new Exception("Invalid " + modelType + " type: " + s);

               }

          }



          private void SetTargetCalibration() {

               coTerminalLayout.Visibility = Visibility.Collapsed;

               targetDateLayout.Visibility = Visibility.Collapsed;



               // Index 0 shows the co-terminal settings and index 1 shows the target-date
               // settings. Any other index, such as -1 when nothing is selected, leaves both
               // hidden because they were collapsed just above.
               switch (targetBox.SelectedIndex) {

                    case 0:

                         coTerminalLayout.Visibility = Visibility.Visible;

                         break;



                    case 1:

                         targetDateLayout.Visibility = Visibility.Visible;

                         break;

               }

          }



          protected override void RefreshModel() {

               // Only Hull-White models hold grid-edited pillars in this view, so a CIR model is
               // left unchanged here.
               var type = model.Type;

               if (type == "HullWhite") {

                    ((HullWhite)model).Parameters = new List<HWPillar>(parameters).ToArray(); ;

               }

          }

     }

}
