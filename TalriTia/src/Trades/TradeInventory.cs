/*
 * Result holders filled by TradeFactory.Inventory: a trade count and per-trade summaries. In a
 * summary, Type may hold an error message when loading a matching trade failed.
 */
namespace TalriTia.Trades
{
	public class TradeInventory
	{
		public int NumberTrades { get; set; }
		public TradeInventoryItem[] TradeList { get; set; }
	}

	public class TradeInventoryItem
	{
		public string ID { get; set; }
		public string Type { get; set; }
		public string Book { get; set; }
		public string CounterParty { get; set; }

		public double Notional { get; set; }
		public string Currency { get; set; }
		public Date Maturity { get; set; }

		public string ModelType { get; set; }
		public string ModelID { get; set; }

		public string MethodType { get; set; }
		public string MethodID { get; set; }

		public string Description { get; set; }
	}
}
