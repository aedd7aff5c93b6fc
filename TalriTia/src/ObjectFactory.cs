/*
 * Keeps registries of objects keyed by string id. ObjectFactory<T> holds one static dictionary for
 * each closed type T, so every caller using the same T shares it for the life of the process.
 * FactoryManager works across the named factories at once: it resets calibration on four of them,
 * reports which factory holds a given id, and clears twelve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalriTia
{
    public abstract class ObjectFactory<T>
    {
        protected static Dictionary<String, T> dic = new Dictionary<string, T>();

        public static T[] AllItems()
        {
            var l = new List<T>();
            // Returns a new array in the dictionary's enumeration order, which is not guaranteed
            // to be insertion order; an empty registry gives an empty array.
            foreach (var kvp in dic)
            {
                l.Add(kvp.Value);
            }
            return l.ToArray();
        }

        public static Boolean Get(String id, out T t)
        {
            // A null id is rejected here with a message; on a miss TryGetValue returns false and
            // leaves t at its default value.
            if (id == null)
                throw new System.Exception("Object requested with null ID");
            return dic.TryGetValue(id, out t);
        }

        public static Boolean IsSet(String id)
        {
            return dic.ContainsKey(id);
        }

        public static void Add(String id, T t)
        {
            // The first object stored under an id stays, and a later Add with the same id is
            // silently ignored, so replacing an entry needs Remove first.
            if (dic.ContainsKey(id) == false) //this check tests only the 'id' value
            {
                dic.Add(id, t);
            }
        }

        public static void Remove(String id)
        {
            // Removing an id that is not stored does nothing.
            dic.Remove(id);
        }

        public static void RemoveAll()
        {
            dic.Clear();
        }
    }

    public class FactoryManager
    {
        public static void ResetCalibration()
        {
            TalriTia.Market.YieldCurveFactory.ResetCalibration();
            TalriTia.Trades.IndexFactory.ResetCalibration();
            TalriTia.Market.ImpliedVolatilityFactory.ResetCalibration();
            Valuation.ModelFactory.ResetCalibration();
        }

        public static Boolean IsSet(String id, out String type)
        {
            String ret = "not set";
            type = ret;
            // Factories are asked in this fixed order and the first one holding the id names the
            // type, so an id present in several reports the earliest; an id found in none raises
            // an exception.
            if (TalriTia.Market.Quotes.QuoteFactory.IsSet(id))
                type = "Quote";
            else if (TalriTia.Market.YieldCurveFactory.IsSet(id))
                type = "YieldCurve";
            else if (TalriTia.Trades.TradeFactory.IsSet(id))
                type = "Trade";
            else if (TalriTia.Valuation.ModelFactory.IsSet(id))
                type = "Model";
            else if (TalriTia.Valuation.MethodFactory.IsSet(id))
                type = "Method";
            else if (TalriTia.Trades.IndexFactory.IsSet(id))
                type = "Index";
            else if (TalriTia.SchedulerFactory.IsSet(id))
                type = "Scheduler";
            else if (TalriTia.Market.ImpliedVolatilityFactory.IsSet(id))
                type = "ImpliedVolatility";
            else if (TalriTia.Risk.Scenarios.ScenarioFactory.IsSet(id))
                type = "Scenario";
            else if (TalriTia.Trades.PortfolioFactory.IsSet(id))
                type = "Portfolio";
            else
                throw new System.Exception("Object type unknown: " + type);
            return (type != ret);
        }

        public static void Empty()
        {
            TalriTia.Market.Quotes.QuoteFactory.RemoveAll();
            TalriTia.Market.YieldCurveFactory.RemoveAll();
            TalriTia.Trades.TradeFactory.RemoveAll();
            Valuation.ModelFactory.RemoveAll();
            Valuation.MethodFactory.RemoveAll();
            TalriTia.Trades.IndexFactory.RemoveAll();
            TalriTia.SchedulerFactory.RemoveAll();
            TalriTia.Market.ImpliedVolatilityFactory.RemoveAll();
            TalriTia.Risk.Scenarios.ScenarioFactory.RemoveAll();
            TalriTia.Trades.PortfolioFactory.RemoveAll();
            Market.CounterpartyFactory.RemoveAll();
            Market.CSAFactory.RemoveAll();
        }

    }
}
