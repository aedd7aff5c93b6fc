/*
 * Maps curve tags to curve views and curve types to tags. GetView and OpenView turn a tag into one
 * of three views, resolving "All" through the stored type of the selected curve. AcceptableTypes
 * and Tag hold the same grouping of curve types in opposite directions, so a new type has to be
 * added to both.
 */
using System;
using System.Collections.Generic;

using TalriTia;

namespace WinApp.Views
{
    /// <summary>
    /// Factory class for yield curve user views
    /// </summary>
    public class YieldCurveViewFactory : ObjectViewFactory
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public YieldCurveViewFactory()
        {
            // Must equal the "Curves" case in FactoryFactory.FactoryByType, and it is also passed
            // to ObjectLoader.Select below.
            category = "Curves";
            categoryName = "curve";
        }

        // Get view functions
        public override bool GetView(string tag, out ObjectView view)
        {
            bool returnValue = GetObjectID(tag, out string id);
            view = null;
            if (returnValue)
            {
                // For "All" the tag comes from the curve's stored type; for example, "Libor" maps
                // to "Standard", and an unknown type throws inside Tag.
                if (tag == "All") tag = Tag(WinDb.ConfigDb.ObjectType(id, ObjectCategory.Curves));
                // Only reached when GetObjectID succeeds; otherwise view stays null and false is
                // returned.
                view = OpenView(tag, id);
            }
            return returnValue;
        }

        public ObjectView OpenView(string tag, string id)
        {
            ObjectView view;
            switch (tag)
            {
                case "Standard":
                    view = new StandardYieldCurveView();
                    break;
                case "ZeroRate":
                    view = new ZeroRateCurveView();
                    break;
                case "Discount":
                    view = new DiscountCurveView();
                    break;
                default:
                    // Throws before any view is created, so nothing is opened for an unknown tag;
                    // "All" itself is not accepted here.
                    throw new Exception("Unknown " + categoryName + ": " + tag);
            }
            view.Open(id);
            return view;
        }

        // Special functions
        /// <summary>
        /// Select zero rate curve view user
        /// </summary>
        /// <param name="view">User view</param>
        /// <returns>Returns TRUE if user confirms selection or FALSE otherwise</returns>
        public bool GetZeroRateView(out ObjectView view)
        {
            // Only zero rate curves are offered, and the chosen one is opened directly without
            // going through OpenView.
            var types = new string[] { "ZeroRate" };
            bool returnValue = ObjectLoader.Select(category, out string id, types, true);
            view = null;
            if (returnValue)
            {
                view = new ZeroRateCurveView();
                view.Open(id);
            }
            return returnValue;
        }

        // Miscellaneous
        /// <summary>
        /// Acceptable sources for selection from loader
        /// </summary>
        /// <param name="tag">Object tag to differentiate type</param>
        protected override string[] AcceptableTypes(string tag)
        {
            // Only "Standard", "ZeroRate" and "Discount" are valid; any other tag, including
            // "All", throws.
            List<string> types = new List<string>();
            if (tag == "Standard")
            {
                types.Add("OIS");
                types.Add("Libor");
                types.Add("Tenor");
                types.Add("CrossCurrency");
                types.Add("Credit");
                types.Add("Bond");
            }
            else if (tag == "ZeroRate")
            {
                types.Add("ZeroRate");
            }
            else if (tag == "Discount")
            {
                types.Add("CSA");
                types.Add("CTD");
            }
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);

            return types.ToArray();
        }

        /// <summary>
        /// Tag for this object
        /// </summary>
        /// <param name="type">Object type</param>
        /// <returns>Define tag that characterizes user view</returns>
        public string Tag(string type)
        {
            // Inverse of AcceptableTypes: every type listed there returns the tag it is listed
            // under, and "ZeroRate" maps to itself.
            if (type == "OIS" || type == "Libor" || type == "Tenor" || 
                type == "CrossCurrency" || type == "Credit" || type == "Bond")
                return "Standard";
            else if (type == "ZeroRate")
                return type;
            else if (type == "CSA" || type == "CTD")
                return "Discount";
            else
                throw new Exception("Unknown " + categoryName + " type: " + type);
        }
    }
}
