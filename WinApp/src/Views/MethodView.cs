/*
 * Edits pricing methods kept in the static database. MethodViewFactory asks the user for a method
 * ID of an accepted type and, when one is chosen, builds a MethodView and opens it. OpenObject
 * loads the method, binds it, and shows only the panels for its type. SaveObject writes the model
 * back through MethodFactory. SetDisplayType maps each of the four types (Analytic, PDE1F,
 * MonteCarlo, Replication) to a readable name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using TalriTia;
using TalriTia.Valuation;

namespace WinApp.Views
{
    /// <summary>
    /// View for pricing methods. Only the panels of the opened type are shown; Analytic has no
    /// fields. The library writes back only MonteCarlo and PDE1F methods.
    /// </summary>
    public partial class MethodView : ObjectView
    {
        public MethodView(string tag_) : base()
        {
            InitializeComponent();
            // The factory and category link this view to the "Methods" category of the database.
            factory = new MethodViewFactory();
            objectCategory = ObjectCategory.Methods;
            modelType = "method";
            tag = tag_;
            title = "Pricing Method";
        }

        protected override void RemoveObject(string id)
        {
            // Removes the ID from ObjectFactory<Method>; nothing else is done here.
            ObjectFactory<Method>.Remove(id);
        }

        protected override void SaveObject(string id)
        {
            // Writes the bound method to ConfigDb, then drops the ID from ObjectFactory<Method>,
            // as RemoveObject does.
            MethodFactory.Create((Method)model, WinDb.ConfigDb);
            ObjectFactory<Method>.Remove(id);
        }

        protected override void OpenObject(string id)
        {
            model = MethodFactory.Get(id, WinDb.ConfigDb, true);
            definitionLayout.DataContext = model;

            // All four panels are collapsed first, so panels from a previously opened type do not
            // stay visible.
            Visibility c = Visibility.Collapsed;
            mcLayout.Visibility = c;
            pdeLayout.Visibility = c;
            timeGridLayout.Visibility = c;
            replicationLayout.Visibility = c;

            Visibility v = Visibility.Visible;
            // MonteCarlo and PDE1F share the time-grid panel. Replication shows only its own
            // panel, and Analytic shows none.
            switch (model.Type)
            {
                case "MonteCarlo":
                    mcLayout.Visibility = v;
                    timeGridLayout.Visibility = v;
                    break;
                case "PDE1F":
                    pdeLayout.Visibility = v;
                    timeGridLayout.Visibility = v;
                    break;
                case "Replication":
                    replicationLayout.Visibility = v;
                    break;
                case "Analytic":
                    break;
                default:
                    // Any type outside the four throws after the model is already bound and every
                    // panel is collapsed.
                    throw new Exception("Invalid " + modelType + " type: " + model.Type);
            }
        }

        protected override void SetDisplayType()
        {
            // Uses the same four types as OpenObject, so a type accepted there also gets a display
            // name here.
            switch (model.Type)
            {
                case "MonteCarlo":
                    model.DisplayType = "Monte Carlo";
                    break;
                case "PDE1F":
                    model.DisplayType = "PDE (1F)";
                    break;
                case "Replication":
                    model.DisplayType = "Replication";
                    break;
                case "Analytic":
                    model.DisplayType = "Analytic";
                    break;
                default:
                    throw new Exception("Invalid " + modelType + " type: " + model.Type);
            }
        }
    }

    public class MethodViewFactory : ObjectViewFactory
    {
        public MethodViewFactory()
        {
            category = "Methods";
            categoryName = "method";
        }

        /// <summary>
        /// Returns false with a null view when no ID is chosen; "Method" is the only tag.
        /// </summary>
        public override bool GetView(string tag, out ObjectView view)
        {
            string id;
            // The tag's accepted types go to the selection dialog. A false result means no ID was
            // chosen.
            bool found = GetObjectID(tag, out id);
            view = null;
            // The tag is checked only after an ID is chosen. With an unknown tag, AcceptableTypes
            // throws first, inside GetObjectID.
            if (found)
            {
                if (tag == "Method")
                    view = new MethodView(tag);
                else
                    throw new Exception("Unknown " + categoryName + ": " + tag);
                // Opening runs OpenObject, which throws for a method of an unknown type.
                view.Open(id);
            }
            return found;
        }

        /// <summary>
        /// The method types MethodFactory reads.
        /// </summary>
        protected override string[] AcceptableTypes(string tag)
        {
            // These four names match the cases in OpenObject and SetDisplayType.
            List<string> types = new List<string>();
            if (tag == "Method")
            {
                types.Add("Analytic");
                types.Add("PDE1F");
                types.Add("MonteCarlo");
                types.Add("Replication");
            }
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);
            return types.ToArray();
        }
    }
}
