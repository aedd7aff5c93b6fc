/*
 * Adaptively integrates a function over [a, b] with Gauss-Lobatto rules. Integrate samples 13
 * points, compares two Lobatto estimates with a 13-point Kronrod estimate to set the tolerance and
 * an error scale, then hands off to the recursive Adapt. Adapt reads the toler, fCounter and
 * terminate fields that Integrate sets, so it is only valid after Integrate.
 */
using TalriTia.Maths.Functions;
using System;

namespace TalriTia.Maths.Integration
{
    public class GaussLobatto: Integrator
    {
        private int fCounter;
        private bool terminate = true;
        private double TOL, toler;

        private const double x1 = 0.942882415695480;
        private const double x2 = 0.641853342345781;
        private const double x3 = 0.236383199662150;
        private double[] x;
        private double alpha = Math.Sqrt(2.0 / 3.0), beta = 1.0 / Math.Sqrt(5.0);

        /// <summary>
        /// Tolerances below the default are raised to it.
        /// </summary>
        public GaussLobatto(double tol_ = 1.0000000000000002e-14)
        {
            TOL = tol_;
            if (TOL < 1.0000000000000002e-14)
                TOL = 1.0000000000000002e-14;
            // Node offsets on [-1, 1] in ascending order, with y[6] at the midpoint; x[0] is never
            // read, because f(a) and f(b) fill the ends of y.
            x = new double[] { 0.0, -x1, -alpha, -x2, -beta, -x3, 0.0, x3, beta, x2, alpha, x1 };
        }
        public override double Integrate(Function f, double a, double b)
        {
            terminate = true;
            double m = 0.5 * (a + b), h = 0.5 * (b - a);
            double[] y = new double[13];
            double f1 = y[0] = f.Value(a);
            double f13 = y[12] = f.Value(b);
            // Counts the 13 samples taken here; Adapt adds 5 per call.
            fCounter = 13;

            for (int i = 1; i < 12; ++i)
                y[i] = f.Value(m + x[i] * h);
            double q4 = h / 6.0 * (y[0] + y[12] + 5.0 * (y[4] + y[8]));
            double q1 = h / 1470.0 * (77.0 * (y[0] + y[12]) + 432.0 * (y[2] + y[10]) + 625.0 * (y[4] + y[8]) + 672.0 * y[6]);
            // Gauss Kronrod 13 point rule
            double gk13 = h * (0.0158271919734802 * (y[0] + y[12])
                                         + 0.094273840218850 * (y[1] + y[11])
                                         + 0.155071987336585 * (y[2] + y[10])
                                         + 0.188821573960182 * (y[3] + y[9])
                                         + 0.199773405226859 * (y[4] + y[8])
                                         + 0.224926465333340 * (y[5] + y[7])
                                         + 0.242611071901408 * y[6]);

            double tmp1 = Math.Abs(q1 - gk13), tmp2 = Math.Abs(q4 - gk13);
            double ratio = !tmp2.EqualTo(0.0) ? tmp1 / tmp2 : 1.0;
            // When the 7-point rule is closer to gk13 than the 4-point rule, the tolerance is
            // loosened: ratio 0.01 turns TOL 1e-14 into 1e-12.
            toler = ratio > 0.0 && ratio <1.0 ? TOL / ratio : TOL;
            // A zero estimate would make the error scale zero, so the interval length is used
            // instead.
            if (gk13.EqualTo(0.0))
                gk13 = b - a;
            gk13 = Math.Abs(gk13);
            return Adapt(f, a, b, f1, f13, gk13);
        }
        private double Adapt(Function f, double a, double b, double fa, double fb, double iss)
        {
            double m = 0.5 * (a + b), h = 0.5 * (b - a);
            double ml = m - alpha * h, lm = m - beta * h, rm = m + beta * h, mr = m + alpha * h;
            double fml = f.Value(ml), flm = f.Value(lm), fm = f.Value(m), frm = f.Value(rm), fmr = f.Value(mr);
            fCounter += 5;
            double q4 = h / 6.0 * (fa + fb + 5.0 * (flm + frm));
            double q1 = h / 1470.0 * (77.0 * (fa + fb) + 432.0 * (fml + fmr) + 625.0 * (flm + frm) + 672.0 * fm);
            // Also stops once the interval is too narrow for the inner nodes to fall strictly
            // inside it, clearing terminate to record this.
            if (Math.Abs(q1 - q4) <= toler * iss || ml <= a || b <= mr)
            {
                if ((ml <= a || b <= mr) && terminate)
                    terminate = false;
                return q1;
            }
            else
            {
                // The six pieces reuse the known endpoint values, so each call evaluates only 5
                // new points.
                return Adapt(f, a, ml, fa, fml, iss) + Adapt(f, ml, lm, fml, flm, iss) +
                       Adapt(f, lm, m, flm, fm, iss) + Adapt(f, m, rm, fm, frm, iss) +
                       Adapt(f, rm, mr, frm, fmr, iss) + Adapt(f, mr, b, fmr, fb, iss);
            }
        }
        /// <summary>
        /// Counts the evaluations made by the most recent Integrate call, recursion included.
        /// </summary>
        public int     FunctionEvaluations()
        {
            return fCounter;
        }
    }
}
