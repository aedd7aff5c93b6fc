/*
 * Provides portfolio views. PortfolioViewFactory maps a tag to an object id and creates a
 * PortfolioView for "Portfolio", the only tag it accepts, then opens that view with the id.
 * PortfolioWrapper exposes a portfolio's trade items as an observable collection and writes them
 * back into the portfolio's TradeIDList array whenever that collection changes or is assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TalriTia.Trades;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Presentation;

namespace WinApp.Views
{
    class PortfolioWrapper
    {
        private ObservableCollection<PortfolioItem> items;
        private Portfolio p;

        

        public PortfolioWrapper(Portfolio p_) 
        {
            p = p_;
            // The items are copied into a new list, so later edits go to the collection and reach
            // the array only through the rebuild in OnChange.
            items= new ObservableCollection<PortfolioItem>(new List<PortfolioItem>(p.TradeIDList));
            // Subscribing here keeps TradeIDList in step with adds, removes and moves made through
            // the collection.
            items.CollectionChanged += OnChange;
        }

        public ObservableCollection<PortfolioItem> ListArray
        { 
            get 
            {
                return items;
            } 
            set
            {
                items = value;
                // The array is sized to the new count before copying, e.g. 3 items give a new
                // array of length 3 filled from index 0.
                p.TradeIDList = new PortfolioItem[value.Count];
                value.CopyTo(p.TradeIDList, 0);
            }
        }

        private void OnChange(object sender,System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The whole array is rebuilt on every change, whatever its kind, so adding one item to
            // 100 allocates and fills a new array of 101.
            p.TradeIDList = new PortfolioItem[items.Count];
            items.CopyTo(p.TradeIDList, 0);
        }
    }

        public class PortfolioViewFactory : ObjectViewFactory
    {
        
        /// <summary>
        /// categoryName appears in each exception message this factory throws.
        /// </summary>
        public PortfolioViewFactory()
        {
            category = "Portfolios";
            categoryName = "portfolio";
        }

        /// <summary>
        /// Returns false and leaves view null when GetObjectID finds no id for the tag; otherwise
        /// the view is created and opened at once.
        /// </summary>
        public override bool GetView(string tag, out ObjectView view)
        {
            
            string id;
            bool found = GetObjectID(tag, out id);
            view = null;
            if (found)
                {
                    view = OpenView(tag, id);
                }
                return found;
            }
        public ObjectView OpenView(string tag, string id)
        {
            ObjectView view = null;
            // Any tag other than "Portfolio" throws here, so Open is never reached for it.
            if (tag == "Portfolio")
                view = new PortfolioView();
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);

            view.Open(id);
            return view;
        }

        /// <summary>
        /// Lists the object type names a tag accepts; "Portfolio" accepts only itself.
        /// </summary>
        protected override string[] AcceptableTypes(string tag)
        {
            List<String> strlist = new List<String>();

            if (tag == "Portfolio")
            {
                strlist.Add("Portfolio");
            }
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);

            return strlist.ToArray();
        }

        /// <summary>
        /// Maps a type name back to its tag; for "Portfolio" the two are the same string.
        /// </summary>
        public string Tag(string type)
        {
            if (type == "Portfolio")
            {
                return type;
            }
            else
                throw new Exception("Unknown " + categoryName + " type: " + type);
        }

        
    }
}
