/*
 * Prices a cap as the sum of discounted Black caplet values on a schedule built from the
 * calibration date and term, and acts as the root-finding objective for one node of a caplet
 * volatility curve. The constructor fixes discount factors, forwards and root times per cash flow.
 * SetMarket turns a flat quoted vol into the target PV. SetVolatilityCurve attaches the curve that
 * is shared across terms. Value writes a trial vol into slot idx of that curve, reinterpolates a
 * vol for every fixing and returns model PV minus target PV. SetMarket and SetVolatilityCurve must
 * both be called before Value.
 */
using System;
using Maths = TalriTia.Maths;
using Generic = System.Collections.Generic;
using TalriTia.Trades;
using TalriTia.Maths.Functions;
using TalriTia.ClosedForms;
using FuncExt = TalriTia.Maths.Functions;

namespace TalriTia.Market
{
    public class CapFunction : Function
    {
        /// <summary>
        /// Precomputes everything that does not depend on volatility, so each solver call only
        /// reinterpolates vols and reprices.
        /// </summary>
        public CapFunction(int idx_, LiborIndex index, YieldCurve discCurve, Date calibDate, LegScheduler scheduler, Period term)
        {            
            idx = idx_;

            LegSchedule schedule = scheduler.Schedule(calibDate, term);
            fixings = schedule.Fixing;            
            accruals = schedule.Accrual;
            nCashFlows = fixings.Length;            

            dfs = new double[nCashFlows];
            forwards = new double[nCashFlows];
            sqrtYearFracs = new double[nCashFlows];

            for(int c=0;c<nCashFlows;++c)
            {
                dfs[c] = discCurve.P(schedule.Pay[c]);

                Date fixing = fixings[c];
                var dayCount = new ModelDayCounter();
                // Storing the square root of the year fraction lets CapPV form the total standard
                // deviation as vol times this value.
                sqrtYearFracs[c] = Math.Sqrt(dayCount.YearFraction(calibDate, fixing));

                forwards[c] = index.Forward(fixing);
            }
        }

        public override double Value(double x)
        {
            // This overwrites the shared curve on every call, so the slot keeps the last trial
            // value until the caller inserts the solved vol.
            volCurve.Insert(idx, x);
            double[] vols = new double[nCashFlows];
            for (int i = 0; i < nCashFlows; ++i)
                vols[i] = volCurve.Interpolate(fixings[i]);

            return CapPV(vols) - mktPV;
        }

        public double CapPV(double vol)
        {
            // A flat vol on every caplet is how a quoted cap vol is turned into a price.
            double[] vols = new double[nCashFlows].Set(vol);
            return CapPV(vols);
        }

        private double CapPV(double[] vols)
        {
            double pv = 0.0;
            // The third argument to Black is the total standard deviation to fixing, and each
            // caplet is scaled by its accrual fraction.
            for (int c = 0; c < nCashFlows; ++c)
                pv += dfs[c] * BlackFormula.Price(forwards[c], strike, vols[c] * sqrtYearFracs[c], true) * accruals[c];

            return pv;
        }

        public void SetMarket(double strike_, double mktIV)
        {
            // Strike is assigned first because CapPV reads it when computing the target PV.
            strike = strike_;
            mktPV = CapPV(mktIV);
        }

        public void SetVolatilityCurve(LiborVolatilityCurve volCurve_)
        {
            volCurve = volCurve_;
        }

        public Date LastExpiry()
        {
            return fixings.Back();
        }

        public Date[] Fixings()
        {
            return fixings;
        }

        LiborVolatilityCurve volCurve;
        int idx;
        int nCashFlows;
        double strike;
        double mktPV;
        Date[] fixings;
        double[] dfs;
        double[] accruals;
        double[] forwards;
        double[] sqrtYearFracs;
    }
}
