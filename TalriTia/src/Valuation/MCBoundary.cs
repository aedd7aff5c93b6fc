/*
 * Holds, for one monitoring time, its index, regression coefficients, regressors, regressed
 * values, cash flows and exercise values as plain settable properties.
 */
using TalriTia.Market;
using System;

namespace TalriTia.Valuation
{
    public class MCBoundary
    {
        public int Index { get; set; }
        public double MonitoringTime { get; set; }
        public double[] LSMCCoefficients { get; set; }
        public double[][] ExplanatoryVariable { get; set; }
        public double[] RegressedValue { get; set; }
        public double[] CashFlows { get; set; }
        public double[] ExerciseValue { get; set; }
    }
}
