/*
 * Defines the clause data for Bermudan calls, target-redemption (TARN) schedules and discrete
 * barriers, an abstract swap that adds these clauses to the two-leg swap steps of set-up, market
 * data and calibration, and concrete exotic swaps that only pick their structuring and funding
 * legs and list model names per pricing method. Set must run first: it resolves the barrier index
 * and the TARN flag after the base swap is set, and SetMarketData and Calibrate read what it
 * leaves behind. When redemption of principal is included, Set also builds one FX converter per
 * leg from that leg's redemption principal currency into the swap currency.
 */
using System;
using TalriTia.Valuation;
using TalriTia.Market;

namespace TalriTia.Trades
{
    public class BermudanMonitoring
    {
        public bool Include { get; set; }
        public Date Monitoring { get; set; }
        public Date Redemption { get; set; }
        public double Rebate { get; set; }
    }

    public class BermudanClause
    {
        public string CallerSide { get; set; }
        public BermudanMonitoring[] BermudanSchedule { get; set; }
    }

    /// <summary>
    /// One TARN monitoring entry; an entry with Include set to true is enough to turn the owning
    /// swap into a TARN.
    /// </summary>
    public class TARNMonitoring
    {
        public bool Include { get; set; }
        public Date Determination { get; set; }
    }

    public class TARNClause
    {
        public double TARNLimit { get; set; }
        public TARNMonitoring[] TARNSchedule { get; set; }
    }

    public class DiscreteBarrierMonitoring
    {
        public bool Include { get; set; }
        public Date Monitoring { get; set; }
        public Date Redemption { get; set; }
        public double Level { get; set; }
    }

    public class DiscreteBarrierClause
    {
        private Index index;

        public string IndexID { get; set; }
        public string DirectionType { get; set; } // either Up or Down.
        public string KnockType { get; set; } // either KO or KI.
        public DiscreteBarrierMonitoring[] BarrierSchedule { get; set; }

        /// <summary>
        /// Resolves the barrier index only when the schedule has entries; an empty schedule leaves
        /// it null, which SetMarketData here and ExoticSwap.Calibrate both check before use.
        /// </summary>
        public void Set(DataBase db, bool unique)
        {
            if (BarrierSchedule.Length > 0) { index = IndexFactory.Get(IndexID, db, unique); }
            else { index = null; }
        }

        public void SetMarketData(Date d, DataBase db)
        {
            if (index != null) index.SetMarketData(d, db);
        }

        public Index Index() { return index; }
    }

    public abstract class ExoticSwap : Swap
    {
        bool outputBoundaries = false;
        /// <summary>
        /// Set to true by CheckNeedForPastFixings during Set and never reset to false afterwards.
        /// </summary>
        bool isTARN = false;
        /// <summary>
        /// Running sum of leg1's fixed coupons, rebuilt on each SetMarketData call while isTARN is
        /// true.
        /// </summary>
        double tarnSum = 0;
        FXConverter leg1RedemptionPrincipalConverter, leg2RedemptionPrincipalConverter;

        public bool IncludeRedemptionPrincipal { get; set; }
        public PrincipalPayment RedemptionPrincipalLeg1 { get; set; }
        public PrincipalPayment RedemptionPrincipalLeg2 { get; set; }
        public BermudanClause BermudanCall { get; set; }
        public TARNClause TargetRedemption { get; set; }
        public DiscreteBarrierClause DiscreteBarrier { get; set; }

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            // DiscreteBarrier and TargetRedemption are dereferenced without null checks, so both
            // clauses must be present on every exotic swap.
            DiscreteBarrier.Set(db, unique);
            CheckNeedForPastFixings();

            // the legs's PrincipalPayment currency and amount is already set in base.Set(...);

            // Also, we need to generate fx converters from a possible ccy different than the legs currency for Redemption of Principal.
            if (IncludeRedemptionPrincipal)
            {
                // SetConversionDirection fixes the order from redemption currency to swap
                // currency; when IncludeRedemptionPrincipal is false both converters stay null and
                // their accessors return null.
                leg1RedemptionPrincipalConverter = IndexFactory.GetFXConverter(RedemptionPrincipalLeg1.Currency, Currency, db, unique);
                leg1RedemptionPrincipalConverter.SetConversionDirection(RedemptionPrincipalLeg1.Currency, Currency);

                leg2RedemptionPrincipalConverter = IndexFactory.GetFXConverter(RedemptionPrincipalLeg2.Currency, Currency, db, unique);
                leg2RedemptionPrincipalConverter.SetConversionDirection(RedemptionPrincipalLeg2.Currency, Currency);
            }

        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            DiscreteBarrier.SetMarketData(date, db);

