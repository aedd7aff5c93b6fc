/*
 * Maps between view tags and quote type names for the quotes category. GetView asks the base class
 * for an id under a tag and, when one is obtained, OpenView builds the matching view and opens
 * that id in it. AcceptableTypes and Tag act as inverse tables: each type listed for a tag maps
 * back to that tag, and both throw on anything unknown.
 */
using System;
using System.Collections.Generic;

namespace WinApp.Views
{
    public class QuoteViewFactory : ObjectViewFactory
    {
        public QuoteViewFactory()
        {
            category = "Quotes";
            categoryName = "quote";
        }

        /// <summary>
        /// Returns false, with view null, when no id is obtained. OpenView can still throw for an
        /// unknown tag even after an id is found.
        /// </summary>
        public override bool GetView(string tag, out ObjectView view)
        {
            string id;
            bool success = GetObjectID(tag, out id);
            view = null;
            if (success)
            {
                view = OpenView(tag, id);
            }
            return success;
        }

        public ObjectView OpenView(string tag, string id)
        {
            ObjectView view = null;
            switch (tag)
            {
            case "IR":
                view = new InterestRateView();
                break;
            case "Bond":
                view = new BondQuoteView();
                break;
            case "FX":
                view = new FXQuoteView();
                break;
            // The "Convertible" tag reuses BondQuoteView, so convertible quotes open in the same
            // view class as bond quotes.
            case "Convertible":
                view = new BondQuoteView();
                break;
            default:
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }
            // Open is called here, so callers receive a view that has already loaded the id.
            view.Open(id);
            return view;
        }

        protected override string[] AcceptableTypes(string tag)
        {
            List<string> types = new List<string>();
            
            if (tag == "IR")
            {
                types.Add("CashRate");
                types.Add("FRA");
                types.Add("Futures");
                types.Add("SwapRate");
                types.Add("SwapRateSpread");
                types.Add("CrossCurrencySwapRate");
                types.Add("TenorBasis");
                types.Add("CrossCurrencyBasis");
                types.Add("ForwardFX");
                types.Add("CreditSpread");
                types.Add("Upfront");
            }
            else if (tag == "Bond") {
                types.Add("CouponBondPrice");
                types.Add("ZeroCouponBondPrice");
                types.Add("ZeroCouponBondYield");
            }
            else if (tag == "FX") {
                types.Add("SpotFX");
            }
            else if (tag == "Convertible") {
                types.Add("ConvertibleFixBond");
            }
            else 
            {
                throw new Exception("Unknown " + categoryName + ": " + tag);
            }

            return types.ToArray();
        }

        /// <summary>
        /// Returns the tag whose AcceptableTypes list contains type; for example, "SwapRateSpread"
        /// gives "IR". Keep this method, AcceptableTypes and the view's SetDisplayType in step when
        /// adding a type.
        /// </summary>
        public string Tag(string type)
        {
            if (type == "CashRate" || type == "FRA" || type == "Futures" || type == "SwapRate" ||
                    type == "CrossCurrencySwapRate" || type == "TenorBasis" || type == "CrossCurrencyBasis" ||
                    type == "ForwardFX" || type == "CreditSpread" || type == "Upfront" || type == "SwapRateSpread")
            {
                return "IR";
            }
            else if (type == "CouponBondPrice" || type == "ZeroCouponBondPrice" || type == "ZeroCouponBondYield")
            {
                return "Bond";
            }
            else if (type == "SpotFX")
            {
                return "FX";
            }
            else if (type == "ConvertibleFixBond")
            {
                return "Convertible";
            }
            else
            {
                throw new Exception("Unknown " + categoryName + " type: " + type);
            }
            
        }
    }
}
