/*
 * Holds the settings and report types for CIR calibration, and the objective it minimizes.
 * CIRTarget prices each expiry-tenor swaption with a shared Jamshidian calculator for a trial
 * parameter vector. It scores those prices against market forward premiums. ModelPrices can also
 * return one Black implied volatility per option for reporting.
 */
using TalriTia.ClosedForms;
using TalriTia.Maths;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Optimization;
using TalriTia.Trades;
using System;
using Math = System.Math;
using TalriTia.Market;

namespace TalriTia.Valuation {
    public class CIRCalibrationConfiguration : SRCalibrationConfiguration {
        public string Optimizer { get; set; }
        public int NumberIterations { get; set; }
        public bool ChiSquareApproximation { get; set; }
        public bool CheckPositivity { get; set; }
    }
    public class CIRCalibrationReport {
        public CIRParameters OptimumParameters { get; set; }
        public FittedExpiry[] FittedExpiries { get; set; }
    }

    internal class CIRTarget : Function {
        private CIRJamshidianCalculator calculator;
        private double[] tExpiries, fwdAnnuities;
        private double[][] strikes, mktFwdPremiums, weights;
        private int nExpiries, nTenors;

        public CIRTarget (CIRJamshidianCalculator calculator_,
            Date mktDate,
            Date[] expiries,
            double[] fwdAnnuities_,
            double[][] strikes_,
            double[][] mktFwdPremiums_,
            double[][] weights_) {
            calculator = calculator_;
            fwdAnnuities = fwdAnnuities_;
            mktFwdPremiums = mktFwdPremiums_;
            strikes = strikes_;
            weights = weights_;
            nExpiries = mktFwdPremiums.Length; //<-- input
            // The tenor count is taken from the first expiry row, so every row of premiums,
            // strikes and weights must have at least this many entries.
            nTenors = mktFwdPremiums[0].Length; //<-- input
            tExpiries = new double[nExpiries];
            DayCounter dc = new ModelDayCounter();
            for (int i = 0; i < nExpiries; i++) {
                tExpiries[i] = dc.YearFraction(mktDate, expiries[i]);
            }
        }

        //weighted absolute relative difference vs mkt premium
        public override double Value (double[] x) {
            object[][] iV;
            double[][] modelPrices = ModelPrices(x, out iV);
            double error = 0;
            for (int i = 0; i < nExpiries; i++) {
                for (int j = 0; j < nTenors; j++) {
                    double mktPrice = mktFwdPremiums[i][j];
                    double modPrice = modelPrices[i][j];
                    // Example: weight 1, market 0.010 and model 0.011 add 0.1; a zero market
                    // premium makes the term infinite or NaN.
                    error += weights[i][j] * Math.Abs(modPrice / mktPrice - 1);
                }
            }
            return error;
        }

        // Model prices calculation
        public double[][] ModelPrices (double[] x, out object[][] modIVs, bool calculateIV = false) {
            // x is read in the order A, Theta, Sigma, X0 and must have exactly four entries, or
            // CIRParameters throws. The calculator is changed in place, so later prices use these
            // values.
            calculator.SetVolatility(new CIRVolatility(new CIRParameters(x)));
            bool payer = true;

            double[][] modelPrices = new double[nExpiries][];
            modelPrices = NestedArrayExtension.SetSize(modelPrices, nTenors);
            modIVs = new object[nExpiries][];
            modIVs = NestedArrayExtension.SetSize(modIVs, nTenors);
            for (int expiry = 0; expiry < nExpiries; expiry++) {
                for (int tenor = 0; tenor < nTenors; tenor++) {
                    modelPrices[expiry][tenor] = calculator.ForwardPremium(expiry, tenor, strikes[expiry][tenor], payer);
                    if (calculateIV) {
                        try {
                            // The premium divided by the forward annuity gives the price per unit
                            // annuity that Black inverts; the strike is passed as both forward and
                            // strike.
                            modIVs[expiry][tenor] = BlackFormula.ImpliedVolatility(modelPrices[expiry][tenor] / fwdAnnuities[expiry], strikes[expiry][tenor], strikes[expiry][tenor], tExpiries[expiry], payer);
                        } catch (Exception e) {
                            // A failed inversion stores the exception text instead of a number,
                            // which is why the array holds objects.
                            modIVs[expiry][tenor] = e.Message;
                        }
                    }
                }
            }
            return modelPrices;
        }
    }
}
