/*
 * Builds schedulers from the database by their stored type string and can keep them in the shared
 * ObjectFactory registry. Get returns a registered instance when one exists for the id, and
 * otherwise loads, sets and registers one. Create writes an object back under its concrete type.
 * Both dispatch on the same eight type names, with Overnight and Libor both mapping to
 * IndexScheduler, and throw for any other name.
 */
using System;

namespace TalriTia
{
   public class SchedulerFactory : ObjectFactory<Scheduler>
   {
      private static string objectCategory = "scheduler";
      private static ObjectCategory category = ObjectCategory.Schedulers;

      public static Scheduler Get(string id, DataBase db, bool register = true)
      {
         Scheduler s = null;

            // With register, the first request for an id builds the scheduler and later requests
            // get that same instance; without it, each call builds a fresh one.
            if (register)
            {
                if (!ObjectFactory<Scheduler>.Get(id, out s))
                {
                    s = Set(id, db);
                    ObjectFactory<Scheduler>.Add(id, s);
                }
            }
            else
            {
                s = Set(id, db);
            }

            return s;
        }

        public static void Create(Scheduler obj, DataBase db)
        {
            string type = obj.Type;

            switch (type)
            {
                case "Overnight":
                    db.Create((IndexScheduler)obj, category);
                    break;
                case "Libor":
                    db.Create((IndexScheduler)obj, category);
                    break;
                case "FRA":
                    db.Create((FRAScheduler)obj, category);
                    break;
                case "Futures":
                    db.Create((FuturesScheduler)obj, category);
                    break;
                case "Standard":
                    db.Create((StandardLegScheduler)obj, category);
                    break;
                case "FixFloat":
                    db.Create((IRSScheduler)obj, category);
                    break;
                case "FloatFloat":
                    db.Create((TBSScheduler)obj, category);
                    break;
                case "IMM":
                    db.Create((IMMLegScheduler)obj, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            };
        }
        private static Scheduler Set(string id, DataBase db)
        {
            Scheduler s = null;

            // The stored type name picks the concrete class to read.
            string type = db.ObjectType(id, category);

            switch (type)
            {
                case "Overnight":
                    s = db.Get<IndexScheduler>(id, category);
                    break;
                case "Libor":
                    s = db.Get<IndexScheduler>(id, category);
                    break;
                case "FRA":
                    s = db.Get<FRAScheduler>(id, category);
                    break;
                case "Futures":
                    s = db.Get<FuturesScheduler>(id, category);
                    break;
                case "Standard":
                    s = db.Get<StandardLegScheduler>(id, category);
                    break;
                case "FixFloat":
                    s = db.Get<IRSScheduler>(id, category);
                    break;
                case "FloatFloat":
                    s = db.Get<TBSScheduler>(id, category);
                    break;
                case "IMM":
                    s = db.Get<IMMLegScheduler>(id, category);
                    break;
                default:
                    throw new Exception("Invalid " + objectCategory + " type: " + type);
            };

            // Set runs with unique true whatever the caller's register flag, and it loads
            // dependent schedulers, as SwapScheduler does for its legs.
            s.Set(db, true);

            return s;
        }
    }
}
