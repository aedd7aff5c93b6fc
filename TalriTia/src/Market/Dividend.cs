using System;
using System.Linq;
using TalriTia.Market.Quotes;

namespace TalriTia.Market
{
    /// <summary> 
    /// Base dividend model description. Used to provide the interface that all dividend models 
    /// should have in order to interact with pricing model framework. Derived classes will
    /// specify on construction: (i) a discrete dividend schedule, (ii) an input repo level.
    /// Dividend models are dual of the FX rate models.
    /// </summary>
    public class Dividend
    {
        /// <summary>
        /// discCurve must be set through SetDiscountCurve, and times through SetTimes, before
        /// Capitalize or ScaleLattice is called.
        /// </summary>
        protected ZeroCurve discCurve;
        protected double timeEpsilon;
        protected double repo;

        Date[] dFix;
        Date[] dPay;

        protected double[] tFix;
        protected double[] tPay;
        protected double[] amount;

        /// <summary> 
        /// Constructor, takes a discrete dividend schedule as input
        /// </summary>
        public Dividend(DividendFlow[] divFlow, double repo_)
        {
            // The three arrays stay aligned with divFlow by position.
            dFix = divFlow.Select(x => x.Announcement).ToArray();
            dPay = divFlow.Select(x => x.Payment).ToArray();
            amount = divFlow.Select(x => x.Value).ToArray();

            // Tolerance in years, used when matching lattice times to fixing times.
            this.timeEpsilon = 1.0e-8;
            this.repo = repo_;
        }

        /// <summary> 
        /// This method is not used for the dual asset number representation
        /// </summary>
        public virtual void ScaleSpot(ref double[] S, double t) { }

        /// <summary> 
        /// This method applies a Lattice adjustment for backward/forward induction in explicit PDEs
        /// </summary>
        public virtual void ScaleLattice(ref double[] V, double t, double[] S, bool backward = true) { }
            
        /// <summary> 
        /// Capitalize all dividend amounts until valuation time
        /// </summary>
        public double Capitalize(double t)
        {
            // Only the first n fixings are summed, so the schedule is taken in fixing order.
            int n = tFix.UpperBound(t, timeEpsilon);

            double sumDiv = 0.0;
            for (int i = 0; i < n; i++)
            {
                var fp = tPay[i];
                // Dividends paid before the valuation date are skipped.
                if (fp > -timeEpsilon)
                {
                    // Each amount is grown from its payment time to t: amount * exp(-repo * (t -
                    // tp)) * P(tp) / P(t). With repo 0, 0.99 / 0.98 turns 1 into 1.0102.
                    var df = Math.Exp(-repo * fp) / discCurve.P(fp);
                    sumDiv += amount[i] / df;
                }
            }

            return (Math.Exp(-repo * t) / discCurve.P(t)) * sumDiv;
        }

        /// <summary> 
        /// Discount curve set method
        /// </summary>
        public void SetDiscountCurve(ZeroCurve discCurve_) { this.discCurve = discCurve_; }

        /// <summary> 
        /// Transform dates into fixing/payment times
        /// </summary>
        public virtual void SetTimes(Date valDate, out double[] tFix_, out double[] tPay_)
        {
            // The returned arrays are the same objects held in the fields.
            int n = dFix.Length;
            tFix = new double[n];
            tPay = new double[n];

            var dayCount = new ModelDayCounter();
            for (int i = 0; i < n; i++)
            {
                tFix[i] = dayCount.YearFraction(valDate, dFix[i]);
                tPay[i] = dayCount.YearFraction(valDate, dPay[i]);
            }

            tFix_ = tFix;
            tPay_ = tPay;
        }
    }

    /// <summary> 
    /// Piecewise dividend model. 
    /// </summary>
    public class PiecewiseDividend : Dividend
    {
        Maths.Interpolations.LinearInterpolation interpolation;

        /// <summary> 
        /// Constructor takes as input a discrete dividend schedule
        /// </summary>
        public PiecewiseDividend(DividendFlow[] divFlow, double repo_)
            : base(divFlow, repo_)
        {
            interpolation = new Maths.Interpolations.LinearInterpolation(timeEpsilon);
        }

        /// <summary> 
        /// This method is used to apply the lattice adjustment for backward/forward induction in explicit PDEs
        /// </summary>
        public override void ScaleLattice(ref double[] V, double t, double[] S, bool backward = true)
        {
            double div;
            // Acts only when t matches a fixing time within timeEpsilon; every other time leaves V
            // untouched.
            if (IsFix(t, out div))
            {
                int n = V.Length;
                double[] Vnew = new double[n];

                if (backward)
                {
                    // Backward step: the value at S is the pre-fixing value at S - div,
                    // interpolated on the S grid.
                    for (int i = 0; i < n; i++)
                        Vnew[i] = interpolation.Interpolate(S[i] - div, S, V);
                }
                else
                {
                    for (int i = 0; i < n; i++)
                    {
                        double s2 = S[i] + div;
                        // Forward step: the value read at S + div is scaled by S / (S + div). For
                        // example, with S 100 and div 2, the value at 102 is multiplied by 100 /
                        // 102.
                        Vnew[i] = interpolation.Interpolate(s2, S, V) * (S[i] / s2);
                    }
                }

                // The new array is written back through ref, so the caller sees the replacement.
                V = Vnew.Copy();
            }
        }

        private bool IsFix(double t, out double div)
        {
            int idx;
            bool isFix = tFix.Contains(t, out idx, timeEpsilon);
            if (isFix)
            {
                div = amount[idx];
                return isFix;
            }
            else
            {
                div = 0;
                return isFix;
            }
        }
    }
}
