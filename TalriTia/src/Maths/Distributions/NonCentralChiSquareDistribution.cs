/*
 * Non-central chi-square with dof degrees of freedom and non-centrality nc, offering either an
 * exact cumulative from a series or a two-regime moment-matched approximation, chosen in the
 * constructor. In exact mode, Cumulative runs NumericalCumulative and CumulativeInverse relies on
 * the base inversion configured by SetInversionNewton. In approximate mode, the constructor
 * precomputes constants from the mean and variance. psi = variance/mean² then chooses between a
 * squared shifted normal and a point mass at zero plus an exponential tail.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public class NonCentralChiSquareDistribution : Distribution
    {
        // Data

        private double dof;
        private double nc;

        // approximation stuff
        private bool approximate;

        /// <summary>
        /// Exact moments: mean dof + nc and variance 2(dof + 2nc); Moment also returns these.
        /// </summary>
        private double mean; 
        private double var; 

        private double psi; 
        private double psiC; 
        private double psiM1; 
        private double b2;
        private double b;
        private double halfPsi1; 
        private double coeff1; 
        private double coeff2; 

        public NonCentralChiSquareDistribution(double dof_ = 1.0, 
            double nc_ = 0.0, 
            bool approximate_ = false,
            int maxIter = 10,
            double accuracy = 1.0e-8)
        {
            dof = dof_;
            nc = nc_;

            SetInversionNewton(maxIter, accuracy);

            approximate = approximate_;
            
            // set algorithm parameters
            mean = dof + nc;
            var  = 2 * (dof + 2 * nc);


            if (approximate)
            {
                psi   = var / (mean * mean);
                psiC  = 1.5;                                       // approximation switch 
                psiM1 = 1 / psi;
                // b² makes the approximation match the mean and variance; e.g. dof = 2, nc = 2
                // gives mean 4, variance 12, psi = 0.75, b² ≈ 3.775, b ≈ 1.943 and coeff1 =
                // 4/4.775 ≈ 0.838.
                b2    = 2 * psiM1 - 1 + 2 * Math.Sqrt(psiM1) * Math.Sqrt(psiM1 - 0.5);
                b     = Math.Sqrt(b2);
                halfPsi1 = 0.5 * (psi + 1);
                coeff1 = mean / (1 + b2);
                // coeff2 is the mean of the exponential tail and 1/halfPsi1 the weight on that
                // tail, so 1 − 1/halfPsi1 is the mass at zero. Example: dof = 1, nc = 0 gives psi
                // = 2, halfPsi1 = coeff2 = 1.5, and mass one third at zero.
                coeff2 = mean * halfPsi1;
            }
        }

        // Distribution methods

        public override double Density(double x)
        {
            // Density is unavailable in both modes.
            throw new Exception("Density not implemented for non-central Chi-Square distribution");
        }

        public override double Cumulative(double x)
        {
            if (x < 0.0)
            {
                return 0.0;
            }

            if (approximate == false)
            {
                return NumericalCumulative(x);
            }

            if (psi < psiC)
            {
                // hybrid normal distribution
                NormalDistribution normal = new NormalDistribution();

                // Reads X = coeff1·(b + Z)² ≤ x as Z ≤ sqrt(x/coeff1) − b.
                return normal.Cumulative(Math.Sqrt(x / coeff1) - b);
            }
            else
            {
                // Point mass at zero plus an exponential with mean coeff2, so Cumulative(0)
                // already equals the mass at zero.
                return 1.0 - Math.Exp(-x / coeff2) / halfPsi1;
            }
        }

        public override double CumulativeInverse(double y)
        {
            if (approximate == false)
            {
                return base.CumulativeInverse(y);
            }

            if (psi < psiC)
            {
                NormalDistribution normal = new NormalDistribution();

                double cni = normal.CumulativeInverse(y);

                double v = b + cni;

                return coeff1 * v * v;
            }
            else
            {
                if (y > 1.0)
                {
                    throw new Exception("Probability > 1 in approximated non-central Chi-Square cumulative inverse");
                }

                // Probabilities up to the point mass at zero map to zero.
                if (halfPsi1 * (1.0 - y) > 1.0)
                {
                    return 0.0;
                }

                // For y above the mass at zero, this solves 1 − exp(−x/coeff2)/halfPsi1 = y for x;
                // halfPsi1 = coeff2 = 1.5 and y = 0.5 give 1.5·ln(4/3) ≈ 0.43.
                return -coeff2 * Math.Log(halfPsi1 * (1.0 - y));
            }
        }

        public override double Moment(int m)
        {
            if ( m == 1)
            {
                return mean;
            }

            if (m == 2)
            {
                // For m == 2 this returns the variance, not the raw second moment.
                return var;
            }

            throw new Exception("Higher moments not implemented for non-central Chi-Square");
        }

        // additional methods

        private double NumericalCumulative(double x)    // for calculating the cumulative function without closed-form solution
        {
            if (x <= 0.0)
            {
                return 0.0;
            }
               
            // Sums P(X ≤ x) = Σₙ tₙ·Lₙ. Here tₙ = e^(−x/2)(x/2)^(dof/2+n)/Γ(dof/2+n+1) is the n-th
            // central series term, held in logConst, and Lₙ is the cumulative Poisson(nc/2) weight
            // up to n, held in lamexp.
            double acc = 1.0e-12;

            double ncdOver2 = 0.5 * nc;
            double temp1 = Math.Exp(-ncdOver2);

            double lamexp = temp1;

            double xOver2 = 0.5 * x;
            double dofOver2 = 0.5 * dof;

            double nx = dof - x;
            double logConst = 0.0;

            if (dofOver2 * 2.220446049250313e-16 > 0.125 && Math.Abs(xOver2 - dofOver2) < Math.Sqrt(2.220446049250313e-16) * dofOver2)
            {
                logConst = Math.Exp((1.0 - logConst) * (2.0 - logConst / (dofOver2 + 1.0))) / Math.Sqrt(2.0 * Math.PI * (dofOver2 + 1.0));
            }
            else
            {
                // Builds the first term in log space, so the power and the gamma cannot overflow
                // before they cancel.
                logConst = Math.Exp(dofOver2 * Math.Log(xOver2) - xOver2 - GammaFunctionLog(dofOver2 + 1));
            }
            
            double sumA = lamexp * logConst;

            bool nofin1 = false;

            int n = 1;

            double denom = dof + 2;

            nx += 2;
            
            while (true)
            {
                double accur;

                if (nx > 0.0)
                {
                    // logConst·x/nx bounds the remaining tail only once dof + 2n exceeds x, so no
                    // stopping test runs before that.
                    nofin1 = true;
                    accur = logConst * x / nx;

                    if (accur <= acc || n > 10000)
                    {
                        break;
                    }
                }

                // The next Poisson weight is added to the running total, and the central term
                // gains a factor (x/2)/(dof/2 + n).
                temp1 *= ncdOver2 / n;
                lamexp += temp1;
                logConst *= x / denom;
                sumA += lamexp * logConst;

                ++n;

                denom += 2;
                nx += 2;

                if (nofin1 == false && n <= 10000)
                {
                    continue;
                }

                accur = logConst * x / nx;

                // Stops at a tail bound of 1e-12 or after 10000 terms; the check below throws if
                // the cap was reached first.
                if (accur <= acc || n > 10000)
                {
                    break;
                }
            }

            double err = logConst * x / nx;

            if (err > acc)
            {
                throw new System.ApplicationException("Cumulative function of non-central chi-squared did not converge");
            }

            return sumA;
        }

        private double GammaFunctionLog(double x)   // See https://en.wikipedia.org/wiki/Lanczos_approximation
        { 
            // Written as !(x > 0) so that NaN is rejected too.
            if (!(x > 0.0))
            {
                throw new System.ApplicationException("positive argument required");
            }

            double tmp = x + 5.5;
            tmp -= (x + 0.5) * Math.Log(tmp);

            double ser = 1.000000000190015;

            ser += 76.18009172947146 / (x + 1.0);
            ser += -86.50532032941678 / (x + 2.0);
            ser += 24.01409824083091 / (x + 3.0);
            ser += -1.231739572450155 / (x + 4.0);
            ser += 0.001208650973866179 / (x + 5.0);
            ser += -5.395239384953e-6 / (x + 6.0);

            return -tmp + Math.Log(2.5066282746310007 * ser / x);
        }
    }
}
