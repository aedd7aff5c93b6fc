/*
 * Builds a curve from several source curves. Pillars are placed every Interval from the curve date
 * up to LastPillar. For each period between consecutive pillars, the simple forward rate of every
 * source is computed. The maximum of these is kept when OptionSide is "POSTER" in any letter case,
 * and the minimum otherwise. Discount factors are then chained from those forwards. Calibrate
 * rebuilds the zero curve only when at least one source curve reports a recalibration.
 */
using System;
using System.Collections.Generic;

using TalriTia.Market.Quotes;

namespace TalriTia.Market {
    public class CTDCurve : YieldCurve {
        private YieldCurve[] sourceCurves;
        private int[] sourceIdxs;
        private int nSources;
        /// <summary>
        /// Pillar dates are rolled with ModifiedFollowing on the calendars built in Set; year
        /// fractions come from the model day counter.
        /// </summary>
        private BusinessDayConvention bsd = new BusinessDayConvention("ModifiedFollowing");
        private DayCounter dayCount = new ModelDayCounter();
        private Calendar cdr;
        private bool posterHasOption;
        public Period Interval { get; set; }
        public Period LastPillar { get; set; }
        public string OptionSide { get; set; }
        public Calendars Calendars { get; set; }
        public string[] SourceCurves { get; set; }

        public override void Set(DataBase db, bool unique) {
            cdr = new Calendar(Calendars.ToList());
            posterHasOption = (OptionSide.ToUpper() == "POSTER") ? true : false;
            // Interval must be strictly shorter than LastPillar, or Set throws.
            if (Interval >= LastPillar) {
                throw new Exception("The CTD estimation interval should be smaller than the last point of the curve \n");
            }
            nSources = SourceCurves.Length;
            sourceCurves = new YieldCurve[nSources];
            sourceIdxs = new int[nSources];
            for (int i = 0; i < nSources; i++) {
                sourceCurves[i] = YieldCurveFactory.Get(SourceCurves[i], db, unique);
            }
            ResetCalibration();
        }

        public override void ResetCalibration() {
            base.ResetCalibration();
            for (int i = 0; i < nSources; i++) {
                sourceIdxs[i] = -1;
            }
        }

        public override void SetMarketData(Date date, DataBase db) {
            for (int i = 0; i < nSources; i++) {
                sourceCurves[i].SetMarketData(date, db);
            }
        }

        protected override bool NeedsCalibration(Date date) {
            bool recalibrated;
            for (int i = 0; i < nSources; i++) {
                sourceCurves[i].Calibrate(date);
            }
            recalibrated = false;
            // A source's stored index is updated only when that source reports a change.
            for (int i = 0; i < nSources; i++) {
                if (sourceCurves[i].IsRecalibrated(sourceIdxs[i])) {
                    recalibrated = true;
                    sourceIdxs[i] = sourceCurves[i].CalibrationIdx();
                }
            }

            return recalibrated;
        }

        public override void Calibrate(Date curveDate) {
            if (NeedsCalibration(curveDate)) {
                Optimize(curveDate, out pillarDates, out pillarDiscounts);
                zeroCurve = PillarZeroCurveFactory.Get(pillarDates, pillarDiscounts, curveDate, InterpolationType);
                calibrationIdx++;
            }
        }

        private void Optimize(Date curveDate, out Date[] pillarDates, out double[] df) {
            List<Date> dts = new List<Date>();
            // For example, an Interval of 3M and a LastPillar of 12M give pillars at 3M, 6M, 9M
            // and 12M, each advanced from the curve date rather than from the previous pillar.
            for (Period dt = Interval; dt <= LastPillar; dt += Interval) {
                dts.Add(cdr.Advance(curveDate, dt, bsd, false));
            }
            pillarDates = dts.ToArray();
            int nPillars = pillarDates.Length;
            // ( P_{i-1} / P_i - 1 ) / (T_i - T_{i-1}) = max ( P_{i-1}/P_{i}^j ) / T_i - T_{i-1} ) - 1
            // mark forward rate = (p_left / P_right - 1 ) / T_i fwd. i-1 , i
            double[] fwd = new double[nPillars];
            double[] dtSource = new double[nPillars];
            for (int j = 0; j < nPillars; j++) {
                // Starts at minus or plus infinity so that the first source's rate always replaces
                // it.
                double optRate = posterHasOption ? Double.NegativeInfinity : Double.PositiveInfinity;
                Date lDt = (j == 0) ? curveDate : pillarDates[j - 1]; // start time
                Date rDt = pillarDates[j];
                double dtSlice = dayCount.YearFraction(lDt, rDt);
                for (int i = 0; i < nSources; i++) {
                    // Simple forward rate over the slice. With P(l)=1, P(r)=0.99 and dtSlice=0.25,
                    // this gives (1/0.99 − 1)/0.25 ≈ 0.0404.
                    double fwdRate = (sourceCurves[i].P(lDt) / sourceCurves[i].P(rDt) - 1.0) / dtSlice;
                    optRate = posterHasOption ? Math.Max(optRate, fwdRate) : Math.Min(optRate, fwdRate);
                }
                dtSource[j] = dtSlice;
                fwd[j] = optRate;
            }

            df = new double[nPillars];
            double last = 1.0;
            for (int j = 0; j < nPillars; j++) {
                // df_j = df_{j−1} / (1 + f_j·dt_j), starting from 1 at the curve date; with f=0.04
                // and dt=0.25 the first value is 1/1.01 ≈ 0.990099.
                df[j] = last / (1.0 + fwd[j] * dtSource[j]);
                last = df[j];
            }
        }
    }
}
