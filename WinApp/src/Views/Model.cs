/*
 * Connects valuation models to the shared object view. ModelView persists an edited model by first
 * letting a subclass copy its edits into it through RefreshModel and then writing it with
 * ModelFactory.Create to the configuration database. ModelViewFactory maps a tag chosen in the UI
 * to a concrete view class and to the model types that tag accepts.
 */
using TalriTia.Valuation;
using System;

namespace WinApp.Views
{

    public abstract class ModelView : ObjectView
    {
        public ModelView()
        {
            factory = new ModelViewFactory();
            objectCategory = TalriTia.ObjectCategory.Models;

            modelType = "model";
        }

        /// <summary>
        /// Save As calls this with the old ID, before the model is renamed and written under the
        /// new one.
        /// </summary>
        protected override void RemoveObject(string id)
        {
            TalriTia.ObjectFactory<Model>.Remove(id);
        }

        protected override void SaveObject(string id)
        {
            // Runs first so a subclass has pushed its edits into the model before it is written;
            // ObjectFactory<Model>.Remove with the same ID follows the write.
            RefreshModel();
            ModelFactory.Create((Model)model, WinDb.ConfigDb);
            TalriTia.ObjectFactory<Model>.Remove(id);
        }

        protected virtual void RefreshModel()
        {
        }
    }

    public class ModelViewFactory : ObjectViewFactory 
    {
        public ModelViewFactory() 
        {
            category = "Models";
            categoryName = "model";
        }

        public override bool GetView(string tag, out ObjectView view)
        {
            string id;
            bool viewCreated = GetObjectID(tag, out id);
            view = null;
            // When GetObjectID returns false no view is built, view stays null and false is
            // returned.
            if (viewCreated) 
            {
                // For example, tag "FX" builds an FXModelView for that tag and opens it with the
                // chosen ID; "FX" and "HybridFXIR" share one view class that receives the tag. An
                // unlisted tag throws before anything is opened.
                switch (tag) 
                {
                    // equity
                    case "BlackScholes":
                        view = new BlackScholesView();
                        break;

                    // rates
                    case "ShortRate":
                        view = new ShortRateView();
                        break;

                    // fx
                    case "FX":
                        view = new FXModelView(tag);
                        break;
                    case "HybridFXIR":
                        view = new FXModelView(tag);
                        break;
                    default:
                        throw new Exception("Unknown " + categoryName + ": " + tag);
                }
                view.Open(id);
            }
            return viewCreated;
        }

        protected override string[] AcceptableTypes(string tag)
        {
            // Each tag yields a fixed list, e.g. "ShortRate" gives ["HullWhite", "CIR"]; an
            // unlisted tag throws instead of returning an empty array.
            System.Collections.Generic.List<string> types = new System.Collections.Generic.List<string>();
            if (tag == "BlackScholes")
            {
                types.Add("BlackSurface");
                types.Add("BlackSwaption");
            }
            else if (tag == "ShortRate")
            {
                types.Add("HullWhite");
                types.Add("CIR");
            }
            else if (tag == "BGM")
            {
                types.Add("BGM");
            }
            else if (tag == "FX")
            {
                types.Add("BlackFX");
                types.Add("DDFX");
                types.Add("CEVFX");
                types.Add("DupireFX");
                types.Add("SABRFX");
                types.Add("MertonFX");
                types.Add("GenericFX");
            }
            else if (tag == "HybridFXIR")
            {
                types.Add("BlackHW");
                types.Add("DDHW");
                types.Add("CEVHW");
                types.Add("HybridDupire");
                types.Add("MertonHW");
            }
            else
            {
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }

            return types.ToArray();
        }
    }
}
