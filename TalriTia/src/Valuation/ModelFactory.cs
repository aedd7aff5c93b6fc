/*
 * Maps stored model type names to concrete Model classes in three ways: writing a model into a
 * DataBase, loading one by id from a DataBase, and loading one from an XML file. Get keeps loaded
 * models in the inherited dictionary when unique is true, so repeated requests for one id return
 * the same instance, and ResetCalibration walks that cache. The same twenty-three type names
 * appear in each switch, so a new model type has to be added to Create, Set and SetFromXmlFile
 * alike, or it fails with an invalid type exception in whichever one was missed.
 */
using System;

namespace TalriTia.Valuation
{
    public class ModelFactory : ObjectFactory<Model>
    {
        /// <summary>
        /// Used only to build the error text of the three switches, giving messages such as
        /// "Invalid model type: Foo".
        /// </summary>
        private static string objectCategory = "model";
        /// <summary>
        /// Category under which every model is read from and written to the DataBase.
        /// </summary>
        private static ObjectCategory category = ObjectCategory.Models;

        /// <summary>
        /// Only reaches models already held in the cache; models loaded with unique false were
        /// never added and are not reset here.
        /// </summary>
        public static void ResetCalibration()
        {
            foreach (var item in dic)
                item.Value.ResetCalibration();
        }

        /// <summary>
        /// With unique true, the first call for an id loads and caches the model and later calls
        /// return that same object without reading db again; with unique false a new model is
        /// loaded on every call and nothing is cached.
        /// </summary>
        public static Model Get(string id, DataBase db, bool unique = true)
        {
            Model lModel = null;
            if (unique)
            {
                // This is the inherited cache lookup; false means this id has not been loaded yet.
                if (!Get(id, out lModel))
                {
                    // unique is passed through so the model's own Set call receives the same
                    // choice.
                    lModel = Set(id, db, unique);
                    // Added only after Set returns, so a load that throws leaves no cache entry
                    // for id.
                    Add(id, lModel);
                }
            }
            else
                lModel = Set(id, db, unique);

            return lModel;
        }

        /// <summary>
        /// Writes obj under the Models category, choosing the generic type argument from the name
        /// in obj.Type rather than from the object's runtime class.
        /// </summary>
        public static void Create(Model obj, DataBase db)
        {
            var lType = obj.Type;
            // Each case casts obj to the class its name denotes; if Type disagrees with the
            // object's actual class, the cast throws InvalidCastException before anything is
            // written.
            switch (lType)
            {
                case "Null":
                    db.Create<NullModel>((NullModel)obj, category);
                    break;
                case "BlackSwaption":
                    db.Create<BlackSwaption>((BlackSwaption)obj, category);
                    break;
                // ISDACDS sits in the CDS sub-namespace, so it is qualified here and in the other
                // two switches.
                case "ISDACDS":
                    db.Create<CDS.ISDACDS>((CDS.ISDACDS)obj, category);
                    break;
                case "BlackSurface":
                    db.Create<BlackSurface>((BlackSurface)obj, category);
                    break;
                case "HullWhite":
                    db.Create<HullWhite>((HullWhite)obj, category);
                    break;
                case "CIR":
                    db.Create<CIR>((CIR)obj, category);
                    break;
                case "BGM":
                    db.Create<BGM>((BGM)obj, category);
                    break;
                case "HestonIR":
                    db.Create<HestonIR>((HestonIR)obj, category);
                    break;
                case "BlackFX":
                    db.Create<BlackFX>((BlackFX)obj, category);
                    break;
                case "DDFX":
                    db.Create<DDFX>((DDFX)obj, category);
                    break;
                case "CEVFX":
                    db.Create<CEVFX>((CEVFX)obj, category);
                    break;
                case "DupireFX":
                    db.Create<DupireFX>((DupireFX)obj, category);
                    break;
                case "HestonFX":
                    db.Create<HestonFX>((HestonFX)obj, category);
                    break;
                case "SABRFX":
                    db.Create<SABRFX>((SABRFX)obj, category);
                    break;
                case "MertonFX":
                    db.Create<MertonFX>((MertonFX)obj, category);
                    break;
                case "GenericFX":
                    db.Create<GenericFX>((GenericFX)obj, category);
                    break;
                case "BlackHW":
                    db.Create<BlackHW>((BlackHW)obj, category);
                    break;
                case "DDHW":
                    db.Create<DDHW>((DDHW)obj, category);
                    break;
                case "CEVHW":
                    db.Create<CEVHW>((CEVHW)obj, category);
                    break;
                case "HybridDupire":
                    db.Create<HybridDupire>((HybridDupire)obj, category);
                    break;
                case "HybridHeston":
                    db.Create<HybridHeston>((HybridHeston)obj, category);
                    break;
                case "MertonHW":
                    db.Create<MertonHW>((MertonHW)obj, category);
                    break;
                // Here and in the Null case, the stored name differs from the class name: Default
                // maps to DefaultModel and Null to NullModel.
                case "Default":
                    db.Create<DefaultModel>((DefaultModel)obj, category);
                    break;
                // Any name without a case, including a null Type, ends here, so nothing is
                // written.
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + lType);
            }
        }

