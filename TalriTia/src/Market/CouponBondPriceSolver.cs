/*
 * Turns a coupon bond price quote into the discount factor of the bond's final payment, so the
 * iterative bootstrap can treat the bond as one pillar at its maturity. The constructor keeps only
 * flows paid after the curve date and precomputes the coupon and accrued interest. SetCurvePillars
 * then records which payment dates coincide with pillar dates, and SetTrialCurve must supply a
 * curve before Solve, which discounts the intermediate coupons and solves the price equation for
 * the last flow.
 */
namespace TalriTia.Market
{
    using System;
    using System.Collections.Generic;
    using TalriTia.Market.Quotes;
    using TalriTia.ClosedForms;

    /// <summary>Coupon bond solver.</summary>
    public class CouponBondPriceSolver: QuoteSolver
    {
        /// <summary>
        /// Set by SetTrialCurve on each bootstrap pass; Solve reads coupon dates from it when they
        /// are not pillars.
        /// </summary>
        private PillarZeroCurve discCurve;      // trial discount curve

        /// <summary>schedule</summary>
        private int numberCashFlows;
        private Date[] accS, accE, pay;         // dates
        private double[] acc;                   // accrual fractions

        /// <summary>precomputed pillar indicators and indices in schedules</summary>
        private bool[] isAccSPillar;
        private bool[] isAccEPillar;
        private bool[] isPayPillar;
        private int[] idxAccSPillar;
        private int[] idxAccEPillar;
        private int[] idxPayPillar;

        /// <summary>coupon</summary>
        private double accrued;
        private double coupon;

        public CouponBondPriceSolver(double q, Date curveDate, CouponBondPrice instrument) : base(q)
        {
            // Rejected because a bond with nothing paid after the curve date has no final flow
            // left to solve for.
            if (curveDate >= instrument.Maturity)
            {
                throw new Exception("Matured bond included in yield curve");
            }

            LegSchedule schedule = instrument.Schedule();

            // We work with the sub-set of schedules for cash flows happening after the curve date
            var accSCollector = new List<Date>();
            var accECollector = new List<Date>();
            var payCollector = new List<Date>();
            var accCollector = new List<double>();

            Date[] cfAccS = schedule.AccrualStart;
            Date[] cfAccE = schedule.AccrualEnd;
            Date[] cfPay = schedule.Pay;
            double[] cfAcc = schedule.Accrual;
            // Keeps a period only when its payment falls strictly after the curve date, so a
            // coupon paid on the curve date itself is dropped.
            for (int i = 0; i < cfPay.Length; i++)
            {
                if (cfPay[i] > curveDate)
                {
                    accSCollector.Add(cfAccS[i]);
                    accECollector.Add(cfAccE[i]);
                    payCollector.Add(cfPay[i]);
                    accCollector.Add(cfAcc[i]);
                }
            }

            // Remaining schedule
            accS = accSCollector.ToArray();
            accE = accECollector.ToArray();
            pay = payCollector.ToArray();
            acc = accCollector.ToArray();
            numberCashFlows = accS.Length;

            // Coupon
            this.coupon = instrument.Coupon / 100;
            // The coupon is taken as a percentage, so 5 becomes 0.05. Accrued is the coupon earned
            // from the start of the first remaining period to the curve date, and Solve adds it to
            // the quote.
            this.accrued = instrument.DayCounter().YearFraction(accS[0], curveDate) * this.coupon;

            // Bond maturity
            this.Pillar = instrument.Maturity;
        }

        /// <summary>It captures whether it's a pillar and at what index.</summary>
        public override void SetCurvePillars(Date[] pillarDate)
        {
            isAccSPillar = new bool[numberCashFlows];
            isAccEPillar = new bool[numberCashFlows];
            isPayPillar = new bool[numberCashFlows];
            idxAccSPillar = new int[numberCashFlows];
            idxAccEPillar = new int[numberCashFlows];
            idxPayPillar = new int[numberCashFlows];

            for (int i = 0; i < numberCashFlows; i++)
            {
                isAccSPillar[i] = pillarDate.Contains(accS[i], out idxAccSPillar[i]);
                // The last flow's flags stay false with index zero because its discount factor is
                // the unknown that Solve returns, never read from the pillar vector.
                if (i < numberCashFlows - 1)
                {
                    isAccEPillar[i] = pillarDate.Contains(accE[i], out idxAccEPillar[i]);
                    isPayPillar[i] = pillarDate.Contains(pay[i], out idxPayPillar[i]);
                }
                else
                {
                    isAccEPillar[i] = false;
                    idxAccEPillar[i] = 0;
                    isPayPillar[i] = false;
                    idxPayPillar[i] = 0;
                }
            }
        }

        /// <summary>We solve based a field captured by the calibrating index.</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        public override double Solve(double[] pillarDF)
        {
            // Summing all coupon flows
            double sigc = 0.0;
            // Every flow but the last contributes a coupon discounted at its pay date, taken from
            // pillarDF when that date is a pillar and from the trial curve otherwise.
            for (int i = 0; i < numberCashFlows - 1; i++)
            {
                double dfc = Bootstrapper.PickDiscountFactor(this.pay[i],
                                                   this.discCurve,
                                                   pillarDF,
                                                   this.isPayPillar[i],
                                                   this.idxPayPillar[i]);

                sigc += dfc * acc[i] * this.coupon;
            }

            // Solves quote + accrued = sigc + df_n * (1 + acc_n * coupon) for df_n, the last flow
            // paying coupon plus unit principal; e.g. quote 0.99, accrued 0.01, sigc 0.04, final
            // accrual 0.5 and coupon 0.05 give 0.96 / 1.025 ≈ 0.9366.
            return (this.quote + this.accrued - sigc) / (1.0 + acc.Back() * this.coupon);
        }

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        override public void SetTrialCurve(PillarZeroCurve trialCurve)
        {
            this.discCurve = trialCurve;
        }
    }
}
