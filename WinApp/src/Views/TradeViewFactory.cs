/*
 * Maps view tags to trade views and to stored trade types. GetView gets an id for a tag; for the
 * "All" tag it looks up the trade's stored type and turns it back into a tag. OpenView builds the
 * view for that tag and opens it on the id. AcceptableTypes lists the stored types each tag
 * accepts, and Tag maps each of those types back to its tag, so a new trade type must be added to
 * both and its tag to OpenView.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using TalriTia;
using TalriTia.Trades;

namespace WinApp.Views
{
    public class TradeViewFactory : ObjectViewFactory
    {
        public TradeViewFactory()
        {
            category = "Trades";
            categoryName = "trade";
        }

        public override bool GetView(string tag, out ObjectView view)
        {
            // When no id is found, view stays null and false is returned without opening anything.
            bool found = GetObjectID(tag, out string id);

            view = null;
            if (found)
            {
                // "All" has no view of its own, and OpenView would throw for it. It is replaced by
                // the tag of the trade's stored type, so a stored "OISwap" opens as "VanillaSwap".
                if (tag == "All")
                {
                    string type = WinDb.ConfigDb.ObjectType(id, ObjectCategory.Trades);
                    tag = Tag(type);
                }
                view = OpenView(tag, id);
            }

            return found;
        }

        public ObjectView OpenView(string tag, string id)
        {
            ObjectView view = null;

            // Several tags share one view class; every view but CDSView receives the tag itself.
            switch (tag)
            {
                case "FXForward":
                    view = new ForwardView(tag);
                    break;

                case "FXOption":
                    view = new OptionView(tag);
                    break;

                case "Swaption":
                    view = new OptionView(tag);
                    break;

                case "VanillaSwap":
                    view = new SwapView(tag);
                    break;

                case "StructuredSwap":
                    view = new SwapView(tag);
                    break;

                case "CapFloor":
                    view = new GenericBondView(tag);
                    break;

                case "VanillaBond":
                    view = new GenericBondView(tag);
                    break;

                case "StructuredBond":
                    view = new GenericBondView(tag);
                    break;

                case "ConvertibleBond":
                    view = new ConvertibleBondView(tag);
                    break;
                    
                case "CDS":
                    view = new CDSView();
                    break;

                default:
                    // Throws before Open, so an unknown tag never opens a view.
                    throw new Exception("Unknown " + categoryName + ": " + tag);
            }

            // The id is opened on the view only after it has been built for a known tag.
            view.Open(id);
            return view;
        }

        protected override string[] AcceptableTypes(string tag)
        {
            // For example, "StructuredSwap" yields its six structured swap types, while
            // single-type tags such as "CDS" yield one.
            var typs = new List<string>();

            if (tag == "FXOption")
                typs.Add("FXOption");
            else if (tag == "FXForward")
                typs.Add("FXForward");

            else if (tag == "Swaption")
                typs.Add("Swaption");
            else if (tag == "CapFloor")
                typs.Add("CapFloor");

            else if (tag == "VanillaBond")
            {
                typs.Add("FixBond");
                typs.Add("FloatBond");
            }
            else if (tag == "StructuredBond")
            {
                typs.Add("BermudanBond");
                typs.Add("PowerLiborBond");
                typs.Add("PowerCMSBond");
                typs.Add("CMSChooserBond");
                typs.Add("PRDCBond");
                typs.Add("DigitalFXBond");
            }
            else if (tag == "ConvertibleBond")
                typs.Add("ConvertibleFixBond");
            
            else if (tag == "CDS")
                typs.Add("CDS");

            else if (tag == "VanillaSwap")
            {
                typs.Add("FixFloatSwap");
                typs.Add("TenorSwap");
                typs.Add("OISwap");
            }
            else if (tag == "StructuredSwap")
            {
                typs.Add("BermudanSwap");
                typs.Add("PowerLiborSwap");
                typs.Add("PowerCMSSwap");
                typs.Add("CMSChooserSwap");
                typs.Add("PRDCSwap");
                typs.Add("DigitalFXSwap");
            }
            else
                throw new Exception("Unknown " + categoryName + ": " + tag);

            return typs.ToArray();
        }

        public string Tag(string type)
        {
            // Holds the reverse of AcceptableTypes: every type listed there maps back to the tag
            // that lists it.
            if (type == "FXOption" || type == "FXForward" || type == "Swaption" || type == "CapFloor" || type == "CDS")
                return type;
            if (type == "FixBond" || type == "FloatBond")
                return "VanillaBond";
            if (type == "BermudanBond" || type == "PowerLiborBond" || type == "PowerCMSBond" || 
                                          type == "CMSChooserBond" || type == "PRDCBond" || type == "DigitalFXBond")
                return "StructuredBond";
            if (type == "ConvertibleFixBond")
                return "ConvertibleBond";
            if (type == "FixFloatSwap" || type == "TenorSwap" || type == "OISwap")
                return "VanillaSwap";
            if (type == "BermudanSwap" || type == "PowerLiborSwap" || type == "PowerCMSSwap" || type == "CMSChooserSwap" || 
                                            type == "PRDCSwap" || type == "DigitalFXSwap")
                return "StructuredSwap";

            // An unlisted stored type throws here, so GetView with "All" fails for such a trade.
            throw new Exception("Unknown " + categoryName + " type: " + type);
        }
    }
}
