/*
 * Builds and stores trades by their type name. Get returns a cached trade or loads one, optionally
 * resolving its dependents. Create writes a trade to a database, and SetFromXmlFile loads one
 * straight from an XML file. Inventory scans a configuration database and summarises the trades
 * that match optional filters. Each of the three type switches lists the same 24 trade types, so a
 * new type must be added to all three.
 */
using System;
using System.Collections.Generic;

namespace TalriTia.Trades
{
	public class TradeFactory :
			  ObjectFactory<Trade>
	{
		/// <summary>
		/// Used only in error messages; the database calls take category instead.
		/// </summary>
		private static readonly string objectCategory = "trade";
		private static readonly ObjectCategory category = ObjectCategory.Trades;

		/// <summary>
		/// A null or empty type, book or cpty turns off that filter. A trade is loaded in full only
		/// when its three listed properties match, and set is passed to SetFromXmlFile.
		/// </summary>
		public static TradeInventory Inventory(DataBaseXml configDb, string type, string book, string cpty, bool set = true)
		{
			TradeInventory inv = new TradeInventory();
			
			ObjectDescription[] descr = configDb.ListObjects(ObjectCategory.Trades, null);
			int N = descr.Length;

			List<TradeInventoryItem> items = new List<TradeInventoryItem>();
			
			string[] properties = {"DisplayType", "Book", "CounterParty"};

			bool applyFilterType = type != null && type != "";
			bool applyFilterBook = book != null && book != "";
			bool applyFilterCpty = cpty != null && cpty != "";
			
			for (int i = 0; i < N; i++)
			{
				ObjectDescription d = descr[i];

				TradeInventoryItem item = new TradeInventoryItem();
				item.ID = d.ID;
				item.Description = d.Description;

				bool isTheTrade = false;

				try
				{
					string fileName = configDb.XmlFile(item.ID, ObjectCategory.Trades);
					string[] props = configDb.ObjectPropertiesFromFile(fileName, properties);

					item.Type = props[0];
					item.Book = props[1];
					item.CounterParty = props[2];
					
					// The type filter compares the stored DisplayType, and all active filters must
					// match.
					isTheTrade = (!applyFilterType || item.Type == type) && 
								 (!applyFilterBook || item.Book == book) && 
								 (!applyFilterCpty || item.CounterParty == cpty);

					if (isTheTrade)
					{
						// The full details come from the loaded trade, and the model and method
						// display types from their own files.
						Trade trade = SetFromXmlFile(fileName, configDb, set);
						
						item.Type = trade.DisplayType;
						item.Book = trade.Book;
						item.CounterParty = trade.CounterParty;

						item.Notional = trade.Notional;
						item.Currency = trade.Currency;
						item.Maturity = trade.Maturity;

						item.ModelID = trade.ModelID;
						string modelFileName = configDb.XmlFile(item.ModelID, ObjectCategory.Models);
						item.ModelType = configDb.ObjectPropertyFromFile(modelFileName, "DisplayType");

						item.MethodID = trade.MethodID;
						string methodFileName = configDb.XmlFile(item.MethodID, ObjectCategory.Methods);
						item.MethodType = configDb.ObjectPropertyFromFile(methodFileName, "DisplayType");
					}
				}
				catch (Exception e)
				{
					// The error text takes the place of the type. isTheTrade is set before
					// loading, so a failure while loading a matching trade or its model or method
					// still lists the item with that message. A failure while reading the three
					// properties drops the item.
					item.Type = e.Message;
				}

				if (isTheTrade)
				{
					items.Add(item);
				}
			}

			inv.TradeList = items.ToArray();
			
			int M = inv.TradeList.Length;
			inv.NumberTrades = M;

			return inv;
		}

		/// <summary>
		/// With register, the cache is checked first and a newly loaded trade is added to it.
		/// Without it, every call loads a fresh trade and leaves the cache alone. register is also
		/// passed to Trade.Set as its unique flag.
		/// </summary>
		public static Trade Get(string id, DataBase db,
								bool register = true,
								bool setDependents = true)
		{
			Trade obj = null;

			if (register)
			{
				if (!Get(id, out obj))
				{
					obj = Set(id, db, register, setDependents);
					Add(id, obj);
				}
			}
			else
			{
				obj = Set(id, db, register, setDependents);
			}

			return obj;
		}

		/// <summary>
		/// Casts to the class named by obj.Type before writing. A Type that does not match the
		/// runtime class raises InvalidCastException, and an unknown name raises the "Invalid
		/// trade" exception.
		/// </summary>
		public static void Create(Trade obj, DataBase db)
		{
			string type = obj.Type;

			switch (type)
			{
				case "FixBond":
					db.Create((FixBond)obj, category);
					break;

				case "FloatBond":
					db.Create((FloatBond)obj, category);
					break;

				case "BermudanBond":
					db.Create((BermudanBond)obj, category);
					break;

				case "PowerLiborBond":
					db.Create((PowerLiborBond)obj, category);
					break;

				case "PowerCMSBond":
					db.Create((PowerCMSBond)obj, category);
					break;

				case "CMSChooserBond":
					db.Create((CMSChooserBond)obj, category);
					break;

				case "PRDCBond":
					db.Create((PRDCBond)obj, category);
					break;

				case "DigitalFXBond":
					db.Create((DigitalFXBond)obj, category);
					break;

				case "ConvertibleFixBond":
					db.Create((ConvertibleFixBond)obj, category);
					break;

				case "FixFloatSwap":
					db.Create((FixFloatSwap)obj, category);
					break;

				case "TenorSwap":
					db.Create((TenorSwap)obj, category);
					break;

				case "OISwap":
					db.Create((OISwap)obj, category);
					break;

				case "BermudanSwap":
					db.Create((BermudanSwap)obj, category);
					break;

				case "PowerLiborSwap":
					db.Create((PowerLiborSwap)obj, category);
					break;

				case "PowerCMSSwap":
					db.Create((PowerCMSSwap)obj, category);
					break;

				case "CMSChooserSwap":
					db.Create((CMSChooserSwap)obj, category);
					break;

				case "PRDCSwap":
					db.Create((PRDCSwap)obj, category);
					break;

				case "DigitalFXSwap":
					db.Create((DigitalFXSwap)obj, category);
					break;

				case "CDS":
					db.Create((CDS)obj, category);
					break;

				case "FXForward":
					db.Create((FXForward)obj, category);
					break;

				case "CapFloor":
					db.Create((CapFloor)obj, category);
					break;

				case "Swaption":
					db.Create((Swaption)obj, category);
					break;

				case "FXOption":
					db.Create((FXOption)obj, category);
					break;

				case "BermudanSwaption":
					db.Create((BermudanSwaption)obj, category);
					break;

				default:
					throw new Exception("Invalid " + objectCategory + ": " + type);
			}
		}

		private static Trade Set(string id, DataBase db,
								 bool register = true,
								 bool setDependents = true)
		{
			Trade obj = null;

			// The type name is read from the database first, then the object is loaded as that
			// class.
			string type = db.ObjectType(id, category);

			switch (type)
			{
				case "FixBond":
					obj = db.Get<FixBond>(id, category);
					break;

				case "FloatBond":
					obj = db.Get<FloatBond>(id, category);
					break;

				case "BermudanBond":
					obj = db.Get<BermudanBond>(id, category);
					break;

				case "PowerLiborBond":
					obj = db.Get<PowerLiborBond>(id, category);
					break;

				case "PowerCMSBond":
					obj = db.Get<PowerCMSBond>(id, category);
					break;

				case "CMSChooserBond":
					obj = db.Get<CMSChooserBond>(id, category);
					break;

				case "PRDCBond":
					obj = db.Get<PRDCBond>(id, category);
					break;

				case "DigitalFXBond":
					obj = db.Get<DigitalFXBond>(id, category);
					break;

				case "ConvertibleFixBond":
					obj = db.Get<ConvertibleFixBond>(id, category);
					break;

				case "FixFloatSwap":
					obj = db.Get<FixFloatSwap>(id, category);
					break;

				case "TenorSwap":
					obj = db.Get<TenorSwap>(id, category);
					break;

				case "OISwap":
					obj = db.Get<OISwap>(id, category);
					break;

				case "BermudanSwap":
					obj = db.Get<BermudanSwap>(id, category);
					break;

				case "PowerLiborSwap":
					obj = db.Get<PowerLiborSwap>(id, category);
					break;

				case "PowerCMSSwap":
					obj = db.Get<PowerCMSSwap>(id, category);
					break;

				case "CMSChooserSwap":
					obj = db.Get<CMSChooserSwap>(id, category);
					break;

				case "PRDCSwap":
					obj = db.Get<PRDCSwap>(id, category);
					break;

				case "DigitalFXSwap":
					obj = db.Get<DigitalFXSwap>(id, category);
					break;

				case "CDS":
					obj = db.Get<CDS>(id, category);
					break;

				case "FXForward":
					obj = db.Get<FXForward>(id, category);
					break;

				case "CapFloor":
					obj = db.Get<CapFloor>(id, category);
					break;

				case "Swaption":
					obj = db.Get<Swaption>(id, category);
					break;

				case "FXOption":
					obj = db.Get<FXOption>(id, category);
					break;

				case "BermudanSwaption":
					obj = db.Get<BermudanSwaption>(id, category);
					break;

				default:
					throw new Exception("Invalid " + objectCategory + " type: " + type);
			}
		
			// Resolves counterparty, model and method and runs the model/method check, which
			// throws for an unsupported pair.
			if (setDependents)
			{
				obj.Set(db, register);
			}

			return obj;
		}

		/// <summary>
		/// Dispatches on the type stored in the file. It never calls Trade.Set itself; the set flag
		/// goes to the database's loader.
		/// </summary>
		public static Trade SetFromXmlFile(string file, DataBaseXml db, bool set = true)
		{
			Trade obj = null;

			string type = db.ObjectTypeFromFile(file);

			switch (type)
			{
				case "FixBond":
					obj = db.SetFromXmlFile<FixBond>(file, set);
					break;

				case "FloatBond":
					obj = db.SetFromXmlFile<FloatBond>(file, set);
					break;

				case "BermudanBond":
					obj = db.SetFromXmlFile<BermudanBond>(file, set);
					break;

				case "PowerLiborBond":
					obj = db.SetFromXmlFile<PowerLiborBond>(file, set);
					break;

				case "PowerCMSBond":
					obj = db.SetFromXmlFile<PowerCMSBond>(file, set);
					break;

				case "CMSChooserBond":
					obj = db.SetFromXmlFile<CMSChooserBond>(file, set);
					break;

				case "PRDCBond":
					obj = db.SetFromXmlFile<PRDCBond>(file, set);
					break;

				case "DigitalFXBond":
					obj = db.SetFromXmlFile<DigitalFXBond>(file, set);
					break;

				case "ConvertibleFixBond":
					obj = db.SetFromXmlFile<ConvertibleFixBond>(file, set);
					break;

				case "FixFloatSwap":
					obj = db.SetFromXmlFile<FixFloatSwap>(file, set);
					break;

				case "TenorSwap":
					obj = db.SetFromXmlFile<TenorSwap>(file, set);
					break;

				case "OISwap":
					obj = db.SetFromXmlFile<OISwap>(file, set);
					break;

				case "BermudanSwap":
					obj = db.SetFromXmlFile<BermudanSwap>(file, set);
					break;

				case "PowerLiborSwap":
					obj = db.SetFromXmlFile<PowerLiborSwap>(file, set);
					break;

				case "PowerCMSSwap":
					obj = db.SetFromXmlFile<PowerCMSSwap>(file, set);
					break;

				case "CMSChooserSwap":
					obj = db.SetFromXmlFile<CMSChooserSwap>(file, set);
					break;

				case "PRDCSwap":
					obj = db.SetFromXmlFile<PRDCSwap>(file, set);
					break;

				case "DigitalFXSwap":
					obj = db.SetFromXmlFile<DigitalFXSwap>(file, set);
					break;

				case "CDS":
					obj = db.SetFromXmlFile<CDS>(file, set);
					break;

				case "FXForward":
					obj = db.SetFromXmlFile<FXForward>(file, set);
					break;

				case "CapFloor":
					obj = db.SetFromXmlFile<CapFloor>(file, set);
					break;

				case "Swaption":
					obj = db.SetFromXmlFile<Swaption>(file, set);
					break;

				case "FXOption":
					obj = db.SetFromXmlFile<FXOption>(file, set);
					break;

				case "BermudanSwaption":
					obj = db.SetFromXmlFile<BermudanSwaption>(file, set);
					break;

				default:
					throw new Exception("Invalid " + objectCategory + " type: " + type);
			}

			return obj;
		}
	}
}
