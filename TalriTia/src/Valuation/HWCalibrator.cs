/*
 * Calibrates a Hull-White model with fixed mean reversion to swaption prices, one expiry at a
 * time. HWCalibration builds a time grid from the fitted expiries. For each expiry, Brent finds
 * the single volatility that minimizes HWTarget's weighted relative price error, keeping earlier
 * volatilities fixed. The fitted values are set on an HWVolatilityCT over that grid, and a
 * percent-scaled report is kept for Report(). HWTarget points a shared Jamshidian pricer at each
 * trial volatility before pricing.
 */
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Optimization;
using System;
using System.Collections.Generic;
using Math = System.Math;

namespace TalriTia.Valuation {
    public class HWCalibrationConfiguration : SRCalibrationConfiguration {
        public string ParameterType { get; set; }
        public double FixedMeanReversion { get; set; }
    }

    public class HWCalibrationReport {
        public HWFittedExpiry[] FittedExpiries { get; set; }
    }

    public class HWFittedExpiry : FittedExpiry {
        public double MeanReversion { get; set; }
        public double Volatility { get; set; }
    }

    public class HWCalibration : SR1FCalibration {

        //data members
        private double meanReversion;
        private HWCalibrationReport report;

        //constructors
        public HWCalibration (VolatilityCube swaptionCube_,
            HWCalibrationConfiguration config_) : base(swaptionCube_, config_) {

            // Only swaption calibration with the "FixedAS" parameter type is accepted; any other
            // setting throws here, before market data is touched.
            if (calibrationType.ToUpper() != "SWAPTIONS")
                throw new Exception("Calibration to " + calibrationType + " not supported in Hull-White model");

            string parameterType = config_.ParameterType;
            if (parameterType != "FixedAS")
                throw new Exception("Calibration not supported for parameter type: " + parameterType);

            // The mean reversion is configured in percent, so 3 becomes 0.03.
            meanReversion = config_.FixedMeanReversion / 100;
        }

        public HWVolatility Calibrate (Date mktDate, bool calculateAll) {
            // The cube is calibrated to the date first; its scheduler and curves are read after
            // that.
            swaptionCube.Calibrate(mktDate);

            IRSScheduler scheduler = swaptionCube.Scheduler();
            YieldCurve discountCurve = swaptionCube.SwapDiscountCurve();
            YieldCurve projectionCurve = swaptionCube.SwapProjectionCurve();

            List<double> tenors = new List<double>();
            // The grid starts at time 0 and SetFittedInstruments adds to it. The loop below treats
            // each grid point after the first as one fitted expiry and reads the fitted arrays at
            // the same index.
            tenors.Add(0);
            SetFittedInstruments(mktDate, tenors);
            double[] tGrid = tenors.ToArray();

            HWVolatilityCT volatility = new HWVolatilityCT(tGrid);
            int nGrid = tGrid.Length;
            double a = meanReversion;
            volatility.SetMeanReversion(a);

            HWJamshidianCalculator pricer = new HWJamshidianCalculator();
            pricer.SetConfiguration(scheduler, discountCurve, projectionCurve, true);
            pricer.SetInitialValues(mktDate, fittedExpiries, fittedMaturities);

            // sGrid collects the fitted volatilities in order; entries not yet fitted stay 0.
            double[] sGrid = new double[nGrid];
            int maxEvaluations = 1000;
            double tolerance = 0.0001;
            double lowBound = 0;
            double topBound = 0.04;
            int maxIterations = 1000;
            double initialSigma = 0.01;
            // Brent searches one volatility in [0, 0.04] starting from 0.01, with tolerance 0.0001
            // and at most 1000 iterations or evaluations. The range constraint repeats the same
            // bounds.
            Brent optimizer = new Brent(maxIterations, maxEvaluations, lowBound, topBound, tolerance);
            optimizer.SetInitialPoint(ArrayExtension.Set(new double[1], initialSigma));
            Constraint c = new RangeConstraint(ArrayExtension.Set(new double[1], lowBound), ArrayExtension.Set(new double[1], topBound), true);

            report = new HWCalibrationReport();
            report.FittedExpiries = new HWFittedExpiry[nGrid - 1];

            for (int i = 0; i < nGrid - 1; i++) {
                Date expiry = fittedExpiries[i];
                Date[] maturities = fittedMaturities[i];
                double[] strikes = fittedStrikes[i];
                double[] mktIVs = fittedVols[i];
                double[] mktPrices = fittedPrices[i];
                // All options of one expiry are weighted equally.
                double[] weights = ArrayExtension.Set(new double[mktPrices.Length], 1.0);
                // The target copies sGrid now, so it sees the volatilities already fitted for
                // earlier expiries and varies only entry i. Writing sigma into sGrid afterwards is
                // what the next target picks up.
                HWTarget target = new HWTarget(pricer, tGrid, a, sGrid, i, mktDate, expiry,
                    maturities, strikes, mktPrices, weights, fittedAnnuities[i]);
                Fitness fit = new Fitness(target, c, false);
                Point point = optimizer.Minimize(fit);

                double sigma = point.Coordinate[0];
                sGrid[i] = sigma;

                HWFittedExpiry fittedExpiry = new HWFittedExpiry();
                fittedExpiry.Expiry = expiry;
                // Report values are multiplied by 100, so a fitted 0.012 is shown as 1.2.
                fittedExpiry.MeanReversion = a * 100;
                fittedExpiry.Volatility = sigma * 100;
                fittedExpiry.Iterations = fit.Evals;
                fittedExpiry.Fitness = point.Fitness;

                int nFittedOptions = mktPrices.Length;
                fittedExpiry.FittedOptions = new FittedOption[nFittedOptions];
                double[] modelPrices = null;
                object[] modelIVs = null;
                if (calculateAll) {
                    // Repricing at the optimum, with implied volatilities, happens only when
                    // calculateAll is set; otherwise the model fields of each option stay unset.
                    modelPrices = target.ModelPrices(sigma, out modelIVs, true);
                }

                for (int j = 0; j < nFittedOptions; j++) {
                    FittedOption fittedOption = new FittedOption();

                    fittedOption.Maturity = maturities[j];
                    fittedOption.MarketPrice = mktPrices[j] * 100;
                    fittedOption.Strike = strikes[j] * 100;
                    fittedOption.MarketVolatility = mktIVs[j] * 100;

                    if (calculateAll) {
                        fittedOption.ModelPrice = modelPrices[j] * 100;
                        fittedOption.PriceDifference =
                            double.Parse(fittedOption.ModelPrice.ToString()) - fittedOption.MarketPrice;

                        double output;
                        // An implied-volatility entry that holds an error message fails to parse.
                        // TryParse then leaves output at 0, which becomes ModelVolatility, and the
                        // difference is null.
                        if (double.TryParse(modelIVs[j].ToString(), out output)) {
                            fittedOption.ModelVolatility = output * 100;
                            fittedOption.VolatilityDifference =
                                double.Parse(fittedOption.ModelVolatility.ToString()) - fittedOption.MarketVolatility;
                        } else {
                            fittedOption.ModelVolatility = output;
                            fittedOption.VolatilityDifference = null;
                        }
                    }

                    fittedExpiry.FittedOptions[j] = fittedOption;
                }
                report.FittedExpiries[i] = fittedExpiry;
            }

            // The last grid point takes the last fitted volatility: for grid {0,1,2,5}, entries 0
            // to 2 are fitted and entry 3 repeats entry 2. With no fitted expiries, nGrid is 1 and
            // this index is out of range.
            sGrid[nGrid - 1] = sGrid[nGrid - 2];
            volatility.SetVolatility(sGrid);
            return volatility;
        }

