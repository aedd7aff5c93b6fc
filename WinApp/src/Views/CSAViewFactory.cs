/*
 * View factory for the CSAs category. It resolves a tag to a stored object ID through the base
 * class and opens a CSAView for it; "Standard" is the one tag it knows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace WinApp.Views
{
    public class CSAViewFactory : ObjectViewFactory
    {
        public CSAViewFactory()
        {
            category = "CSAs";
            categoryName = "CSA";
        }

        public override bool GetView(string tag, out ObjectView view)
        {
            // When no ID is found, view stays null and the method returns false without checking
            // the tag.
            var exists = GetObjectID(tag, out string id);

            view = null;
            if (exists)
            {
                if (tag == "Standard")
                    view = (tag == "Standard" ? new CSAView() : null);
                else
                    throw new Exception("Unknown " + categoryName + ": " + tag);

                view.Open(id);
            }

            return exists;
        }

        /// <summary>
        /// Accepts only "Standard" and returns it as the one allowed type; any other tag throws.
        /// </summary>
        protected override string[] AcceptableTypes(string tag)
        {
            List<string> result = new List<string>();

            if (tag == "Standard")
                result.Add("Standard");
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);

            return result.ToArray();
        }
    }
}
