/*
 * Sets up a one-factor Hull-White short-rate model and supplies what the pricing engines need from
 * it. The volatility comes either from fixed percent pillars in Set or from HWCalibration in
 * Calibrate. SetDiscretizer then turns it into an HW1FProcess. Objects built by SetIndex and
 * SetSwaption read the volatility through Volatility(), so they must be created after Set or
 * Calibrate. SpotGrid and ReducePDE1F provide the finite-difference grid and the coefficients for
 * each step.
 */
using TalriTia.Maths.Distributions;
using TalriTia.Market;
using TalriTia.Trades;
using TalriTia.Processes;
using System;
using System.Linq;
using Math = System.Math;

namespace TalriTia.Valuation {

    public class HullWhite : ShortRate1FModel {
        //data members
        HWVolatility modelVol;
        HWCalibration calibrator;

        public HWCalibrationConfiguration Calibrator { get; set; }
        public HWPillar[] Parameters { get; set; }

        //methods
        public override void Set (DataBase db, bool unique) {
            base.Set(db, unique);
            if (!CalibrateModel) {
                // Pillar mean reversions and volatilities are given in percent and divided by 100
                // below; the times are used as given.
                double[] times = Parameters.Select(x => x.T).ToArray();
                double[] meanReversions = Parameters.Select(x => x.A).ToArray();
                double[] volatilities = Parameters.Select(x => x.S).ToArray();
                for (int i = 0; i < meanReversions.Length; i++) {
                    meanReversions[i] /= 100;
                    volatilities[i] /= 100;
                }
                HWVolatilityTT vol = new HWVolatilityTT(times);
                vol.SetMeanReversion(meanReversions);
                vol.SetVolatility(volatilities);
                modelVol = vol;
                SetDiscretizer(modelVol);
            }
        }

        public override void Calibrate (Date date) {
            if (CalibrateModel && NeedsCalibration(date)) {
                calibrator = new HWCalibration(swaptionCube, Calibrator);
                modelVol = calibrator.Calibrate(date, calculateAll);
                SetDiscretizer(modelVol);
                calibrationIdx++;
            }
        }

        /// <summary>
        /// The report is written only if a calibration has run and produced one.
        /// </summary>
        public override void PublishCalibrationReport (string xmlFile) {
            if (calibrator != null) {
                HWCalibrationReport report = calibrator.Report();
                if (report != null)
                    XmlManager.Serialize<HWCalibrationReport>(xmlFile, report);
            }
        }

        public HWCalibrationReport CalibrationReport () {
            return calibrator.Report();
        }

        public override ModelIndex SetIndex (
            Index index, Date fixing, Date valDate, int stateRank = 0) {

            switch (index.Type) {
            case "Libor":
                return new HWLibor(index, fixing, valDate, this, stateRank);
            case "CMS":
                return new HWCMSIndex(index, fixing, valDate, this, stateRank);
            case "CMSSpread":
                return new HWCMSSpread(index, fixing, valDate, this, stateRank);
            default:
                throw new Exception(index.Type + " index not supported in chosen model: " + Type);
            }
        }

        public override ModelPayoff SetSwaption (
            BermudanSwaption swaption, Date optionDate, Date valDate) {
            return new HWSwaption(swaption, optionDate, valDate, this);
        }

        public override double[] SpotGrid (double tMax, int nx, double lwPercentile, double upPercentile, out double dx) {
            // The standard deviation of the state at tMax is E(tMax) times the square root of the
            // rate variance from 0 to tMax.
            double stdDev = modelVol.E(tMax) * Math.Sqrt(modelVol.VarRate(0, tMax));
            double[] grid = new double[nx + 1];
            int half = nx / 2;

            Distribution normal = new NormalDistribution();
            // The width between the normal quantiles of the two percentiles, in state units, is
            // split into nx steps; percentiles 0.001 and 0.999 span about 6.18 standard
            // deviations.
            dx = stdDev * (normal.CumulativeInverse(upPercentile) - normal.CumulativeInverse(lwPercentile)) / nx;

            // The grid is centred on 0 with nx+1 points: nx=100 gives -50dx to +50dx, while an odd
            // nx=101 gives -50dx to +51dx.
            grid[0] = -half * dx;
            for (int i = 1; i < nx + 1; i++) {
                grid[i] = grid[i - 1] + dx;
            }
            return grid;
        }

        public override void ReducePDE1F (ref double[] newV, double[] oldV, double[] x,
            double ts, double te, double detDisc, PDEScheme1F scheme, int ranIdx) {
            double dt = te - ts;
            double eStart = modelVol.E(ts);
            double eEnd = modelVol.E(te);
            double convexityStart = modelVol.Convexity(ts);
            double convexityEnd = modelVol.Convexity(te);
            // Trapezoid rule over [ts,te]: node i gets detDisc plus the integral of convexity +
            // x/E, the same state-to-rate mapping the Hull-White index classes use.
            double rateLevel = detDisc + 0.5 * (convexityStart + convexityEnd) * dt;
            double rateSlope = 0.5 * (1 / eStart + 1 / eEnd) * dt;
            // The variance of the state over the step, E(te)^2 times the rate variance from ts to
            // te, is split equally into the lower and upper diffusion coefficients at every node.
            double variance = Math.Pow(eEnd, 2) * modelVol.VarRate(ts, te);

            int size = scheme.Size();
            double[] diffusionLw = ArrayExtension.Set(new double[size + 1], 0.5 * variance);
            double[] diffusionUp = ArrayExtension.Copy(diffusionLw);
            double[] rates = new double[size + 1];
            for (int i = 0; i < size + 1; i++) {
                rates[i] = rateLevel + rateSlope * x[i];
            }
            scheme.Evolve(ref newV, oldV, diffusionLw, diffusionUp, rates, ranIdx);
        }

        private void SetDiscretizer (HWVolatility modelVol) {
            thisProcess = new HW1FProcess(modelVol);
            process = thisProcess;
        }

        public HWVolatility Volatility () {
            return modelVol;
        }
    }
}
