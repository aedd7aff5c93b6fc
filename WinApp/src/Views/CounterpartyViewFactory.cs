/*
 * Maps counterparty view tags to views and stored types. Only the "Standard" tag and the
 * "BiLateral" type are known, and any other value throws with a message naming the counterparty
 * category. GetView opens a view only when the base GetObjectID reports that the tagged object
 * exists in the database.
 */
using TalriTia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinApp.Views
{
    public class CounterpartyViewFactory : ObjectViewFactory
    {
        public CounterpartyViewFactory()
        {
            category = "Counterparties";
            categoryName = "counterparty";
        }

        public override bool GetView(string tag, out ObjectView view)
        {
            string id;
            bool isInDb = GetObjectID(tag, out id);
            // view stays null whenever isInDb is false, so callers must check the return value
            // first.
            view = null;
            if (isInDb)
            {
                view = OpenView(tag, id);
            }
            return isInDb;
        }

        public ObjectView OpenView(string tag, string id)
        {
            ObjectView newView = null;
            
            if (tag == "Standard")
            {
                newView = new CounterpartyView();
            }
            else
            {
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }

            // Loads the object immediately, so a missing id fails here rather than when the view
            // is shown.
            newView.Open(id);
            return newView;
        }

        /// <summary>
        /// Lists the stored types valid for a tag: only "BiLateral" for "Standard".
        /// </summary>
        protected override string[] AcceptableTypes(string tag)
        {
            List<String> types = new List<String>();
            if (tag == "Standard")
            {
                types.Add("BiLateral");
            }
            else
            {
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }
            return types.ToArray();
        }

        /// <summary>
        /// Reverse of AcceptableTypes: gives the tag that shows a stored type.
        /// </summary>
        public string Tag(string type)
        {
            if (type == "BiLateral")
            {
                return "Standard";
            }
            else
            {
                throw new Exception("Unknown " + categoryName + " type: " + type);
            }
        }
    }
}