            if (isTARN)
            {
                // Reset to zero first so repeated market-data calls do not accumulate; the loop
                // has no IsPaid check, so paid and unpaid fixed flows both count. Example: sign
                // +1, fixing 0.05, notional 1,000,000 and an accrual year fraction of 0.5 add
                // 25,000.
                tarnSum = 0;
                foreach (CashFlow cf in leg1.CashFlows())
                {
                    if (cf.IsFixed())
                        tarnSum += (cf.Sign() * cf.FixingValue() * cf.Notional * leg1.Scheduler().DayCount.YearFraction(cf.AccStart, cf.AccEnd));
                }
            }
        }

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            Index indexForBarrier = DiscreteBarrier.Index();
            if (indexForBarrier != null) { indexForBarrier.Calibrate(date); }
        }

        /// <summary>
        /// Throws instead of returning zero, so callers can tell a non-TARN product from a TARN
        /// with nothing accrued yet.
        /// </summary>
        public double TARNSum() // debugging only
        {
            if (isTARN) { return tarnSum; }
            else throw new Exception("TARN sum requested for non-TARN product");
        }

        /// <summary>
        /// Stops at the first included TARN entry; an empty schedule or one with no included
        /// entries leaves isTARN false and leg1 unchanged.
        /// </summary>
        private void CheckNeedForPastFixings()
        {
            bool fixingsRequired = false;
            foreach (TARNMonitoring mon in TargetRedemption.TARNSchedule)
            {
                if (mon.Include == true) { fixingsRequired = true; isTARN = true; break; }
            }
            if (fixingsRequired) { leg1.SetCalculatePastFixings(true); }// this is just for debugging
        }

        /// <summary>
        /// Only stored here and read back through GetOutputBoundaries.
        /// </summary>
        public void SetOutputBoundaries(bool outputOrNot) { outputBoundaries = outputOrNot; }

        public bool GetOutputBoundaries() { return outputBoundaries; }

        public FXConverter Leg1RedemptionFXConverter() { return leg1RedemptionPrincipalConverter; }
        public FXConverter Leg2RedemptionFXConverter() { return leg2RedemptionPrincipalConverter; }
    }

    /// <summary>
    /// Swap.Set calls SetLeg1 and SetLeg2, so the digital leg becomes leg1 and the funding leg
    /// leg2.
    /// </summary>
    public class DigitalFXSwap : ExoticSwap
    {
        public DigitalLeg StructuringLeg { get; set; }
        public FundingLeg FundingLeg { get; set; }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Digital FX swaps";
            // The Monte Carlo list holds seven FX-only names and six hybrid Hull-White names; the
            // one analytic entry is BlackSurface.
            MonteCarloModels = new string[] {
                    "BlackFX", "DDFX", "CEVFX", "DupireFX", "HestonFX", "SABRFX", "MertonFX", //Internal FX Models
                    "BlackHW", "DDHW", "CEVHW", "HybridDupire", "HybridHeston", "MertonHW" //Hull-White Models      
                                            };

            AnalyticModels = new string[] { "BlackSurface" };
        }

        protected override Leg SetLeg1() { return StructuringLeg; }

        protected override Leg SetLeg2() { return FundingLeg; }
    }

    public class PRDCSwap : ExoticSwap
    {
        public PRDCLeg StructuringLeg { get; set; }
        public FundingLeg FundingLeg { get; set; }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "PRDC swaps";
            // Same model names as DigitalFXSwap plus GenericFX in the FX group.
            MonteCarloModels = new string[] {
                "BlackFX", "DDFX", "CEVFX", "DupireFX", "HestonFX", "SABRFX", "MertonFX", "GenericFX", //Internal FX Models
                                                    "BlackHW", "DDHW", "CEVHW", "HybridDupire", "HybridHeston", "MertonHW" //Hull-White Models
                                                };

            AnalyticModels = new string[] { "BlackSurface" };
        }

        protected override Leg SetLeg1() { return StructuringLeg; }

        protected override Leg SetLeg2() { return FundingLeg; }
    }

    /// <summary>
    /// The structuring leg is a plain FixLeg, and no analytic models are listed, only Monte Carlo
    /// and PDE ones.
    /// </summary>
    public class BermudanSwap : ExoticSwap
    {
        public FixLeg StructuringLeg { get; set; }
        public FundingLeg FundingLeg { get; set; }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Bermudan swaps";
            MonteCarloModels = new string[] { "HullWhite", "CIR", "BGM" };
            PDEModels = new string[] { "HullWhite" };
        }

        protected override Leg SetLeg1() { return StructuringLeg; }

        protected override Leg SetLeg2() { return FundingLeg; }
    }

    public class CMSChooserSwap : ExoticSwap
    {
        public ChooserLeg StructuringLeg { get; set; }
        public FundingLeg FundingLeg { get; set; }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "CMS Chooser swaps";

            MonteCarloModels = new string[] { "HullWhite", "CIR", "BGM" };
            PDEModels = new string[] { "HullWhite" };

        }

        protected override Leg SetLeg1() { return StructuringLeg; }

        protected override Leg SetLeg2() { return FundingLeg; }
    }

    /// <summary>
    /// The only swap here that lists replication models, alongside analytic, Monte Carlo and PDE
    /// ones.
    /// </summary>
    public class PowerCMSSwap : ExoticSwap
    {
        public PowerLeg StructuringLeg { get; set; }
        public FundingLeg FundingLeg { get; set; }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Power CMS swaps";
            AnalyticModels = new string[] { "HullWhite", "BlackSwaption" };
            MonteCarloModels = new string[] { "HullWhite", "CIR", "BGM" };
            PDEModels = new string[] { "HullWhite" };
            ReplicationModels = new string[] { "HullWhite", "BlackSwaption" };
        }

        protected override Leg SetLeg1() { return StructuringLeg; }

        protected override Leg SetLeg2() { return FundingLeg; }
    }

    public class PowerLiborSwap : ExoticSwap
    {
        public PowerLeg StructuringLeg { get; set; }
        public FundingLeg FundingLeg { get; set; }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Power Libor swaps";
            MonteCarloModels = new string[] { "HullWhite", "CIR", "BGM" };
            PDEModels = new string[] { "HullWhite" };
            AnalyticModels = new string[] { "BlackSurface" };
        }

        protected override Leg SetLeg1() { return StructuringLeg; }

        protected override Leg SetLeg2() { return FundingLeg; }
    }
}
