/*
 * Turns term structures of implied (average) FX volatility, and for displaced diffusion also
 * average skew, into piecewise-constant instantaneous values by bootstrapping expiry by expiry.
 * The implied inputs come either from a surface (ImpliedBlack, ImpliedDD) or from user pillars.
 * The Instantaneous methods then produce grids one longer than the input, starting at time 0, and
 * fill a report with one fit entry per input expiry. The report classes are plain containers that
 * the models later serialise.
 */
using System;
using static System.Math;
using TalriTia.Market;

namespace TalriTia.Valuation
{
    public class ParametricVolatilityFXCalibration : LocalVolatilityFXCalibration
    {
        public ParametricVolatilityFXCalibration(VolatilitySurface baseSurface_) : base(baseSurface_) { }

        public static void ImpliedBlack(Date mktDate, VolatilitySurface surface, out double[] impliedT, out double[] impliedS)
        {
            Date[] dates = surface.Expiries();
            int nDates = dates.Length;
            impliedT = new double[nDates];
            impliedS = new double[nDates];
            ModelDayCounter modelTime = new ModelDayCounter();
            for (int ii = 0; ii < nDates; ii++)
            {
                // Each expiry gives one pillar: its year fraction from the market date and the
                // surface volatility at that time.
                double mktT = modelTime.YearFraction(mktDate, dates[ii]);
                impliedT[ii] = mktT;
                impliedS[ii] = surface.Volatility(mktT, 1.0);
            }
        }

        public static void InstantaneousBlack(double[] impliedT, double[] impliedS, out double[] tGrid, out double[] sGrid, BlackFXCalibrationReport report)
        {
            int nT = impliedT.Length + 1; //Last Calibration Expiry + Eff Expiry
            tGrid = new double[nT];
            sGrid = new double[nT];
            // Fit entries cover only the market expiries, not the extra final grid point.
            BlackFXFitReport[] fitReport = new BlackFXFitReport[nT - 1];

            // Running values of the previous expiry: its time and its total variance sigma^2*T.
            double prevT = 0.0;
            double prevVarT = 0.0;
            for (int ii = 0; ii < nT - 1; ii++)
            {
                double T = impliedT[ii];
                // Expiries must be strictly increasing; a repeated expiry makes subT zero, and the
                // division below then gives Infinity or NaN.
                double subT = T - prevT;
                double varT = Pow(impliedS[ii], 2) * T;
                // Forward variance between the previous and this expiry; e.g. vols of 10% at 0.5
                // and 12% at 1.0 give 0.005, then 0.0144-0.005=0.0094, so sGrid is [0.1,
                // sqrt(0.0094/0.5)≈0.137] on tGrid [0, 0.5].
                double subVarT = varT - prevVarT;
                string warning = "";

                if (subVarT < 0.0)
                {
                    subVarT = 0.0;
                    warning = "Negative forward variance: model volatility floored at 0";
                }

                // Each volatility applies from the previous expiry onward, so the grid starts at 0
                // and lags the market times by one.
                tGrid[ii] = prevT;
                sGrid[ii] = Sqrt(subVarT / subT);

                // Updated with the unfloored varT, so a floored step does not shift the later
                // forward variances.
                prevT = T;
                prevVarT = varT;

                BlackFXFitReport fitPoint = new BlackFXFitReport();
                fitPoint.ModelTime = tGrid[ii];
                fitPoint.ModelVolatility = sGrid[ii];
                fitPoint.MarketTime = impliedT[ii];
                fitPoint.MarketVolatility = impliedS[ii];
                fitPoint.CalibrationWarning = warning;
                fitReport[ii] = fitPoint;            
            }
            // The extra final point, at the last market expiry, repeats the last volatility; in
            // the example tGrid becomes [0, 0.5, 1.0] and sGrid [0.1, 0.137, 0.137]. An empty
            // input makes the index -1 and throws.
            tGrid[nT - 1] = impliedT[nT - 2];
            sGrid[nT - 1] = sGrid[nT - 2];
            report.FitReports = fitReport;
        }

        public static void ImpliedDD(DDSurface surface, out double[] impliedT, out double[] impliedS, out double[] impliedB)
        {
            surface.Parameters(out impliedT, out impliedS, out impliedB);
        }

