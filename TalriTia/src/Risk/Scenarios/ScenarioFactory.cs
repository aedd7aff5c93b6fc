/*
 * Maps a scenario's type string to its concrete class when creating, loading or reading scenarios
 * from XML. Get either returns a cached scenario per ID or loads a fresh one through Set. Set
 * reads the stored type, fetches the object and calls its Set so its quotes are bound.
 */
using System;

using TalriTia.Market;
using TalriTia.Market.Quotes;
using TalriTia.Trades;

namespace TalriTia.Risk.Scenarios {
	public class ScenarioFactory : ObjectFactory<Scenario> {
		private static string objectCategory = "scenario";
		private static ObjectCategory category = ObjectCategory.Scenarios;

		public static Scenario Get(string id, DataBase db, bool unique = true) {
			Scenario scenario = null;
			// With unique true, one instance is kept per ID: the first call loads and adds it, and
			// later calls return the cached object. With unique false, every call loads a new
			// object that is not cached.
			if (unique) {
				if (!Get(id, out scenario)) {
					scenario = Set(id, db, unique);
					Add(id, scenario);
				}
			} else {
				scenario = Set(id, db, unique);
			}

			return scenario;
		}

		public static void Create(Scenario obj, DataBase db) {
			string type = obj.Type;
			// Each case casts obj to the class named by its Type. A mismatch between Type and
			// class throws InvalidCastException, and an unknown Type throws the exception below.
			switch (type) {
				case "SingleQuote":
					db.Create<SingleQuoteScenario>((SingleQuoteScenario)obj, ScenarioFactory.category);
					break;
				case "CurveShift":
					db.Create<CurveShift>((CurveShift)obj, ScenarioFactory.category);
					break;
				case "FXSpot":
					db.Create<FXSpotScenario>((FXSpotScenario)obj, category);
					break;
				case "FXVolatilityShift":
					db.Create<FXVolatilityShift>((FXVolatilityShift)obj, category);
					break;
				case "CubeShift":
					db.Create<CubeShift>((CubeShift)obj, category);
					break;
				default:
					throw new Exception("Invalid " + objectCategory + ": " + type);
			}
		}

		private static Scenario Set(string id, DataBase db, bool unique = true) {
			Scenario scenario = null;

			string type = db.ObjectType(id, category);
			switch (type) {
				case "SingleQuote":
					scenario = db.Get<SingleQuoteScenario>(id, ScenarioFactory.category);
					break;
				case "CurveShift":
					scenario = db.Get<CurveShift>(id, ScenarioFactory.category);
					break;
				case "FXSpot":
					scenario = db.Get<FXSpotScenario>(id, category);
					break;
				case "FXVolatilityShift":
					scenario = db.Get<FXVolatilityShift>(id, category);
					break;
				case "CubeShift":
					scenario = db.Get<CubeShift>(id, category);
					break;
				default:
					throw new Exception("Invalid " + objectCategory + ": " + type);
			}
			// Binding the scenario's market data here means objects from Get are ready for
			// Generate.
			scenario.Set(db, unique);

			return scenario;
		}


		public static Scenario SetFromXmlFile(string file, DataBaseXml db) {
			Scenario scenario = null;

			// Unlike Set, this returns objects read from XML without calling their Set, so a
			// caller must bind them before Generate.
			string type = db.ObjectTypeFromFile(file);
			switch (type) {
				case "SingleQuote":
					scenario = db.SetFromXmlFile<SingleQuoteScenario>(file, true);
					break;
				case "CurveShift":
					scenario = db.SetFromXmlFile<CurveShift>(file, true);
					break;
				case "FXSpot":
					scenario = db.SetFromXmlFile<FXSpotScenario>(file, true);
					break;
				case "FXVolatilityShift":
					scenario = db.SetFromXmlFile<FXVolatilityShift>(file, true);
					break;
				case "CubeShift":
					scenario = db.SetFromXmlFile<CubeShift>(file, true);
					break;
				default:
					throw new Exception("Invalid " + objectCategory + ": " + type);
			}
			return scenario;
		}
	}
}
