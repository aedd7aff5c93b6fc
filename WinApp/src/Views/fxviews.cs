/*
 * Defines the WPF views and wrapper classes that display and edit FX and hybrid FX-IR models,
 * along with combo boxes for the generic FX settings. FXModelView is the controller here:
 * OpenObject loads a model by id, binds it to the definition layout and fills four content slots
 * according to the model's runtime type. The Black and DD/CEV branches place parameter views in
 * one of those slots, and those views bind a grid to a collection built from the model's pillar
 * array. The wrapper classes keep such a collection and copy it back into the model whenever items
 * are added, removed, replaced or moved.
 */
namespace WinApp.Views {
     using System;

     using System.Collections.Generic;



     using TalriTia;

     using TalriTia.Valuation;

     using System.Windows.Controls;

     using CustomUI;


     using System.Windows;




     using Microsoft.Win32;



     /* ************************************************************

      * GenericFXDefView

      * ************************************************************ */

     public partial class GenericFXDefView : UserControl {

          public GenericFXDefView() {

               InitializeComponent();

          }

     }



     /* ************************************************************

      * User Control for generic FX discretization selection.

      * ************************************************************ */

     public class GenericFXDiscretization : StyledComboBox {

          public GenericFXDiscretization() {

               // Items are added in this order, so index 0 is Euler and index 1 is Andersen for
               // any binding by selected index.
               this.AddChild("Euler");

               this.AddChild("Andersen");

          }

     }



     /* ************************************************************

      * User Control for generic FX model type selection.

      * ************************************************************ */

     public class GenericFXModelType : StyledComboBox {

          public GenericFXModelType() {

               // The order of the AddChild calls sets the selected index of each choice: 0 is
               // SABR, 1 is Jump and 2 is JumpSABR.
               this.AddChild("SABR");

               this.AddChild("Jump");

               this.AddChild("JumpSABR");

          }

     }



     /* ************************************************************

      * User Control for generic FX optimizer dimension selection.

      * ************************************************************ */

     public class GenericFXOptimizerDimension : StyledComboBox {

          public GenericFXOptimizerDimension() {

               // The order sets the indexes: 0 is 1D and 1 is MultiD.
               this.AddChild("1D");

               this.AddChild("MultiD");

          }

     }



     /* ************************************************************

      * DupireFXDefView

      * ************************************************************ */

     public partial class DupireFXDefView : UserControl {

          public DupireFXDefView() {

               InitializeComponent();

          }

     }



     /* ************************************************************

      * HybridLVView

      * ************************************************************ */

     public partial class HybridLVView : UserControl {

          public HybridLVView() {

               InitializeComponent();

          }

     }



     /* ************************************************************

      * DDFXDefView

      * ************************************************************ */

     public partial class DDFXDefView : UserControl {

          public DDFXDefView() {

               InitializeComponent();

          }

     }



     /* **********************************************************************

      * Controller class to show FX models.

      * **********************************************************************/

     public partial class FXModelView : ModelView {



          /// <summary>
          /// A tag of exactly "FX" gives the title "FX Model", and any other tag gives the hybrid
          /// FX-IR title.
          /// </summary>
          public FXModelView(string tag_) {

               InitializeComponent();

               tag = tag_;

               title = tag == "FX" ? "FX Model" : "Hybrid FX-IR Model" ;

          }



          protected override void OpenObject(string id) {

               // The loaded model becomes the data context before any slot is refilled, so the
               // definition fields show the new model even if a branch below throws.
               model = ModelFactory.Get(id, WinDb.ConfigDb, true);



               definitionLayout.DataContext = model;

               // Emptying all four slots first means each branch only sets the slots it uses, and
               // no panel from the previously opened model stays on screen.
               ClearLayouts();



               // Black model layouts

               if (model is BlackFX || model is BlackHW) {

                    // The cast to Model is needed because the BlackParamsView constructor takes a
                    // Model, and that constructor throws unless the model is a
                    // ParametricBlackModel.
                    userParamLayout.Content = new BlackParamsView((Model)model);

                    if (model is BlackHW) hybridLayout.Content = new HybridLVView();



                    // DD/CEV model layouts

               } else if (model is DDFX || model is CEVFX || model is DDHW || model is CEVHW) {

                    // The DD and CEV variants, both plain FX and Hull-White hybrids, share one
                    // definition view and one skew parameter view. Only the hybrids also get the
                    // hybrid and calibration panels.
                    modelDefLayout.Content = new DDFXDefView();

                    userParamLayout.Content = new DDParamsView((Model)model);

                    if (model is DDHW || model is CEVHW) {

                         hybridLayout.Content = new HybridLVView();

                         calibDefLayout.Content = new DDHWCalView();

                    }



                    // Dupire model layouts

               } else if (model is DupireFX || model is HybridDupire) {

                    // The Dupire branch fills no user-parameter slot, so that area stays empty
                    // after ClearLayouts.
                    modelDefLayout.Content = new DupireFXDefView();

                    if (model is HybridDupire) hybridLayout.Content = new HybridLVView();

                    calibDefLayout.Content = new DupireCalView();



                    // SABR does not exist yet

               } else if (model is SABRFX) {

                    // A model of this type loads but cannot be displayed, and the exception
                    // reaches the caller of OpenObject after the slots have already been cleared.
                    throw new Exception("No SABR");



               } else if (model is MertonFX || model is MertonHW) {

                    throw new Exception("No Merton");



               } else if (model is GenericFX) {

                    modelDefLayout.Content = new GenericFXDefView();

                    calibDefLayout.Content = new GenericCalView();



               } else {

                    // Any model type not matched above is rejected here, with the model's Type
                    // string included in the message.
                    throw new Exception("Invalid " + modelType + " type: " + model.Type);



               }

          }