        /// <summary>
        /// Loading takes two steps: the type name stored for id selects the class that db.Get
        /// deserializes, then the model's own Set(db, unique) completes it.
        /// </summary>
        private static Model Set(string id, DataBase db, bool unique = true)
        {
            Model lModel = null;
            // This is the type name recorded in db for id; it must match one of the case labels
            // below exactly, including case.
            var tp = db.ObjectType(id, category);
            switch (tp)
            {
                case "Null":
                    lModel = db.Get<NullModel>(id, category);
                    break;
                case "BlackSwaption":
                    lModel = db.Get<BlackSwaption>(id, category);
                    break;
                case "ISDACDS":
                    lModel = db.Get<CDS.ISDACDS>(id, category);
                    break;
                case "BlackSurface":
                    lModel = db.Get<BlackSurface>(id, category);
                    break;
                case "HullWhite":
                    lModel = db.Get<HullWhite>(id, category);
                    break;
                case "CIR":
                    lModel = db.Get<CIR>(id, category);
                    break;
                case "BGM":
                    lModel = db.Get<BGM>(id, category);
                    break;
                case "HestonIR":
                    lModel = db.Get<HestonIR>(id, category);
                    break;
                case "BlackFX":
                    lModel = db.Get<BlackFX>(id, category);
                    break;
                case "DDFX":
                    lModel = db.Get<DDFX>(id, category);
                    break;
                case "CEVFX":
                    lModel = db.Get<CEVFX>(id, category);
                    break;
                case "DupireFX":
                    lModel = db.Get<DupireFX>(id, category);
                    break;
                case "HestonFX":
                    lModel = db.Get<HestonFX>(id, category);
                    break;
                case "SABRFX":
                    lModel = db.Get<SABRFX>(id, category);
                    break;
                case "MertonFX":
                    lModel = db.Get<MertonFX>(id, category);
                    break;
                case "GenericFX":
                    lModel = db.Get<GenericFX>(id, category);
                    break;
                case "BlackHW":
                    lModel = db.Get<BlackHW>(id, category);
                    break;
                case "DDHW":
                    lModel = db.Get<DDHW>(id, category);
                    break;
                case "CEVHW":
                    lModel = db.Get<CEVHW>(id, category);
                    break;
                case "HybridDupire":
                    lModel = db.Get<HybridDupire>(id, category);
                    break;
                case "HybridHeston":
                    lModel = db.Get<HybridHeston>(id, category);
                    break;
                case "MertonHW":
                    lModel = db.Get<MertonHW>(id, category);
                    break;
                case "Default":
                    lModel = db.Get<DefaultModel>(id, category);
                    break;
                // An id whose stored type is unknown throws before any model object exists, so Get
                // adds nothing to the cache.
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + tp);
            }
            // Reached only after a case assigned lModel, because the default case throws, so
            // lModel is not null here unless db.Get returned null.
            lModel.Set(db, unique);

            return lModel;
        }

        /// <summary>
        /// Builds a model from one XML file whose type name is read from the file itself. Unlike
        /// Set, no Model.Set call follows and nothing is cached, so the caller receives the object
        /// as deserialized.
        /// </summary>
        public static Model SetFromXmlFile(string file, DataBaseXml db)
        {
            Model lModel = null;
            // The type name comes from the file's content, not from an id lookup, so the same file
            // always yields the same class.
            var tp = db.ObjectTypeFromFile(file);
            switch (tp)
            {
                case "Null":
                    lModel = db.SetFromXmlFile<NullModel>(file);
                    break;
                case "BlackSwaption":
                    lModel = db.SetFromXmlFile<BlackSwaption>(file);
                    break;
                case "ISDACDS":
                    lModel = db.SetFromXmlFile<CDS.ISDACDS>(file);
                    break;
                case "BlackSurface":
                    lModel = db.SetFromXmlFile<BlackSurface>(file);
                    break;
                case "HullWhite":
                    lModel = db.SetFromXmlFile<HullWhite>(file);
                    break;
                case "CIR":
                    lModel = db.SetFromXmlFile<CIR>(file);
                    break;
                case "BGM":
                    lModel = db.SetFromXmlFile<BGM>(file);
                    break;
                case "HestonIR":
                    lModel = db.SetFromXmlFile<HestonIR>(file);
                    break;
                case "BlackFX":
                    lModel = db.SetFromXmlFile<BlackFX>(file);
                    break;
                case "DDFX":
                    lModel = db.SetFromXmlFile<DDFX>(file);
                    break;
                case "CEVFX":
                    lModel = db.SetFromXmlFile<CEVFX>(file);
                    break;
                case "DupireFX":
                    lModel = db.SetFromXmlFile<DupireFX>(file);
                    break;
                case "HestonFX":
                    lModel = db.SetFromXmlFile<HestonFX>(file);
                    break;
                case "SABRFX":
                    lModel = db.SetFromXmlFile<SABRFX>(file);
                    break;
                case "MertonFX":
                    lModel = db.SetFromXmlFile<MertonFX>(file);
                    break;
                case "GenericFX":
                    lModel = db.SetFromXmlFile<GenericFX>(file);
                    break;
                case "BlackHW":
                    lModel = db.SetFromXmlFile<BlackHW>(file);
                    break;
                case "DDHW":
                    lModel = db.SetFromXmlFile<DDHW>(file);
                    break;
                case "CEVHW":
                    lModel = db.SetFromXmlFile<CEVHW>(file);
                    break;
                case "HybridDupire":
                    lModel = db.SetFromXmlFile<HybridDupire>(file);
                    break;
                case "HybridHeston":
                    lModel = db.SetFromXmlFile<HybridHeston>(file);
                    break;
                case "MertonHW":
                    lModel = db.SetFromXmlFile<MertonHW>(file);
                    break;
                case "Default":
                    lModel = db.SetFromXmlFile<DefaultModel>(file);
                    break;
                // Same failure path as Create and Set, with the name read from the file in the
                // message.
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + tp);
            }

            // The result is not added to the cache, so a later Get for the same id still loads
            // from the DataBase.
            return lModel;
        }
    }
}
