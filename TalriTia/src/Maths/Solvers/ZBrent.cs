/*
 * Finds x in [x1, x2] with f(x) = fY by Brent's method on g = f - fY. It keeps a sign-changing
 * bracket [b, c] with b the best estimate and a the previous one. Each step tries inverse
 * quadratic or secant interpolation and falls back to bisection when that step is rejected.
 * functionEvals counts calls to f, and iterations is set only when a root is returned.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Solvers
{
    public class ZBrent : FunctionSolver
    {
        private int maxIter;
        private int iterations;
        private double x1;
        private double x2;
        private double tolerance;

        public ZBrent(double x1_, double x2_, int maxIter_, double tolerance_)
        {
            x1      = x1_;
            x2      = x2_;
            maxIter = maxIter_;
            tolerance = tolerance_;
        }

        // User defined function must be a bracket.
        public override double Solve(Function f, double fY)
        {
            int i;

            double tol;

            double a = x1;
            double b = x2;
            double c = x2;
            double d = 0.0;
            double e = 0.0;

            double ffa = f.Value(a) - fY;
            double ffb = f.Value(b) - fY;

            functionEvals = 2;

            // Endpoints of strictly equal sign throw; a zero at either end is allowed.
            if ((ffb > 0.0 && ffa > 0.0) || (ffb < 0.0 && ffa < 0.0))
                throw new Exception("Root must be bracketed in zbrent");

            double fc = ffb;

            for (i = 0; i < maxIter; ++i)
            {
                // When b and c share a sign the bracket is lost, so c returns to a and the step
                // history restarts at b - a.
                if ((fc > 0.0 && ffb > 0.0) || (fc < 0.0 && ffb < 0.0))
                {
                    c = a;
                    fc = ffa;
                    e = d = b - a;
                }

                // Swaps so that b always has the smaller |g| and is the returned estimate.
                if (Math.Abs(fc) < Math.Abs(ffb))
                {
                    a = b; b = c; c = a;
                    ffa = ffb; ffb = fc; fc = ffa;
                }

                // Convergence tolerance mixes a relative part on |b| with half the user tolerance.
                tol = 2.0 * 1.0e-15 * Math.Abs(b) + 0.5 * tolerance;

                double z  = 0.5 * (c - b);
                double s, p;
                double q, r;
                // Returns when the half-bracket z is within tol or g(b) is exactly zero.
                if (Math.Abs(z) <= tol || ffb == 0.0)
                {
                    iterations = i;

                    return b;
                }

                if (Math.Abs(e) >= tol && Math.Abs(ffa) > Math.Abs(ffb))
                {
                    s = ffb / ffa;

                    // With a == c only two distinct points exist, so the secant step is used;
                    // otherwise inverse quadratic interpolation through a, b and c.
                    if (a == c)
                    {
                        p = 2.0 * z * s;
                        q = 1.0 -s;
                    }
                    else
                    {
                        q = ffa / fc;
                        r = ffb / fc;

                        p = s * (2.0 * z * q * (q - r) - (b - a) * (r - 1.0));
                        q= (q - 1.0) * (r - 1.0) * (s - 1.0);
                    }

                    if (p > 0.0) q = -q;
                    
                    p = Math.Abs(p);

                    s = 3.0 * z * q - Math.Abs(tol * q);
                    r = Math.Abs(e * q);

                    // Interpolation is kept only if its step is under both limits, at most three
                    // quarters of the bracket and half the step before last; otherwise bisection.
                    if (2.0 * p < (s < r ? s : r))
                    {
                        e = d;
                        d = p/ q;
                    }
                    else 
                    {
                        d = z;
                        e = d; 
                    }
                }
                else
                {
                    d = z;
                    e = d;
                }

                a   = b;
                ffa = ffb;
                // Steps of at most tol move b by tol toward c, so b always changes.
                if ( Math.Abs(d) > tol) 
                    b += d;
                else
                    b += NumericalRecipes.SIGN(tol, z);

                ffb = f.Value(b) - fY;
                
                ++functionEvals;
            }
            throw new Exception("Maximum number of iterations exceeded in ZBrent");
        }

        // Return number of iterations.
        public int NumberIterations()
        {
            return iterations;
        }
    }
}
