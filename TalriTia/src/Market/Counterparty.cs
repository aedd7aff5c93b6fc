
/*
 * Loads counterparty and CSA definitions from a DataBase through two static factories. Each
 * factory turns the stored type string into a concrete class and can cache the result by id in the
 * inherited ObjectFactory registry. Each factory's Get either returns a registered instance or
 * builds one with Set. Set reads the type, deserializes the matching class and then calls the
 * object's own Set so it can derive state; BiLateralCounterparty derives its CSA method enum in
 * that step. The CSA map classes only hold data, linking a currency to CSA-to-curve entries.
 */
namespace TalriTia.Market
{
    public class ClearingHouse : Counterparty {}

    public class BiLateralCounterparty : Counterparty
    {
        public bool Posting {get; set;}
        public string PostedCurrency {get; set;}
        public string MethodType {get; set;}
        public string PostedCSAID {get; set;}
        public string ElligibleCollaterals {get; set;}
        public string CTDCSAID {get; set;}

        /// <summary>
        /// Filled only by Set, so Method() gives a meaningful value only after Set has run.
        /// </summary>
        private CSAMethod method;

        /// <summary>
        /// Translates MethodType into the CSAMethod enum. Any value other than "Posted" or "CTD",
        /// including null, reaches the default branch and throws, so a bilateral counterparty with
        /// a missing or misspelt method cannot be loaded.
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            switch(MethodType)
            {
                case "Posted":
                    method = CSAMethod.Posted;
                    break;
                case "CTD":
                    method = CSAMethod.CTD;
                    break;
                default:
                    throw new System.Exception("Unknown CSA method");
            }
        }

        public CSAMethod Method()
        {
            return method;
        }
    }

    public class Counterparty : ObjectType
    {
        public string Currency {get; set;}
        public double Threshold {get; set;}
        public double MTA {get; set;}
    }

    public class CSA : ObjectType {}

    public class CSAFactory : ObjectFactory<CSA>
    {
        private static string objectCategory = "CSA";
        private static ObjectCategory category = ObjectCategory.CSAs;

        /// <summary>
        /// With register true, an id already in the registry is returned as is, and a new one is
        /// built and added once. With register false, a fresh object is built on each call and left
        /// out of the registry.
        /// </summary>
        public static CSA Get(string id, DataBase db, bool register = true)
        {
            CSA obj = null;
            if (register)
            {
                if (!Get(id, out obj))
                {
                    obj = Set(id, db);
                    Add(id, obj);
                }
            }
            else
            {
                obj = Set(id, db);
            }
            return obj;
        }

        /// <summary>
        /// Only the "Standard" type can be written; any other Type throws before the database is
        /// touched.
        /// </summary>
        public static void Create(CSA obj, DataBase db)
        {
            string type = obj.Type;
            if(type == "Standard")
            {
                db.Create(obj, category);
            }
            else
            {
                throw new System.Exception("Invalid " + objectCategory + " type: " + type);
            }
        }
        
        /// <summary>
        /// The stored type is read first, so an unknown type fails before deserialization. obj.Set
        /// always receives true here, whatever register value the caller passed.
        /// </summary>
        private static CSA Set(string id, DataBase db)
        {
            CSA obj = null;
            string objType = db.ObjectType(id, category);
            if (objType == "Standard")
            {
                obj = db.Get<CSA>(id, category);
            }
            else
            {
                throw new System.Exception("Invalid " + objectCategory + " type: " + objType);
            }
            obj.Set(db, true);
            return obj;
        }

    }

    /// <summary>
    /// Per-currency lists that pair a CSA string with a CurveID.
    /// </summary>
    public class CSAMap
    {
        public CurrencyCSACurveMap[] Map {get; set;}
    }

    public class CurrencyCSACurveMap
    {
        public string Currency {get; set;}
        public CSACurveMap[] Map {get; set;}
    }

    public class CSACurveMap
    {
        public string CSA {get; set;}
        public string CurveID {get; set;}
    }

    public class CounterpartyFactory : ObjectFactory<Counterparty>
    {
        private static string objectCategory = "counterparty";
        private static ObjectCategory category = ObjectCategory.Counterparties;

        public static Counterparty Get(string id, DataBase db, bool register = true)
        {
            Counterparty obj = null;
            if(register)
            {
                if(!Get(id, out obj))
                {
                    obj = Set(id, db);
                    Add(id, obj);
                }
            }
            else
            {
                obj = Set(id, db);
            }
            return obj;
        }

        /// <summary>
        /// obj is cast with as, so if its runtime class does not match its Type string, the
        /// database receives null.
        /// </summary>
        public static void Create(Counterparty obj, DataBase db)
        {
            string type = obj.Type;
            switch(type)
            {
                case "BiLateral":
                    db.Create(obj as BiLateralCounterparty, category);
                    break;
                case "ClearingHouse":
                    db.Create(obj as ClearingHouse, category);
                    break;
                default:
                    throw new System.Exception("Invalid " + objectCategory + " type: " + type);
            }
        }

        /// <summary>
        /// Same flow as CSAFactory.Set, with BiLateral and ClearingHouse as the accepted types; for
        /// a BiLateral counterparty, the Set call below is what fills its CSA method.
        /// </summary>
        private static Counterparty Set(string id, DataBase db)
        {
            Counterparty obj = null;
            string objType = db.ObjectType(id, category);
            switch(objType)
            {
                case "BiLateral":
                    obj = db.Get<BiLateralCounterparty>(id, category);
                    break;
                case "ClearingHouse":
                    obj = db.Get<ClearingHouse>(id, category);
                    break;
                default:
                    throw new System.Exception("Invalid " + objectCategory + " type: " + objType);
            }
            obj.Set(db, true);
            return obj;
        }

    }
}
