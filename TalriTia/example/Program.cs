using System;
using System.Globalization;
using TalriTia;
using TalriTia.Market;
using TalriTia.Trades;

namespace Example
{
    /// <summary>
    /// Bootstraps the AUD 3M curve of the sample database and prices a 5-year payer swap on it.
    /// Usage: Example.exe DATA_FOLDER [dd/MM/yyyy]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            var db = new DataBaseXml(args.Length > 0 ? args[0] : "data");
            var date = new Date(args.Length > 1 ? args[1] : "01/03/2021");

            // Curve: quotes and schedulers come with it; market data is read for the date.
            YieldCurve curve = YieldCurveFactory.Get("AUD3M", db);
            curve.SetMarketData(date, db);
            curve.Calibrate(date);
            curve.Pillars(out Date[] pillars, out double[] discounts);
            Console.WriteLine("Curve " + curve.ID + " on " + date);
            for (int i = 0; i < pillars.Length; i++)
                Console.WriteLine("  " + pillars[i] + "  " + discounts[i].ToString("F6", CultureInfo.InvariantCulture));

            // Swap: counterparty, model (Null) and method (Analytic) come with it; its discount
            // curve is the one the CSA map names for AUD at a clearing house.
            Trade swap = TradeFactory.Get("SWAP5Y", db);
            swap.SetMarketData(date, db);
            swap.SetCalculateAll(true);
            swap.Calculate(date, date);
            var report = (SwapPricingReport)swap.PricingReport();
            Console.WriteLine("Swap " + swap.ID + " (" + swap.Description + ")");
            for (int i = 1; i < 3; i++)
                Console.WriteLine("  " + report.UnderlyingTotals[i].Name + " PV " + ((double)report.UnderlyingTotals[i].Dirty).ToString("N2", CultureInfo.InvariantCulture));
            Console.WriteLine("  PV " + ((double)report.PV).ToString("N2", CultureInfo.InvariantCulture) + " " + report.Currency);
        }
    }
}
