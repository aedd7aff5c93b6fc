/*
 * A bond priced either from a market quote or from a model with a credit curve, chosen by
 * PricingMode in Set. In mark-to-market mode the quote is refreshed with market data, and PV adds
 * the leg's accrued interest to the quoted value. BondPriceFunction exposes PriceWithSpread as a
 * function of one variable, and a ZBrent solver is created alongside it. BondSpreadReport holds
 * the fields of a credit-spread result.
 */
using TalriTia.Market;
using TalriTia.Maths;
using System;
using TalriTia.Maths.Solvers;
using TalriTia.Maths.Functions;
using TalriTia.Market.Quotes;

namespace TalriTia.Trades
{
    public abstract class QuotedBond : Bond
    {
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);

            // The comparison is case-insensitive, and any mode other than the two accepted ones
            // throws before anything else is loaded.
            string modeUpper = PricingMode.ToUpper();
            if (modeUpper == "MARKTOMARKET")
            {
                markToMarket = true;
            }
            else if (modeUpper == "MARKTOMODEL")
            {
                markToMarket = false;
            }
            else
            {
                throw new Exception("Invalid bond pricing mode: " + PricingMode);
            }
            // Only the object the chosen mode needs is loaded: the credit curve for mark-to-model,
            // the bond quote for mark-to-market.
            if (!markToMarket)
            {
                credCurve = YieldCurveFactory.Get(CredCurveID, db, unique);
            }
            if (markToMarket)
            {
                quote = (BondQuote)QuoteFactory.Get(ID, db, unique);
            }

            // Both objects are rebuilt on every Set; the function holds this bond, so it prices
            // with the bond's current state.
            priceFunction = new BondPriceFunction(this);
            spreadSolver = new ZBrent(-10.0, 10.0, 100, 1E-8);
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);

            // The quote exists only in mark-to-market mode, so it is refreshed only then.
            if (markToMarket)
            {
                quote.SetMarketData(date, db);
            }
        }

        public override Double PV(Date pricingDate)
        {
            if (markToMarket)
            {
                // Cash flows are timed before accrual is computed at the pricing date; the PV is
                // the quoted value plus that accrued amount.
                leg.TimeCashFlows(pricingDate, pricingDate);
                leg.CalculateAccrued(pricingDate);
                return quote.GetCurrentValue() + leg.Accrued();
            }
            else
            {
                Calculate(pricingDate, pricingDate);
				throw new Exception("Refresh bonds");
            }
        }

        public Double PriceWithSpread(Date pricingDate, Date settlDate, Double spread)
        {
            discCurve.BumpZeroRates(spread);
			throw new Exception("Refresh bonds");
        }

        public BondSpreadReport CalculateCreditSpread(Date pricingDate, Date settlDate, Boolean calculateSensitivity, Double bump = 1E-4)
        {
            if (markToMarket)
            {
                throw new Exception("Refresh bonds");
            }
            else
            {
                throw new Exception("Implied credit spread can only be calculated for mark-to-market bonds");
            }
        }

        #region Properties

        public String CredCurveID { get; set; }
        public String PricingMode { get; set; }
        public Period Settlement { get; set; }

        public String YieldConvention { get; set; }
        public String AccruedConvention { get; set; }

        #endregion

        #region Protected Members

        protected QuotedBond()
            : base()
        {

        }

        protected YieldCurve credCurve;
        protected Boolean markToMarket;
        protected BondQuote quote;
        protected BondPriceFunction priceFunction;
        protected ZBrent spreadSolver;

        #endregion
    }

    /// <summary>
    /// Class for calculation of implied credit spread
    /// </summary>
    public class BondPriceFunction : Function
    {
        /// <summary>
        /// Keeps the bond so that Value can evaluate it at different spreads.
        /// </summary>
        public BondPriceFunction(QuotedBond bond_)
        {
            bond = bond_;
        }

        public override Double Value(Double x)
        {
            return bond.PriceWithSpread(pricingDate, settlDate, x);
        }

        /// <summary>
        /// Must be called before Value, which prices at the dates stored here.
        /// </summary>
        public void SetDates(Date pricingDate_, Date settlDate_, Double accrued_)
        {
            pricingDate = pricingDate_;
            settlDate = settlDate_;
            accrued = accrued_;
        }

        #region Private Data
        private QuotedBond bond;
        private Date pricingDate, settlDate;
        private Double accrued;
        #endregion
    }

    /// <summary>
    /// Report structure for bond credit spread
    /// </summary>
    public class BondSpreadReport
    {
        public Double MarketPrice { get; set; }
        public Double ImpliedSpread { get; set; }
        public Double ModelPrice { get; set; }
        /// <summary>
        /// The sensitivity and the bump are typed as object.
        /// </summary>
        public Object SpreadSensitivity { get; set; }
        public Object Bump { get; set; }
    }
}
