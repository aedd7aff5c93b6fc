using System;

namespace TalriTia.Maths.Functions
{
    public class BesselFunction
    {
        private const double FPMIN = 1.0e-30;

        private static double[] c1 = { -1.142022680371168e0, 6.5165112670737e-3, 3.087090173086e-4, -3.4706269649e-6, 6.9437664e-9, 3.67795e-11, -1.356e-13 };
        private static double[]c2 = { 1.843740587300905e0, -7.68528408447867e-2, 1.2719271366546e-3, -4.9717367042e-6, -3.31261198e-8, 2.423096e-10, -1.702e-13, -1.49e-15 };


        public static double ModifiedBesselI(double x, double nu)
        {
            ModifiedBesselIK(x, Math.Abs(nu), out double I, out double K, out double I_, out double K_);

            if (nu > 0.0)
                return I;
            else
                return I + 2.0 / Math.PI * Math.Sin(Math.Abs(nu) * Math.PI) * K;
        }

        /// <summary>
        /// K is even in its order, so the sign of nu is dropped.
        /// </summary>
        public static double ModifiedBesselK(double x, double nu)
        {
            ModifiedBesselIK(x, Math.Abs(nu), out double I, out double K, out double I_, out double K_);

            return K;
        }

        // Bessel I and K and their derivative functions of order v.
        private static void ModifiedBesselIK(double x, double xnu, out double ri, out double rk, out double rip, out double rkp)
        {
            const int NITER = 10000;

            if (x <= 0.0 || xnu < 0.0) throw new Exception("Bad arguments in modified Bessel function");

            // Rounds the order to the nearest integer so xmu lies in [-0.5, 0.5]; for example xnu
            // = 2.7 gives niter = 3 and xmu = -0.3.
            int niter = (int)(xnu + 0.5);

            double xmu = xnu - niter;
            double xmu2 = xmu * xmu;

            double xi = 1.0 / x;
            double xi2 = 2.0 * xi;
            double h = xnu * xi;

            // At order zero h would be 0, and 1/c in the loop would divide by zero, so it is
            // lifted to FPMIN.
            if (h < FPMIN) h = FPMIN;

            double b = xi2 * xnu;

            double d = 0.0;
            double c = h;

            int i;
            // Continued fraction for I'/I at order xnu; h accumulates the ratio and the loop stops
            // once a factor is within 1.0e-15 of 1.
            for (i = 0; i < NITER; ++i)
            {
                b +=  xi2;
                d  = 1.0 / (b + d);
                c  = b + 1.0 / c;

                double del =c * d;
                h = del * h;
                if (Math.Abs(del - 1.0) <= 1.0e-15) break;
            }

            if (i >= NITER)
                throw new Exception(("x too large in modified Bessel function. Try asymptotic expansion"));

            // Downward recurrence from an arbitrary tiny start: only ratios matter, and the
            // unknown scale cancels when ri and rip divide by rimu.
            double ril   = FPMIN;
            double ripl  = FPMIN * h;
            double rimu  = ril;
            double rimu1 = ripl;

            double fact  = xnu * xi;

            for (int l = niter - 1; l >= 0; l--) 
            {
                double rimup = fact * rimu + rimu1;
                fact -= xi;
                rimu1 = fact * rimup + rimu;
                rimu  = rimup;
            }

            double f = rimu1 / rimu;
            double rkmu;
            double rk1;

            // The series is used for x < 2; larger x uses the continued fraction in the else
            // branch, and both yield K at μ and μ+1.
            if (x < 2.0)
            {
                double x2     = 0.5 * x;
                double pimu   = Math.PI * xmu;
                // fact3 here and fact4 below take their limit 1 when pimu or e1 is near zero,
                // avoiding 0/0.
                double fact3  = Math.Abs(pimu) < 1.0e-15 ? 1.0 : pimu / Math.Sin(pimu);
                double d3     = -Math.Log(x2);
                double e1     = xmu * d3;

                double fact4 = Math.Abs(e1) < 1.0e-15 ? 1.0 : Math.Sinh(e1) / e1;

                BesselChebyshev(xmu, out double gam1, out double gam2, out double gampl, out double gammi);

                double ff  = fact3 * (gam1 * Math.Cosh(e1) + gam2 * fact4 * d3);
                double sum = ff;

                double pt = Math.Exp(e1);
                double p1 = 0.5 * pt / gampl;
                double p2 = 0.5 / (pt * gammi);

                d3 = 1.0;
                double d4 = x2 * x2;

                double sum1 = p1;

                for (i = 1; i <= NITER; ++i)
                {
                    ff  = (i * ff + p1 + p2) / (i * i - xmu2);
                    d3 *= (d4 / i);
                    p1 /= (i - xmu);
                    p2 /= (i + xmu);
                    double del  = d3 * ff;
                    sum  += del;
                    double del1 = d3 * (p1 - i * ff);
                    sum1 += del1;
                    if (Math.Abs(del) < Math.Abs(sum) * 1.0e-15) break;
                }

                if (i > NITER)
                    throw new Exception("Modified Bessel function series did not converge");

                rkmu = sum;
                rk1  = sum1 * xi2;
            }
            else
            {
                b  = 2.0 * (1.0 + x);
                d  = 1.0 / b;
                double fpl = h = d;

                double delp = 0.0;
                double p    = 1.0;
                double q1   = 0.25 - xmu2;
                double q    = c = q1;
                double a1   = -q1; 

                double sqrpx = 1.0 + q * h;
                for (i = 1; i < NITER; ++i)
                {
                    a1  -= (2 * i);
                    c    = -a1 * c / (i + 1.0);
                    double qnew = (delp - b * p) / a1;
                    delp = p;
                    p    = qnew;

                    q  += (c * qnew);
                    b  += 2.0;
                    d   = 1.0 / (b + a1 * d);
                    h   = (b * d - 1.0) * h;
                    fpl+= h;
                    double del = q * h;
                    sqrpx += del;

                    if (Math.Abs(del / sqrpx) <= 1.0e-15) break;
                }

                if (i >= NITER)
                    throw new Exception("Modified Bessel function did not converge");

                fpl = q1 * fpl;

                rkmu = Math.Sqrt(Math.PI / (2.0 * x)) * Math.Exp(-x) / sqrpx;
                rk1  = rkmu * (xmu + x + 0.5 - fpl) * xi;
            }

            double rkmup = xmu * xi * rkmu - rk1;
            double rimup2= xi / (f * rkmu - rkmup);
            ri  = rimup2 * ril   / rimu;
            rip = rimup2 * ripl  / rimu;

            // Upward recurrence K(μ+i+1) = K(μ+i-1) + 2(μ+i)/x·K(μ+i), run niter times so rk ends
            // at the full order.
            for(i = 1;i <= niter;++i)
            {
                double rktemp= (xmu + i) * xi2 * rk1 + rkmu;
                rkmu = rk1;
                rk1  = rktemp;
            }
            rk  = rkmu;
            rkp = xnu * xi * rkmu - rk1;
        }

        // Chebyshev evaluation of modified 1st and 2nd Bessel functions.
        private static void BesselChebyshev(double x, out double gam1, out double gam2, out double gampl, out double gammi)
        {
            // xmu lies in [-0.5, 0.5], so xx = 8·xmu² - 1 stays in [-1, 1], the range Chebyshev
            // accepts without throwing; xmu = ±0.5 gives xx = 1.
            double xx = 8.0 * x * x - 1.0;

            gam1 = ChebyshevPolynomials.Chebyshev(-1.0, 1.0, c1, 7, xx);
            gam2 = ChebyshevPolynomials.Chebyshev(-1.0, 1.0, c2, 8, xx);

            gampl = gam2 - x * gam1;
            gammi = gam2 + x * gam1;
        }
    }
}
