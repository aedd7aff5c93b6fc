/*
 * Merton jump-diffusion pricing as a Poisson-weighted sum of Black prices. MertonFormula.Price
 * splits p into diffusion vol and jump parameters and passes diffusion variance sigma^2*t to
 * MertonCalculator. SetMaturity must run before summing, which both pricing methods do. Term i is
 * the Black price after exactly i jumps, with forward f*exp(i*logM) and variance spotVar +
 * i*jVol^2.
 */
using TalriTia.Maths.Algebra;
using System;
using static System.Math;

namespace TalriTia.ClosedForms
{
    public class MertonFormula
    {
        // parameters = [sigma, lambda, j0, jVol]
        public static double Price(double t, double fwd, double strike, bool isCall, double[] p, double tol = 1e-8)
        {
            if (p.Length != 4)
                throw new System.Exception("Invalid parameter size in Merton formula: provide spot vol, jump frequency, amplitude and vol.");
            double[] newP = new double[] { p[1], p[2], p[3] };
            var mert = new MertonCalculator(newP, tol);
            return mert.Price( t, fwd, strike, isCall, Pow(p[0], 2.0) * t);
        }
    }

    public class MertonCalculator
    {
        int minIter, maxIter;
        double tol, lambda, j0, jVol, jVol2, mean, spotVar, logM, m, mm1, f;

        public MertonCalculator(double[] p, double tol_ = 1e-8)
        {
            lambda = p[0];
            j0 = p[1];
            jVol = p[2];
            jVol2 = Pow(jVol, 2.0);
            // logM = j0 + 0.5*jVol^2, so m = exp(logM) is the mean jump factor and mm1 its excess
            // over 1.
            logM = j0 + 0.5 * jVol2;
            m = Exp(logM);
            mm1 = m - 1.0;
            maxIter = 250;
            tol = tol_;
        }

        public double Price(double t, double fwd, double strike, bool isCall, double diffVar)
        {
            SetMaturity(t, fwd, diffVar);
            double value = 0.0;
            int i = 0;
            for (; i < maxIter; i++)
            {
                // calculate weighted average
                double lambdaWeight = IntegerTools.PoissonCoefficient(mean, i);
                double newFwd = f * Exp(i * logM);
                double newVol = Sqrt(spotVar + i * jVol2);
                value += lambdaWeight * BlackFormula.Price(newFwd, strike, newVol, isCall);
                // The sum stops only once i exceeds minIter and the Poisson weight falls below
                // tol; without that, 250 terms run and the method throws.
                if (lambdaWeight < tol && i > minIter) break;
            }
            // check that we converged
            if (i >= maxIter)
                throw new System.Exception("Merton closed-form did not converge");
            return value; // [-] the discount factors should be included at the outer level.
        }

        public double[] Prices(double t, double fwd, double[] strikes, bool[] areCalls, double diffVar)
        {
            SetMaturity(t, fwd, diffVar);
            int n = strikes.Length;
            double[] values = new double[n].Set(0.0);
            int i = 0;
            for (; i < maxIter; i++)
            {
                // calculate weighted average
                double lambdaWeight = IntegerTools.PoissonCoefficient(mean, i);
                double newFwd = f * Exp(i * logM);
                double newVol = Sqrt(spotVar + i * jVol2);
                for (int j = 0; j < n; j++)
                    values[j] += lambdaWeight *
                        BlackFormula.Price(newFwd, strikes[j], newVol, areCalls[j]);
                if (lambdaWeight < tol && i > minIter) break;
            }

            // check that we converged
            if (i >= maxIter)
                throw new System.Exception("Merton closed-form did not converge");
            return values; // [-] the discount factors should be included at the outer level.
        }

        private void SetMaturity(double t, double fwd, double diffVar)
        {
            spotVar = diffVar; // [-] fwd instead of spot (drift-free processes)
            mean = lambda * t;
            // The Poisson average of exp(i*logM) is exp(mean*(m - 1)), so scaling by
            // exp(-mm1*mean) makes the weighted forwards average back to fwd.
            f = fwd * Exp(-mm1 * mean);
            // For example, lambda = 0.5 and t = 2 give mean 1 and minIter 2, so at least terms 0
            // to 3 are summed.
            minIter = Convert.ToInt32(mean + 1.0);
        }
    }
}
