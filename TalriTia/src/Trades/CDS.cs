/*REMARKS: Credit Derivatives are derivatives written on underlying credit events.
 * Nowadays (after Dodd-Frank/Basel III regulations), most of default contracts
 * are written with Credit Default Swaps on top, which basically swaps a spread
 * on time for an expected recovery rate in the future, when a possible event
 * of default occurs. This time of default is represented by a discrete random variable
 * which assumes only one value (the actual default time) in [0, +infinity).
 * ALGORITHM IS STAND-ALONE. MORE INFO AT: http://www.cdolibrary.net/pdfs/ISDACDS.pdf
 */

using System;
using System.Linq;
using TalriTia.Valuation.CDS;
using TalriTia.Market;

namespace TalriTia.Trades
{
    /// <summary>
    /// One fee leg. The protection side is valued on the same live cash flows, with loss given by
    /// RecoveryRate.
    /// </summary>
    public class CDS : Trade
    {
        public string DiscCurveID { get; set; }
        public string CreditCurveID { get; set; }
		public double RecoveryRate { get; set; }
        public CDSLeg Leg { get; set; }

        private double accrued;
        private CDSCalculator calculator;
        private YieldCurve credCurve;
        
        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            discCurve = YieldCurveFactory.Get(DiscCurveID, db, unique);
            Leg.Set(Currency, db, unique);
            credCurve = YieldCurveFactory.Get(CreditCurveID, db, unique);
            SetCalculator();
        }

        /// <summary>
        /// Builds the trade without a database, fixed to ISDACDS and Analytic, so the calculator is
        /// always CDSCalculator.
        /// </summary>
        public void SetForCalibration(YieldCurve discCurve_, YieldCurve credCurve_, CDSLeg cdsLeg_)
        {
            model = new ISDACDS() { Type = "ISDACDS" };
            method = new Valuation.Analytic() { Type = "Analytic" };

            discCurve = discCurve_;
            Leg = cdsLeg_;
            credCurve = credCurve_;

            SetCalculator();
        }

