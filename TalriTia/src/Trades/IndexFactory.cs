/*
 * Creates, caches, persists and loads indexes by the type string stored for each ID. Get either
 * reuses an entry in the shared dictionary or loads a new index through Set, which picks the
 * concrete class from the stored type and then wires the index to its own dependencies. Create and
 * SetFromXmlFile use the same type strings, so a new index type needs a case in all three
 * switches. GetFXConverter finds a spot FX index for a currency pair and wraps it in an
 * FXConverter.
 */
using System;


namespace TalriTia.Trades
{
    public class IndexFactory : ObjectFactory<Index>
    {
        /// <summary>
        /// Touches only indexes registered in the shared dictionary; unregistered instances keep
        /// their counters.
        /// </summary>
        public static void ResetCalibration()
        {
            foreach (var item in dic)
            {
                item.Value.ResetCalibration();
            }
        }

        /// <summary>
        /// With register true, a cached instance is returned if one exists; otherwise the new index
        /// is cached under id. With register false, a fresh index is built on every call and is
        /// never cached.
        /// </summary>
        public static Index Get(string id, DataBase db, bool register = true)
        {
            Index obj = null;
            if (register)
            {
                bool found = Get(id, out obj);
                if (!found)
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
        /// Stores obj in the index category according to its Type. An unknown type throws before
        /// anything is written.
        /// </summary>
        public static void Create(Index obj, DataBase db)
        {
            string type = obj.Type;
            switch (type)
            {
                case "Overnight":    // Overnight Index derived from Libor
                    db.Create<OvernightIndex>((OvernightIndex)obj, category);
                    break;
                case "Libor":
                    db.Create<LiborIndex>((LiborIndex)obj, category);
                    break;
                case "CMS":
                    db.Create<CMSIndex>((CMSIndex)obj, category);
                    break;
                case "CMSSpread":
                    db.Create<CMSSpreadIndex>((CMSSpreadIndex)obj, category);
                    break;
                case "SpotFX":
                    db.Create<SpotFXIndex>((SpotFXIndex)obj, category);
                    break;

                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            }
        }

        /// <summary>
        /// The type stored for id decides the concrete class. An unknown type throws, so obj is
        /// never null by the time Set is called on it.
        /// </summary>
        static Index Set(string id, DataBase db)
        {
            Index obj = null;
            string type = db.ObjectType(id, category);
            switch (type)
            {
                case "Overnight":    // Overnight Index derived from Libor
                    obj = db.Get<OvernightIndex>(id, category);
                    break;
                case "Libor":
                    obj = db.Get<LiborIndex>(id, category);
                    break;
                case "CMS":
                    obj = db.Get<CMSIndex>(id, category);
                    break;
                case "CMSSpread":
                    obj = db.Get<CMSSpreadIndex>(id, category);
                    break;
                case "SpotFX":
                    obj = db.Get<SpotFXIndex>(id, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            }
            // The loaded index is always wired with unique set to true, whatever the caller passed
            // to Get.
            obj.Set(db, true);
            return obj;
        }

        /// <summary>
        /// The type is read from the file itself, not from the database.
        /// </summary>
        public static Index SetFromXmlFile(string file, DataBaseXml db)
        {
            Index obj = null;
            string type = db.ObjectTypeFromFile(file);
            switch (type)
            {
                case "Overnight":    // Overnight Index derived from Libor
                    obj = db.SetFromXmlFile<OvernightIndex>(file, true);
                    break;
                case "Libor":
                    obj = db.SetFromXmlFile<LiborIndex>(file, true);
                    break;
                case "CMS":
                    obj = db.SetFromXmlFile<CMSIndex>(file, true);
                    break;
                case "CMSSpread":
                    obj = db.SetFromXmlFile<CMSSpreadIndex>(file, true);
                    break;
                case "SpotFX":
                    obj = db.SetFromXmlFile<SpotFXIndex>(file, true);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            }
            return obj;
        }

        /// <summary>
        /// Builds a converter between two currencies. When the pair maps to "UNITSPOT", the
        /// converter is built with a null index.
        /// </summary>
        public static FXConverter GetFXConverter(string baseCcy, string unitCcy, DataBase db, bool unique = true)
        {
            string fxID = db.GetFXID(baseCcy, unitCcy);
            SpotFXIndex fxIndex = null;
            if (fxID != "UNITSPOT")
            {
                // If the pair is stored only in the opposite order, the ID is rebuilt by swapping
                // the first two three-letter codes. Example: "EURUSDSPOT" becomes "USDEURSPOT".
                // The ID must be at least six characters long.
                if (db.EntryExists(fxID, category))
                    fxIndex = (SpotFXIndex)Get(fxID, db, unique);
                else
                {
                    string id = fxID.Substring(3, 3) + fxID.Substring(0, 3) + "SPOT";
                    fxIndex = (SpotFXIndex)Get(id, db, unique);
                }
            }
            return new FXConverter(fxIndex);
        }

        /// <summary>
        /// Used in error messages; category is the database section used for every lookup.
        /// </summary>
        static string objectCategory = "index";
        static ObjectCategory category = ObjectCategory.Indexes;
    }
}
