using System;
using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia
{
    /// <summary>
    /// Base class   for managing access to database, where all standard information in Murex
    /// format (xml, etc) is stored.
    /// </summary>
    public abstract class DataBase
    {
        /// <summary>
        /// The 'abstract' method used for getting access to meta data stored as xml blobs
        /// directly
        /// </summary>
        /// <returns>
        /// Returns the xml file containing the object data
        /// </returns>
        public abstract String XmlFile(String id, ObjectCategory c, Boolean checkExistence = true);

        /// <summary>
        /// Both DeleteEntry and EntryExists address an object by its ID together with its category.
        /// </summary>
        public abstract void DeleteEntry(String id, ObjectCategory c);

        /// <summary>
        /// Checks whether the given data row (i.e. triplet containing id of the object, its 
        /// description and type) is already present in the table corresponding to the 
        /// given database connection
        /// </summary>
        public abstract Boolean EntryExists(String id, ObjectCategory c);

        /// <summary>
        /// Converts an 'object string' to the corresponding element in the
        /// enumeration 'ObjectCategory'
        /// </summary>
        public ObjectCategory StringToCategory(String s)
        {
            // The match is case-insensitive. This is the only mapping that accepts MarketData,
            // Regressions and TimeScapeConverters.
            switch (s.ToUpper())
            {
                case "QUOTES":
                    return ObjectCategory.Quotes;
                case "MARKETDATA":
                    return ObjectCategory.MarketData;
                case "CURVES":
                    return ObjectCategory.Curves;
                case "TRADES":
                    return ObjectCategory.Trades;
                case "PORTFOLIOS":
                    return ObjectCategory.Portfolios;
                case "MODELS":
                    return ObjectCategory.Models;
                case "METHODS":
                    return ObjectCategory.Methods;
                case "INDEXES":
                    return ObjectCategory.Indexes;
                case "SCHEDULERS":
                    return ObjectCategory.Schedulers;
                case "VOLATILITIES":
                    return ObjectCategory.Volatilities;
                case "SCENARIOS":
                    return ObjectCategory.Scenarios;
                case "REGRESSIONS":
                    return ObjectCategory.Regressions;
                case "COUNTERPARTIES":
                    return ObjectCategory.Counterparties;
                case "CSAS":
                    return ObjectCategory.CSAs;
                case "TIMESCAPECONVERTERS":
                    return ObjectCategory.TimeScapeConverters;
                default:
                    throw new System.Exception("Unknown database category");
            }
        }

        /// <summary>
        /// Checks whether the given data row (i.e. triplet containing id of the object, its 
        /// description and type) is already present in the table corresponding to the 
        /// given database connection
        /// </summary>
        /// <param name="category">
        /// This name is checked againt the name (as returned by the method 'Category') of
        /// each element of type 'ObjectCategory'
        /// </param>
        public Boolean EntryExists(String id, String category)
        {
            // Category names go through StringToCategory, so the case of the name does not matter
            // here.
            return EntryExists(id, this.StringToCategory(category));
        }

        public abstract void Create<T>(T t, ObjectCategory c) where T : ObjectType;

        /// <summary>
        /// return the list of Objects (identifiers, object types and descriptions) contained in
        /// the specified category.
        /// 
        /// The optional argument 'acceptableTypes' can be used to filter only for objects
        /// that are of the given type of listed types.
        /// </summary>
        public abstract ObjectDescription[] ListObjects(ObjectCategory c, String[] acceptableTypes = null);

        /// <summary>
        /// Unlike StringToCategory, this match is case-sensitive and accepts fewer categories.
        /// "curves" or "MarketData" throws.
        /// </summary>
        public ObjectDescription[] ListObjects(string category, string[] acceptableTypes = null)
        {
            switch (category)
            {
                case "Curves":
                    return ListObjects(ObjectCategory.Curves, acceptableTypes);
                case "Indexes":
                    return ListObjects(ObjectCategory.Indexes, acceptableTypes);
                case "Methods":
                    return ListObjects(ObjectCategory.Methods, acceptableTypes);
                case "Models":
                    return ListObjects(ObjectCategory.Models, acceptableTypes);
                case "Quotes":
                    return ListObjects(ObjectCategory.Quotes, acceptableTypes);
                case "Trades":
                    return ListObjects(ObjectCategory.Trades, acceptableTypes);
                case "Schedulers":
                    return ListObjects(ObjectCategory.Schedulers, acceptableTypes);
                case "Portfolios":
                    return ListObjects(ObjectCategory.Portfolios, acceptableTypes);
                case "Counterparties":
                    return ListObjects(ObjectCategory.Counterparties, acceptableTypes);
                case "CSAs":
                    return ListObjects(ObjectCategory.CSAs, acceptableTypes);
                case "Volatilities":
                    return ListObjects(ObjectCategory.Volatilities, acceptableTypes);
                case "Scenarios":
                    return ListObjects(ObjectCategory.Scenarios, acceptableTypes);
                default:
                    throw new System.Exception("Invalid search type");
            }
        }

        /// <summary>
        /// By default this throws; only database types that support quote upload override it.
        /// </summary>
        public virtual void AddQuote(String id, Date d, Double value)
        {
            throw new System.NotImplementedException("Upload of quote values not supported by database type");
        }

        /// <summary>
        /// Builds base then unit currency: EUR against USD gives "EURUSDSPOT". The same currency on
        /// both sides gives "UNITSPOT".
        /// </summary>
        public string GetFXID(String baseCcy, String unitCcy)
        {
            String id = "";
            if (baseCcy == unitCcy)
                id = "UNITSPOT";
            else
                id = baseCcy + unitCcy + "SPOT";
            return id;
        }

        public double GetFXQuote(String baseCcy, String unitCcy, Date d)
        {
            String id = GetFXID(baseCcy, unitCcy);
            // A same-currency rate is always 1.0 and is never looked up in the store.
            if (id == "UNITSPOT")
                return 1.0;
            return GetQuote(id, d);
        }

        /// <summary>
        /// A single dated quote value.
        /// </summary>
        public class Quote
        {
            public Date Date { get; set; }
            public double Value { get; set; }
        }

        public abstract Double GetQuote(String id, Date d);

        /// <summary>
        /// The ID is resolved through the CSA rules below before the curve is fetched from the
        /// yield curve registry.
        /// </summary>
        public YieldCurve DiscountCurve(String cashFlowCcy, Counterparty cpty)
        {
            return YieldCurveFactory.Get(DiscountCurveID(cashFlowCcy, cpty), this);
        }

        /// <summary>
        /// Picks the CSA that drives discounting from the counterparty type. The string overload
        /// then maps currency plus CSA to a curve ID.
        /// </summary>
        public string DiscountCurveID(String cashFlowCcy, Counterparty cpty)
        {
            
            if (cpty is BiLateralCounterparty)
            {
                BiLateralCounterparty bcpty = (BiLateralCounterparty)cpty;
                CSAMethod method = bcpty.Method();
                if (method == CSAMethod.Posted)
                {
                    // A posting counterparty discounts on its posted CSA. Otherwise the fixed
                    // "Funding" CSA is used.
                    if (bcpty.Posting)
                        return DiscountCurveID(cashFlowCcy, bcpty.PostedCSAID);
                    return DiscountCurveID(cashFlowCcy, "Funding");
                }
                // Cheapest-to-deliver discounts on the CTD CSA held by the counterparty.
                if (method == CSAMethod.CTD)
                    return DiscountCurveID(cashFlowCcy, bcpty.CTDCSAID);
                
                // A bilateral counterparty with any other CSA method has no curve and throws.
                throw new System.Exception("Unknown CSA method in database: " + method);
               
            }
            if (cpty is ClearingHouse)
            {
                // A clearing house uses a CSA named after the cash-flow currency, so a USD flow
                // maps to "USDCSA".
                return DiscountCurveID(cashFlowCcy, cashFlowCcy + "CSA");
            }
            // A counterparty of any other type has no discount rule and throws.
            throw new System.Exception("Unknown counterparty type: " + cpty.Type);
        }


        public abstract void UploadCSAMap(CSAMap map);
        public abstract CSAMap CSAMap();

        public abstract String DiscountCurveID(String cashFlowCcy, String csa);


        public abstract String ObjectType(string id, ObjectCategory c);
        public abstract T Get<T>(String id, ObjectCategory c);

        public abstract String GetFuturesID(String currency, Period tenor, Date threshDate);
        public abstract String QuoteDataQuery(String id, String queryType);

    }
}