        public double CalculateForCalibration(Date pricingDate, Date settlDate)
        {
            calculator.Calculate(this, pricingDate, settlDate, Accrued());
            // Clean is filled only when GetCalculateAll() is true, so that flag must be on for
            // this call.
            return (double)calculator.PricingReport().UnderlyingTotals[0].Clean;
        }

        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "CDS";
            AnalyticModels = new string[] { "ISDACDS" };
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            Leg.SetMarketData(date, db);
            credCurve.SetMarketData(date, db);
        }

        protected override void CalculateOnly(Date pricingDate, Date settlDate)
        {
            Leg.TimeCashFlows(pricingDate, settlDate);
            // Accrued is measured at pricingDate, not settlDate, and must be computed before the
            // calculator uses it.
            CalculateAccrued(pricingDate);
            calculator.Calculate(this, pricingDate, settlDate, Accrued());
            pricingReport = calculator.PricingReport();
        }

        /// <summary>
        /// Sums accrual on unpaid fixed flows whose accrual has started, counting the pricing day
        /// itself (date + 1). Example: coupon 0.01, notional 10,000,000 and year fraction 31/360
        /// give about 8,611.
        /// </summary>
        public void CalculateAccrued(Date date)
        {
            CashFlow[] cfs = Leg.CashFlows();
            int N = cfs.Length;
            accrued = 0;
            double sign = Leg.Sign();
            for (int t = 0; t < N; t++)
            {
                CashFlow cf = cfs[t];
                if (!cf.IsPaid() && cf.IsFixed())
                {
                    double cashflow = sign * cf.FixingValue() * cf.Notional;
                    double yf = 0;
                    if (date>cf.AccStart) yf = Leg.Scheduler().DayCount.YearFraction(cf.AccStart, date + 1); // Assume Accrual from Start to pricing date. 31-Aug-2010 is a Friday
                    accrued += cashflow * yf;
                }
            }
        }

        protected override void Calibrate(Date date)
        {
            base.Calibrate(date);
            Leg.Calibrate(date);
            credCurve.Calibrate(date);
        }

        private void SetCalculator()
        {
            string modelType = model.Type;
            string methodType = method.Type;
            calculator = null;

            if (methodType == "Analytic")
            {
                // GenericCDS is accepted here even though AnalyticModels lists only ISDACDS.
                if (modelType == "ISDACDS" || modelType == "GenericCDS") { calculator = new CDSCalculator(); }
                else throw new NotImplementedException("Model not supported");
                return;
            }
            throw new NotImplementedException("Model/method not supported");
        }

        public YieldCurve CreditCurve() { return credCurve; }

        public void SetCreditCurve(CreditCurve credCurve_) { credCurve = credCurve_; }
        public double Accrued() { return accrued; }
    }

    public class CDSPricingReport : PricingReport
    {        
        public CDSPricingReport()
        {
            UnderlyingTotals = new TotalPV[] { new TotalPV { Name = "Net" }, new TotalPV { Name = "Premium" } };
        }
        public TotalPV[] UnderlyingTotals { get; set; }
        public CashFlowReport[] UnderlyingLeg1CashFlows { get; set; }
        public CashFlowReport[] UnderlyingLeg2CashFlows { get; set; }
    }
    
    public class CDSLeg : FixLeg
    {
        public override void Set(string tradeCcy, DataBase db, bool unique)
        {
            base.Set(tradeCcy, db, unique);
            if (!(Scheduler() is IMMLegScheduler)) throw new Exception("Wrong scheduler type in CDS");
        }

        protected override double HistoricalFixings(int idx, DataBase db, out double[] indexValues)
        {
            CashFlow cf = CashFlowList[idx];
            indexValues = new double[1];
            for (int i = 0; i < 1; i++) indexValues[i] = 0;
            // Coupons are stored in bps, so 100 becomes 0.01. indexValues is a single zero.
            return CashFlowList[idx].Coupon / 10000; //there are hardcoded definitions into ISDACDS that uses coupons in bps
        }
        public void SetCashFlows(CashFlow[] cfs) { cashFlows = cfs; }
        public void SetScheduler(LegScheduler scheduler_) { scheduler = scheduler_; }
	}

    //A Credit Default Swap gives a owner the right to pay a fixed amount of money
    //periodically, getting in change some compensation by the seller of not paying
    //the swap contract in the case of a credit event 
    public class CDSCalculator
    {
        CDSPricingReport pricingReport;
        public void Calculate(CDS cds, Date pricingDate, Date settlDate, double accrued)
        {
            CDSModel model = (CDSModel)cds.Model(); //dynamically checked before at Trade.SetCalculator(). Static assumption here.
            CDSLeg feeLeg = cds.Leg;  //Hardcoded ISO

            // Only unpaid flows are valued, and each must be a FixCashFlow or the cast throws.
            FixCashFlow[] liveCashFlows = feeLeg.CashFlows().Where(x=>!x.IsPaid()).Cast<FixCashFlow>().ToArray();
            int N = liveCashFlows.Length;

            YieldCurve discCurve = cds.DiscountCurve();
            YieldCurve credCurve = cds.CreditCurve();

            // CDSLeg.Set throws for any other scheduler type.
            IMMLegScheduler immScheduler = (IMMLegScheduler)cds.Leg.Scheduler();
            DefaultPayment mode = StringToDefaultPayment(immScheduler.Mode);
            bool bAccruedOnMat = immScheduler.AccruedOnMaturity; // if set to true, add accrued on Maturity if company defaulted in between coupon dates.
            // Curves are handed to the model before the D1 to D4 calls below.
            model.SetCurves(discCurve, credCurve, pricingDate);

            /* 1. PremiumLeg in BASE currency */
            double[] PV1 = PremiumPVs(pricingDate, settlDate, liveCashFlows, model, mode, bAccruedOnMat);

            /* 2. Protection Leg in BASE currency */
            double[] PV2 = ProtectionPVs(pricingDate, settlDate, liveCashFlows, cds.RecoveryRate / 100, model);

            int[] s = new int[N];
            double pvUSDprem = 0, pvUSDDef = 0;
            for (int t = 0; t < N; t++)
            {
                s[t] = liveCashFlows[t].Pay.serialNumber();
                pvUSDprem += PV1[t];
                pvUSDDef += PV2[t];
            }

            pricingReport = new CDSPricingReport();
            // Net PV is premium plus protection. The protection PVs carry the opposite sign to the
            // flows.
            double PV = pvUSDprem + pvUSDDef;
            pricingReport.PV = PV;

            if (cds.GetCalculateAll())
            {
                pricingReport.UnderlyingTotals[0].Dirty = PV;
                // Both totals subtract the same fee-leg accrued.
                pricingReport.UnderlyingTotals[0].Clean = PV - accrued;
                pricingReport.UnderlyingTotals[0].Accrued = accrued;
                pricingReport.UnderlyingTotals[1].Dirty = pvUSDprem;
                pricingReport.UnderlyingTotals[1].Clean = pvUSDprem - accrued;
                pricingReport.UnderlyingTotals[1].Accrued = accrued;

                pricingReport.UnderlyingLeg1CashFlows = pricingReport.ReportFutureCashFlows(pricingDate, cds.Leg, PV1.ToObject(), false);
                pricingReport.UnderlyingLeg2CashFlows = pricingReport.ReportFutureCashFlows(pricingDate, cds.Leg, PV2.ToObject(), false);

                // Needs at least one unpaid flow.
                Date expiryDate = liveCashFlows.Back().Pay;
                pricingReport.Maturity = expiryDate;
                pricingReport.TimeToMaturity = new ModelDayCounter().YearFraction(pricingDate, expiryDate);
                pricingReport.ExpectedMaturity = expiryDate;
                pricingReport.TimeToExpectedMaturity = pricingReport.TimeToMaturity;
                pricingReport.EarlyRedemptionProbability = 0.0;
            }
        }

        /*
         * PREMIUM LEG in USD: PVs of the coupon CashFlows (time granularity per pay date)
         */

        double[] PremiumPVs(Date pricingDate, Date settlDate, FixCashFlow[] cashFlows, CDSModel model, DefaultPayment defaultPayment, bool bAccruedOnMat)
        {
            int N = cashFlows.Length;
            double[] PV = new double[N];
            for (int t = 0; t < N; t++)
            {
                // First and last are counted among live flows only, not the full schedule.
                bool isLastCoupon = t == N-1;
                bool isFirstCoupon = t == 0;
                FixCashFlow cf = cashFlows[t];
                
                double sumd1i = model.D1(pricingDate, settlDate, cf, isLastCoupon, bAccruedOnMat);
                // OnDefaultDate adds D3 and EndOfPeriod adds D4; any other mode keeps D1 alone.
                switch (defaultPayment)
			    {
                    case DefaultPayment.OnDefaultDate:
                        sumd1i += model.D3(pricingDate, settlDate, cf, isFirstCoupon, isLastCoupon); break;
                    case DefaultPayment.EndOfPeriod:
                        sumd1i += model.D4(pricingDate, settlDate, cf, isLastCoupon); break;
                    default: break;
			    }
                              
                PV[t] = sumd1i * cf.Notional * cf.Sign(); // PV sign is the same as of the cash flow
            }
            return PV;
        }

        /*
         * PROTECTION LEG in USD: PV of the possibility of a credit event
         */

        double[] ProtectionPVs(Date valDate, Date settleDate, FixCashFlow[] cashFlows, double recoveryRate, CDSModel model)
        {
            int N = cashFlows.Length;
            double[] PV = new double[N];
            double lgd = 1 - recoveryRate; // This is the ISDA definition and should be stipulated in the contract. This is not part of the swap contract and can be changed.
            for (int t = 0; t < N; t++)
            {
                bool isLastCoupon = t == N - 1;
                bool isFirstCoupon = t == 0;
                FixCashFlow cf = cashFlows[t];
                double sumd2i = model.D2(valDate, settleDate, cf, isFirstCoupon, isLastCoupon);
                PV[t] = -lgd * sumd2i * cf.Notional * cf.Sign(); // PV sign is the same as of the cash flow (minus LGD factor)
            }
            return PV;
        }

        public CDSPricingReport PricingReport() { return pricingReport; }

        public DefaultPayment StringToDefaultPayment(string mode)
        {
            DefaultPayment paymentMode;
            // Case-insensitive. Any other string throws, and a null mode fails at ToUpper.
            switch (mode.ToUpper())
            {
                case "ONDEFAULTDATE": { paymentMode = DefaultPayment.OnDefaultDate; break; }
                case "ENDOFPERIOD": { paymentMode = DefaultPayment.EndOfPeriod; break; }
                default: { throw new Exception("Invalid default payment mode"); }
            }
            return paymentMode;
        }
    }
}
