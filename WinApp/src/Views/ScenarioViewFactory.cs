/*
 * Provides the view factory for scenarios, which use a single tag, "Scenario". GetView obtains an
 * id through the base class and opens a ScenarioView on it. AcceptableTypes lists the five
 * scenario kinds for that tag and Tag maps each of them back to it; any other tag or type throws.
 */
using System;
using System.Collections.Generic;

namespace WinApp.Views
{
    public class ScenarioViewFactory : ObjectViewFactory
    {
        public ScenarioViewFactory() 
        {
            category = "Scenarios";
            categoryName = "scenario";
        }

        public override bool GetView(string tag, out ObjectView view)
        {
            string id;
            // A false result means no id was obtained; view is then returned as null and no view
            // is built.
            bool success = base.GetObjectID(tag, out id);
            view = null;
            if (success)
            {
                view = OpenView(tag, id);
            }
            return success;
        }

        public ObjectView OpenView(string tag, string id)
        {
            ObjectView view;
            if (tag == "Scenario") 
            {
                view = new ScenarioView(tag);
            }
            else 
            {
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }
            view.Open(id);
            return view;
        }
        protected override string[] AcceptableTypes(string tag)
        {
            List<string> types = new List<string>();
            
            if (tag == "Scenario")
            {
                types.Add("SingleQuote");
                types.Add("CurveShift");
                types.Add("FXSpot");
                types.Add("FXVolatilityShift");
                types.Add("CubeShift");
            }
            else 
            {
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }

            return types.ToArray();
        }

        /// <summary>
        /// Matches AcceptableTypes: any type outside the five listed ones throws rather than
        /// defaulting to "Scenario".
        /// </summary>
        public string Tag(string type)
        {
            if (type == "SingleQuote" || type == "CurveShift" || type == "FXSpot" || type == "FXVolatilityShift" || type == "CubeShift")
            {
                return "Scenario";
            }
            else
            {
                throw new Exception("Unknown " + categoryName + " type: " + type);
            }
            
        }



    }

}
