/*
 * Creates, caches and stores volatility objects by ID under the volatilities database category. It
 * dispatches on the type strings FX, Cap and Swaption to FXSurface, CapSurface and SwaptionCube,
 * and any other type throws.
 */
using System;
using TalriTia.Trades;

namespace TalriTia.Market
{    
    public class ImpliedVolatilityFactory : ObjectFactory<ImpliedVolatility>
    {
        /// <summary>
        /// This resets the counters of every cached object, so dependents holding older counters
        /// see a recalibration on their next check.
        /// </summary>
        public static void ResetCalibration()
        {
            foreach(var q in dic)
            {
                q.Value.ResetCalibration();
            }
        }

        #region Set

        /// <summary>
        /// In unique mode an object is built once and then served from the cache. Otherwise a fresh
        /// object is loaded and set up on every call and is never cached.
        /// </summary>
        public static ImpliedVolatility Get(string id, DataBase db, bool unique = true)
        {
            ImpliedVolatility vc = null;
            if (unique)
            {
                if (!Get(id, out vc))
                {
                    vc = Set(id, db, unique);
                    Add(id, vc);
                }
            }
            else
            {
                vc = Set(id, db, unique);
            }
            return vc;
        }

        /// <summary>
        /// Writes an existing object to the database, choosing the concrete type from its Type
        /// string.
        /// </summary>
        public static void Create(ImpliedVolatility obj, DataBase db)
        {
            string tpe = obj.Type;
            switch (tpe)
            {
                case "FX":
                    db.Create<FXSurface>((FXSurface)obj, category);
                    break;
                case "Cap":
                    db.Create<CapSurface>((CapSurface)obj, category);
                    break;
                case "Swaption":
                    db.Create<SwaptionCube>((SwaptionCube)obj, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + tpe);
            }
        }

        /// <summary>
        /// Loads the concrete object and then calls its Set, which resolves the indices, curves and
        /// quotes it depends on.
        /// </summary>
        private static ImpliedVolatility Set(string id, DataBase db, bool unique = true)
        {
            ImpliedVolatility vc = null;
            string tpe = db.ObjectType(id, category);
            switch (tpe)
            {
                case "FX":                    
                    vc = db.Get<FXSurface>(id, category);
                    break;
                case "Cap":
                    vc = db.Get<CapSurface>(id, category);
                    break;
                case "Swaption":
                    vc = db.Get<SwaptionCube>(id, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + tpe);
            }
            vc.Set(db, unique);
            return vc;
        }

        /// <summary>
        /// Objects read from an XML file are neither passed through Set nor added to the cache.
        /// </summary>
        public static ImpliedVolatility SetFromXmlFile(string file, DataBaseXml db)
        {
            ImpliedVolatility vc = null;
            string tpe = db.ObjectTypeFromFile(file);
            switch (tpe)
            {
                case "FX":                    
                    vc = db.SetFromXmlFile<FXSurface>(file);
                    break;
                case "Cap":
                    vc = db.SetFromXmlFile<CapSurface>(file);
                    break;
                case "Swaption":
                    vc = db.SetFromXmlFile<SwaptionCube>(file);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + tpe);
            }
            return vc;
        }
        #endregion

        #region Auxiliary
        static readonly string objectCategory = "implied volatility";
        static readonly ObjectCategory category = ObjectCategory.Volatilities;
        #endregion
    }
}
