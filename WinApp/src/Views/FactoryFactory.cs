/*
 * Resolves a view from a slash-separated tag such as "Curves/Standard". The part before the first
 * slash picks a category factory, and the rest goes to that factory's GetView. FactoryType and
 * ObjectType do the splitting, and FactoryByType builds a new factory instance on every call.
 */
using System;

using TalriTia;

namespace WinApp.Views
{
    public class FactoryFactory
    {
        public static bool GetView(string tag, out ObjectView view)
        {
            // The tag is scanned twice, once per helper, and a tag with no slash throws before any
            // factory is created.
            return FactoryByTag(tag).GetView(ObjectType(tag), out view);
        }

        public static ObjectViewFactory FactoryByTag(string tag)
        {
            return FactoryByType(FactoryType(tag));
        }

        public static ObjectViewFactory FactoryByType(string factoryType)
        {
            ObjectViewFactory factory = null;
            // Matching is exact and case-sensitive, so "curves" falls to the default and throws.
            switch (factoryType)
            {
                case "Curves":
                    factory = new YieldCurveViewFactory();
                    break;
                case "Indexes":
                    factory = new IndexViewFactory();
                    break;
                case "Schedulers":
                    factory = new SchedulerViewFactory();
                    break;
                case "Quotes":
                    factory = new QuoteViewFactory();
                    break;
                case "Trades":
                    factory = new TradeViewFactory();
                    break;
                case "Models":
                    factory = new ModelViewFactory();
                    break;
                case "Volatilities":
                    factory = new VolatilityViewFactory();
                    break;
                case "Counterparties":
                    factory = new CounterpartyViewFactory();
                    break;
                case "Methods":
                    factory = new MethodViewFactory();
                    break;
                case "CSAs":
                    factory = new CSAViewFactory();
                    break;
                case "Portfolios":
                    factory = new PortfolioViewFactory();
                    break;
                case "Scenarios":
                    factory = new ScenarioViewFactory();
                    break;
                default:
                    throw new Exception("Invalid object category: " + factoryType);
            }
            return factory;
        }

        public static string FactoryType(string tag)
        {
            // Only the first slash counts; for "Curves/Standard" i is 6. A null tag throws from
            // IndexOf, and an empty one reaches the exception below.
            int i = tag.IndexOf("/");
            if (i < 0) throw new Exception("No object category defined");
            return tag.Truncate(0, i);
        }

        public static string ObjectType(string tag)
        {
            int i = tag.IndexOf("/");
            if (i < 0) throw new Exception("No object category defined");
            // For "Curves/Standard" (length 15, i = 6) Truncate gets 7 and 8, the start and length
            // of the text after the slash; a trailing slash gives a length of 0.
            return tag.Truncate(i + 1, tag.Length - i - 1);
        }
    }
}
