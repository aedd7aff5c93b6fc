/*
 * Creates, loads and caches yield curves, mapping the stored type string to one of nine concrete
 * curve classes. Get serves a registered curve by id or loads one through Set, which deserializes
 * the matching class and calls its Set to build its quotes. SetFromXmlFile instead deserializes
 * from a file without calling the curve's Set or registering it. ResetCalibration resets the
 * calibration state of every cached curve.
 */
using System;

namespace TalriTia.Market
{
    public class YieldCurveFactory : ObjectFactory<YieldCurve>
    {
        private static string objectCategory = "yield curve";
        private static ObjectCategory category = ObjectCategory.Curves;

        /// <summary>
        /// Only curves held in the registry are reset; curves built with unique false are not
        /// reached.
        /// </summary>
        public static void ResetCalibration()
        {
            foreach (var it in dic)
            {
                it.Value.ResetCalibration();
            }
        }

        /// <summary>
        /// obj is cast with as, so a curve whose runtime class does not match its Type string
        /// reaches db.Create as null; an unknown Type throws.
        /// </summary>
        public static void Create(YieldCurve obj, DataBase db)
        {
            string type = obj.Type;
            switch(type)
            {
                case "ZeroRate":
                    db.Create(obj as ZeroRateCurve, category);
                    break;
                case "OIS":
                    db.Create(obj as OISCurve, category);
                    break;
                case "Libor":
                    db.Create(obj as LiborCurve, category);
                    break;
                case "Tenor":
                    db.Create(obj as TenorCurve, category);
                    break;
                case "CrossCurrency":
                    db.Create(obj as CrossCurrencyCurve, category);
                    break;
                case "Bond":
                    db.Create(obj as BondCurve, category);
                    break;
                case "CSA":
                    db.Create(obj as CSACurve, category);
                    break;
                case "CTD":
                    db.Create(obj as CTDCurve, category);
                    break;
                case "Credit":
                    db.Create(obj as CreditCurve, category);
                    break;
                default:
					throw new System.Exception("Invalid " + objectCategory + " type: " + type);
            }
        }

        /// <summary>
        /// With unique true, a cached curve is returned, or a new one is built and registered; with
        /// false, a fresh curve is built on every call and not registered. The flag is also passed
        /// to the curve's Set, which hands it to the quote factory.
        /// </summary>
        public static YieldCurve Get(string id, DataBase db, bool unique = true)
        {
            YieldCurve obj = null;
            if(unique)
            {
                if(!Get(id, out obj))
                {
                    obj = Set(id, db, unique);
                    Add(id, obj);
                }
            }
            else
            {
                obj = Set(id, db, unique);
            }
            return obj;
        }

        /// <summary>
        /// The type is read from the database before deserializing, so an unknown type fails early.
        /// obj.Set then builds the curve's quote list, so a curve is usable only after this
        /// returns.
        /// </summary>
        private static YieldCurve Set(string id, DataBase db, bool unique=true)
        {
            YieldCurve obj = null;
            string objType = db.ObjectType(id, category);
            switch(objType)
            {
                case "ZeroRate":
                    obj = db.Get<ZeroRateCurve>(id, category);
                    break;
                case "OIS":
                    obj = db.Get<OISCurve>(id, category);
                    break;
                case "Libor":
                    obj = db.Get<LiborCurve>(id, category);
                    break;
                case "Tenor":
                    obj = db.Get<TenorCurve>(id, category);
                    break;
                case "CrossCurrency":
                    obj = db.Get<CrossCurrencyCurve>(id, category);
                    break;
                case "Bond":
                    obj = db.Get<BondCurve>(id, category);
                    break;
                case "CSA":
                    obj = db.Get<CSACurve>(id, category);
                    break;
                case "CTD":
                    obj = db.Get<CTDCurve>(id, category);
                    break;
                case "Credit":
                    obj = db.Get<CreditCurve>(id, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + objType);
            }
            obj.Set(db, unique);
            return obj;
        }

        /// <summary>
        /// Unlike Set, no obj.Set call is made here, so the returned curve has no quote list until
        /// its Set is called, and it is not added to the registry.
        /// </summary>
        public static YieldCurve SetFromXmlFile(string file, DataBaseXml db)
        {
            YieldCurve obj = null;
            string objType = db.ObjectTypeFromFile(file);
            switch(objType)
            {
                case "ZeroRate":
                    obj = db.SetFromXmlFile<ZeroRateCurve>(file, true);
                    break;
                case "OIS":
                    obj = db.SetFromXmlFile<OISCurve>(file, true);
                    break;
                case "Libor":
                    obj = db.SetFromXmlFile<LiborCurve>(file, true);
                    break;
                case "Tenor":
                    obj = db.SetFromXmlFile<TenorCurve>(file, true);
                    break;
                case "CrossCurrency":
                    obj = db.SetFromXmlFile<CrossCurrencyCurve>(file, true);
                    break;
                case "Bond":
                    obj = db.SetFromXmlFile<BondCurve>(file, true);
                    break;
                case "CSA":
                    obj = db.SetFromXmlFile<CSACurve>(file, true);
                    break;
                case "CTD":
                    obj = db.SetFromXmlFile<CTDCurve>(file, true);
                    break;
                case "Credit":
                    obj = db.SetFromXmlFile<CreditCurve>(file, true);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + objType);
            }
            return obj;
        }

    }

}
