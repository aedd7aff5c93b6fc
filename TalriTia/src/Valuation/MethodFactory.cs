/*
 * Resolves valuation methods by id and type from a DataBase and builds them from XML files. When
 * unique is set, results are cached under their id. Create writes only Monte Carlo and PDE1F
 * methods back to the database.
 */
using System;

namespace TalriTia.Valuation
{
    public class MethodFactory : ObjectFactory<Method>
    {
        private static string objectCategory = "method";
        private static ObjectCategory category = ObjectCategory.Methods;

        /// <summary>
        /// With unique set, an id already cached is returned as is; otherwise one is loaded and
        /// added. Without it, a fresh object is loaded on every call and nothing is cached.
        /// </summary>
        public static Method Get(string id, DataBase db, bool unique = true)
        {
            Method obj = null;
            if (unique)
            {
                if (!Get(id, out obj))
                {
                    obj = Set(id, db, unique);
                    ObjectFactory<Method>.Add(id, obj);
                }
            }
            else 
                obj = Set(id, db, unique);
            return obj;
        }

        /// <summary>
        /// Any type string other than MonteCarlo or PDE1F, including Analytic and Replication,
        /// throws here.
        /// </summary>
        public static void Create(Method obj, DataBase db)
        { 
            string type = obj.Type;
            switch (type)
            {
                case "MonteCarlo":
                    db.Create<MCEngine>((MCEngine)obj, category);
                    break;
                case "PDE1F":
                    db.Create<PDE1F>((PDE1F)obj, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + ": " + type);
            }
        }

        /// <summary>
        /// The stored type string chooses the concrete class to load, then obj.Set completes it
        /// from the database with the same unique flag.
        /// </summary>
        static Method Set(string id, DataBase db, bool unique = true)
        {
            Method obj = null;
            string type = db.ObjectType(id, category);
            switch (type)
            {
                case "Analytic":
                    obj = db.Get<Analytic>(id, category);
                    break;
                case "PDE1F":
                    obj = db.Get<PDE1F>(id, category);
                    break;
                case "MonteCarlo":
                    obj = db.Get<MCEngine>(id, category);
                    break;
                case "Replication":
                    obj = db.Get<ReplicationMethod>(id, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            }
            obj.Set(db, unique);
            return obj;
        }

        /// <summary>
        /// The type is read from the file itself; unlike Set, this path neither calls obj.Set nor
        /// caches the result.
        /// </summary>
        public static Method SetFromXmlFile(string file, DataBaseXml db)
        {
            Method obj = null;
            string type = db.ObjectTypeFromFile(file);
            switch (type)
            {
                case "Analytic":
                    obj = db.SetFromXmlFile<Analytic>(file);
                    break;
                case "PDE1F":
                    obj = db.SetFromXmlFile<PDE1F>(file);
                    break;
                case "MonteCarlo":
                    obj = db.SetFromXmlFile<MCEngine>(file);
                    break;
                case "Replication":
                    obj = db.SetFromXmlFile<ReplicationMethod>(file);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            }
            return obj;
        }
    }
}