        //Local Vol (sigma) and Skew (beta) per Piterbarg "Effective Local Volatility Surface"
        public static void InstantaneousDD1F(double[] impliedT, double[] impliedS, double[] impliedB, out double[] tGrid, out double[] sGrid, out double[] bGrid, DDFXCalibrationReport report)
        {
            int nT = impliedT.Length + 1; //Last Calibration Expiry + Eff Expiry
            tGrid = new double[nT];
            sGrid = new double[nT];
            bGrid = new double[nT];
            DDFXFitReport[] fitReport = new DDFXFitReport[nT - 1];

            double prevT = 0.0;
            double prevVarT = 0.0;
            // prevFourthT holds (sigma^2*T)^2 of the previous expiry, and prevEB is the running
            // sum of each beta times its (sigma^2*T)^2 increment.
            double prevFourthT = 0.0;
            double prevEB = 0.0;
            for (int ii = 0; ii < nT - 1; ii++)
            {
                double T = impliedT[ii];
                double subT = T - prevT;
                double varT = Pow(impliedS[ii], 2) * T;
                double fourthT = Pow(varT, 2);
                double subVarT = varT - prevVarT;
                double subFourthT = fourthT - prevFourthT;
                string warning = "";
                double tempSigma;
                double beta;

                //If the forward variance becomes negative (or close to 0), floor sigma at 0 and fix beta at 1
                if (subFourthT <= 0.0 || subVarT < 1.0e-12)
                {
                    // Beta gets 1 with zero weight, so this step leaves prevEB unchanged.
                    subVarT = 0.0;
                    subFourthT = 0.0;
                    tempSigma = 0.0;
                    beta = 1.0;
                    warning = "Negative forward variance: model volatility floored at 0, model skew fixed at 1";
                }
                else
                {
                    tempSigma = Sqrt(subVarT / subT);
                    // Chosen so that the weighted sum of betas up to this expiry equals
                    // fourthT*impliedB; e.g. T=[1,2], vols 10%, impliedB=[0.5,0.6] give fourthT
                    // 0.0001 and 0.0004, beta1=0.5, prevEB=0.00005,
                    // beta2=(0.00024-0.00005)/0.0003≈0.633.
                    beta = (fourthT * impliedB[ii] - prevEB) / subFourthT;
                }

                tGrid[ii] = prevT;
                sGrid[ii] = tempSigma;
                bGrid[ii] = beta;
                // Adds this step's weighted beta; after a floored step this adds zero because
                // subFourthT was reset.
                prevEB += beta * subFourthT;

                prevT = T;
                prevVarT = varT;
                prevFourthT = fourthT;

                DDFXFitReport fitPoint = new DDFXFitReport();
                fitPoint.ModelTime = tGrid[ii];
                fitPoint.ModelVolatility = sGrid[ii];
                fitPoint.ModelSkew = bGrid[ii];
                fitPoint.MarketTime = impliedT[ii];
                fitPoint.AverageVolatility = impliedS[ii];
                fitPoint.AverageSkew = impliedB[ii];
                fitPoint.CalibrationWarning = warning;
                fitReport[ii] = fitPoint;            
            }
            // As in InstantaneousBlack, the extra last point repeats the final sigma and beta at
            // the last market expiry.
            tGrid[nT - 1] = impliedT[nT - 2];
            sGrid[nT - 1] = sGrid[nT - 2];
            bGrid[nT - 1] = bGrid[nT - 2];
            report.FitReports = fitReport;
        }
    }

    public class DDFXCalibrationReport
    {
        public DDFXFitReport[] FitReports { get; set; }
        public DDFXCalibrationReport() { }
    }

    public class DDFXFitReport : SpotFXFitReport
    {
        public object ModelSkew { get; set; }
        public object AverageVolatility { get; set; }
        public object AverageSkew { get; set; }
    }

    public class BlackFXCalibrationReport
    {
        public BlackFXFitReport[] FitReports { get; set; }
        public BlackFXCalibrationReport() { }
    }

    public class BlackFXFitReport : SpotFXFitReport
    {
        public double MarketVolatility { get; set; }
    }

    /// <summary>
    /// Fields shared by both fit report types; the bootstrap methods fill them with doubles.
    /// </summary>
    public class SpotFXFitReport
    {
        public object ModelTime { get; set; }
        public object ModelVolatility { get; set; }
        public object MarketTime { get; set; }
        public string CalibrationWarning { get; set; }
    }
}