        public HWCalibrationReport Report () {
            return report;
        }
    }

    internal class HWTarget : Function {
        private HWJamshidianCalculator calculator;
        private double a;
        private double[] tGrid, sGrid;
        private double[] strikes, mktFwdPremiums, weights;
        private int idx, nTenors;
        private double tExpiry, fwdAnnuity;

        public HWTarget (HWJamshidianCalculator calculator_,
            double[] tGrid_,
            double a_,
            double[] sGrid_,
            int idx_,
            Date mktDate,
            Date expiry,
            Date[] maturities,
            double[] strikes_,
            double[] mktFwdPremiums_,
            double[] weights_,
            double fwdAnnuity_) {
            tGrid = tGrid_;
            a = a_;
            // sGrid is copied, so trial values written by ModelPrices never reach the calibrator's
            // array.
            sGrid = ArrayExtension.Copy(sGrid_);
            idx = idx_;
            strikes = ArrayExtension.Copy(strikes_);
            mktFwdPremiums = ArrayExtension.Copy(mktFwdPremiums_);
            nTenors = mktFwdPremiums.Length;
            weights = ArrayExtension.Copy(weights_);
            calculator = calculator_;
            ModelDayCounter dc = new ModelDayCounter();
            tExpiry = dc.YearFraction(mktDate, expiry);
            fwdAnnuity = fwdAnnuity_;
        }

        //weighted absolute relative difference vs mkt premium
        public override double Value (double x) {
            object[] iV;
            double[] modelPrices = ModelPrices(x, out iV);
            // Example: market premiums 0.010 and 0.020 against model 0.011 and 0.019, with unit
            // weights, give 0.1 + 0.05 = 0.15.
            double error = 0;
            for (int j = 0; j < nTenors; j++) {
                double mktPrice = mktFwdPremiums[j];
                double modPrice = modelPrices[j];
                error += weights[j] * Math.Abs(modPrice / mktPrice - 1);
            }
            return error;
        }

        // Model prices calculation
        public double[] ModelPrices (double x, out object[] modIVs, bool calculateIV = false) {
            // A fresh volatility is built for every trial with only entry idx changed, and the
            // shared calculator is reset to expiry idx before pricing.
            HWVolatilityCT vol = new HWVolatilityCT(tGrid);
            vol.SetMeanReversion(a);
            sGrid[idx] = x;
            vol.SetVolatility(sGrid);
            calculator.SetExpiry(vol, idx);
            bool payer = true;

            double[] modelPrices = new double[nTenors];
            modIVs = new object[nTenors];
            for (int tenor = 0; tenor < nTenors; tenor++) {
                modelPrices[tenor] = calculator.ForwardPremium(idx, tenor, strikes[tenor], payer);
                if (calculateIV) {
                    try {
                        // The forward premium per unit annuity is inverted with Black, with the
                        // strike in both rate arguments; a failed inversion stores the exception
                        // message instead.
                        modIVs[tenor] = BlackFormula.ImpliedVolatility(modelPrices[tenor] / fwdAnnuity, strikes[tenor], strikes[tenor], tExpiry, payer, 0, 10, 1000000, 1e-07);
                    } catch (Exception e) {
                        modIVs[tenor] = e.Message;
                    }
                }
            }
            return modelPrices;
        }
    }
}
