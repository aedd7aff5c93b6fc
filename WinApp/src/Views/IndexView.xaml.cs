/*
 * Wires index objects into the shared object-view framework. IndexView sets the category used by
 * every concrete index screen and how index objects are removed and saved. IndexViewFactory gets
 * an ID through GetObjectID, then uses the category tag to choose the concrete view and the model
 * type names it accepts. Saving writes through IndexFactory and then drops the cached copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using FirstFloor.ModernUI.Windows.Controls;

using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    public abstract class IndexView : ObjectView
    {
        public IndexView() : base()
        {
            factory = new IndexViewFactory();

            modelType = "index";
            objectCategory = ObjectCategory.Indexes;
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<Index>.Remove(id);
        }

        /// <summary>
        /// Writes the current model into the configuration database. Removing the cached entry
        /// afterwards means a later lookup of id gets the stored object rather than the one held
        /// before saving.
        /// </summary>
        protected override void SaveObject(string id)
        {
            IndexFactory.Create((Index)model, WinDb.ConfigDb);
            ObjectFactory<Index>.Remove(id); //force reload from DB
        }
    }


    public class IndexViewFactory : ObjectViewFactory
    {
        public IndexViewFactory() : base()
        {
            category = "Indexes";
            categoryName = "index";
        }

        /// <summary>
        /// Returns false, leaving view null, when GetObjectID yields no ID. Otherwise the tag picks
        /// the view (for example "CashRate" gives a LiborIndexView), which is opened on that ID
        /// before returning true.
        /// </summary>
        public override bool GetView(string tag, out ObjectView view)
        {
            string id;
            bool found = GetObjectID(tag, out id);
            view = null;

            if (found)
            {
                switch (tag)
                {
                    case "FX": view = new FXIndexView(); break;
                    case "CashRate": view = new LiborIndexView(); break;
                    case "CMS": view = new CMSIndexView(); break;
                    // Reached only after an ID was obtained, so an unsupported tag throws instead
                    // of returning a null view.
                    default:
                        throw new Exception("Unknown " + categoryName + ": " + tag);
                }

                view.Open(id);
            }

            return found;
        }

        /// <summary>
        /// Maps each tag to its allowed model type names, such as Overnight and Libor for CashRate.
        /// These tags must match those in GetView, and any other tag throws.
        /// </summary>
        protected override string[] AcceptableTypes(string tag)
        {
            List<string> types = new List<string>();

            if (tag == "FX")
                types.Add("SpotFX");
            else if (tag == "CashRate")
            {
                types.Add("Overnight");
                types.Add("Libor");
            }
            else if (tag == "CMS")
            {
                types.Add("CMS");
                types.Add("CMSSpread");
            }
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);

            return types.ToArray();
        }
    }
}