          private void ClearLayouts() {

               modelDefLayout.Content = null;

               userParamLayout.Content = null;

               hybridLayout.Content = null;

               calibDefLayout.Content = null;

          }



          protected override void SetDisplayType() {

               // The Type string is matched exactly, including case. For example, "DDHW" becomes
               // "DD/Hull-White (3F)", and an unlisted string such as "SABRFX" throws.
               string s = model.Type;



               if (s == "BlackFX") {

                    model.DisplayType = "Black (1F)";



               } else if (s == "DDFX") {

                    model.DisplayType = "DD (1F)";



               } else if (s == "CEVFX") {

                    model.DisplayType = "CEV (1F)";



               } else if (s == "DupireFX") {

                    model.DisplayType = "Dupire (1F)";



               } else if (s == "BlackHW") {

                    model.DisplayType = "Black/Hull-White (3F)";



               } else if (s == "DDHW") {

                    model.DisplayType = "DD/Hull-White (3F)";



               } else if (s == "CEVHW") {

                    model.DisplayType = "CEV/Hull-White (3F)";



               } else if (s == "HybridDupire") {

                    model.DisplayType = "Dupire Hybrid (3F)";



               } else if (s == "GenericFX") {

                    model.DisplayType = "Generic FX";



               } else {

                    throw new Exception("Invalid " + modelType + " type: " + s);

               }

          }



     }



     /* ************************************************************

      * BlackParamsView

      * ************************************************************ */

     public partial class BlackParamsView : UserControl {

          public BlackParamsView(Model model) {

               InitializeComponent();



               // The check runs after InitializeComponent, so a wrong model type fails only after
               // the control has already been built.
               if (!(model is ParametricBlackModel)) {

                    throw new Exception("Invalid model type in parameter view: " + model.Type);

               }

               var thisModel = (ParametricBlackModel)model;

               // The grid binds to the wrapper's collection and not to the model's array, so adds
               // and removes in the grid reach the model through the wrapper's change handler.
               var parameterObject = new BlackParamWrapper(thisModel);



               // Set data binding on different layouts

               this.parameterGrid.ItemsSource = parameterObject.ListArray;

          }

     }



     /* ************************************************************

      * BlackParamWrapper

      * ************************************************************ */

     class BlackParamWrapper {

          /// <summary>
          /// The working list that the grid edits. It starts as a copy of the model's pillar array
          /// and is written back to that array on each collection change.
          /// </summary>
          private System.Collections.ObjectModel.ObservableCollection<BlackPillar> items;

          private ParametricBlackModel model;



          public BlackParamWrapper(ParametricBlackModel model_) {

               model = model_;

               // Wrapping the array in a new List gives the collection its own storage, so
               // inserting or removing rows never changes the model's array in place.
               items = new System.Collections.ObjectModel.ObservableCollection<BlackPillar>(new List<BlackPillar>(model.Parameters));

               items.CollectionChanged += this.OnChange;

          }



          public System.Collections.ObjectModel.ObservableCollection<BlackPillar> ListArray {

               get {

                    return items;

               }

               set {

                    this.items = value;

                    // The incoming items are copied into the model's existing array starting at
                    // index 0, so value must not hold more items than that array has slots.
                    value.CopyTo(model.Parameters, 0);

               }

          }



          private void OnChange(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {

               // A fresh array sized to the current count is needed because adds and removes
               // change the length. For example, after one row is removed from five, the model
               // gets a four-element array.
               model.Parameters = new BlackPillar[items.Count];

               items.CopyTo(model.Parameters, 0);

          }

     }



     /* ************************************************************

      * DDParamsView

      * ************************************************************ */

     public partial class DDParamsView : UserControl {

          public DDParamsView(Model model) {

               InitializeComponent();



               if (!(model is ParametricSkewModel)) {

                    throw new Exception("Invalid model type in skew parameter view: " + model.Type);

               }

               var thisModel = (ParametricSkewModel)model;

               // The skew pillars go through the shared CollectionWrapper, which supplies the
               // ListArray the grid binds to.
               var parameterObject = new WinApp.Utils.CollectionWrapper<SBPillar>(thisModel.Parameters);



               // Set data binding on different layouts

               this.parameterGrid.ItemsSource = parameterObject.ListArray;



          }

     }



     /* ************************************************************

      * DDParamWrapper

      * ************************************************************ */

     class DDParamWrapper {

          private System.Collections.ObjectModel.ObservableCollection<SBPillar> items;

          private ParametricSkewModel model;



          public DDParamWrapper(ParametricSkewModel model_) {

               model = model_;

               // As in BlackParamWrapper, the collection is built from a copy of the skew pillar
               // array, and OnChange replaces model.Parameters with an array sized to the new
               // count on each add, remove, replace or move.
               items = new System.Collections.ObjectModel.ObservableCollection<SBPillar>(new List<SBPillar>(model.Parameters));

               items.CollectionChanged += this.OnChange;

          }



          public System.Collections.ObjectModel.ObservableCollection<SBPillar> ListArray {

               get {

                    return items;

               }

               set {

                    this.items = value;

                    // The model's existing array is overwritten in place from index 0, so value
                    // must fit within its current length.
                    value.CopyTo(model.Parameters, 0);

               }

          }



          private void OnChange(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {

               model.Parameters = new SBPillar[items.Count];

               items.CopyTo(model.Parameters, 0);

          }

     }



}
