using System;
using TalriTia.Maths.Distributions;
using TalriTia.ClosedForms;

namespace TalriTia.ClosedForms
{
    // NB. This value is based on having sigma simple returns, and 2 assets. The tree-structure model uses simple return (not log returns) as default, and this covers using log returns (usually the standard way to model asset values).
    // The call in D.Value has accounted for Simple Returns standard deviation, and the standard deviation and mean should now also be Simple Return - rather than Log Return.

    #region  Value of D:G:n+j+1

    // Note that all prices must be discounted to today, so the discount function will be different for each node
    // Here we are only calculating an indicator.

    // The d function for asset k (=1, 2) at node (i,j,n)
    class D
    {
        private double t;   // d associated with maturity t
        private double rho_stdDev2;
        private double d1;
        private double d2;
        private B b;
        /// <summary>
        /// u = 1 uses d1 and u = 2 uses d2. Either is shifted by b.Value(i, k) times corr /
        /// stdDev2.
        /// </summary>
        public double Value(int i, int k, int u)
        {
            if (u != 1 && u != 2)
            {
                throw new Exception("Wrong u: D");
            }
            double value = b.Value(i, k) * rho_stdDev2;
            if (u == 1)
                value = value + d1;
            else
                value = value + d2;
            return value;
        }

        // Define D process between: t and t2
        // Define an instance of B process

        public D(double t_, Asset asset1, double K, double vol2, double corr, B b_)
        {
            t = t_;
            b = b_;

            // t must be non-negative for the square roots below.
            if (t < 0.0)
            {
                throw new Exception("t < 0: D");
            }

            if (K < 0.0)
            {
                throw new Exception("K < 0: D");
            }

            if (vol2 < 0.0)
            {
                throw new Exception("vol2 < 0: D");
            }

            if (!(-1.0 <= corr && corr <= 1.0))
            {
                throw new Exception("-1 <= corr <= 1 not satisfied: D");
            }

            // To ensure that standard cumulative normal distribution calculations can be performed.
            // Should the standard deviation be zero, default to an arbitrary value, e.g. Excel's standard, which is accurate to nine decimal places.
            double stdDev1 = Math.Sqrt(t) * asset1.Vol();
            double stdDev2 = Math.Sqrt(t) * vol2;

            // The floor keeps d1 and d2 finite. For example, logRatio = 0.01 with stdDev1 = 1e-15
            // gives d1 near 1e13, so N(d1) is effectively 1.
            if (DoubleExtension.EqualTo(stdDev1, 0.0, 1e-13))
            {
                stdDev1 = 1.0e-15;
            }
            if (DoubleExtension.EqualTo(stdDev2, 0.0, 1e-13))
            {
                stdDev2 = 1.0e-15;
            }

            double logRatio = asset1.LogRatio(K, t);   // Natural log of F[0][1]/K
            double sigma1SqT = stdDev1 * stdDev1;

            // Example: logRatio = 0 and stdDev1 = 0.2 give d1 = 0.1 and d2 = -0.1.
            d1 = (logRatio + 0.5 * sigma1SqT) / stdDev1;
            d2 = (logRatio - 0.5 * sigma1SqT) / stdDev1;

            // Stored already divided so Value only multiplies.
            rho_stdDev2 = corr / stdDev2;
        }
        public double GetT()
        {
            return t;
        }
    }

    /// <summary>
    /// Like D, but for asset 2 and a barrier maturity t. Value returns the negated, shifted e1 or
    /// e2.
    /// </summary>
    class E
    {
        private double t;       // E associated with maturity t
        private double stdDev2;
        private double e1;
        private double e2;
        private B b;

        // Define E process between: t and t1
        // Define an instance of the Asset class
        public E(double t_, Asset asset2, double X, double vol1, double corr, B b_)
        {
            t = t_;
            b = b_;

            if (t < 0.0)
            {
                throw new Exception("t < 0: E");
            }

            if (X < 0.0)
            {
                throw new Exception("X < 0: E");
            }

            if (vol1 < 0.0)
            {
                throw new Exception("vol1 < 0: E");
            }

            // To ensure that standard cumulative normal distribution calculations can be performed.
            // Should the standard deviation be zero, default to an arbitrary value, e.g. Excel's standard, which is accurate to nine decimal places.
            stdDev2 = Math.Sqrt(t) * asset2.Vol();
            // Same zero floor as in D. It also protects the division in Value.
            if (DoubleExtension.EqualTo(stdDev2, 0.0, 1e-13))
            {
                stdDev2 = 1.0e-15;
            }

            double logRatio = asset2.LogRatio(X, t);   // Natural log of F[0][2]/X
            // Covariance of the two log returns over t.
            double corrSigma1XSigma2T = corr * vol1 * asset2.Vol() * t;
            double stdDev2SqT = stdDev2 * stdDev2;
            double commonExp = 0.5 * (corrSigma1XSigma2T - stdDev2SqT);

            // These reduce to e1 = (logRatio + cov - s2^2 / 2) / s2 and e2 = (logRatio - s2^2 / 2)
            // / s2. Example: logRatio 0, cov 0.02, s2 0.2 gives e1 = 0 and e2 = -0.1.
            e1 = (logRatio + 0.5 * corrSigma1XSigma2T + commonExp) / stdDev2;
            e2 = (logRatio - 0.5 * corrSigma1XSigma2T + commonExp) / stdDev2;
        }
        public double Value(int i, int k, int u)
        {
            if (u != 1 && u != 2)
            {
                throw new Exception("Wrong u: E");
            }

            double d;

            if (u == 1)
            {
                d = e1;
            }
            else
            {
                d = e2;
            }

            // Unlike D, b.Value is divided by this asset's own stdDev2 with no correlation factor.
            return -(d + b.Value(i, k) / stdDev2);
        }

        public double GetT()
        {
            return t;
        }
    }

    /// <summary>
    /// Sums bivariate normal terms over nodes i = -m..m and two branches k = 1, 2. u selects the
    /// d1/e1 or d2/e2 variants and the w1 or w2 exponent.
    /// </summary>
    class W
    {
        protected int m;            // i = -m, -m+1, ..., m         m is calculated based on a required extent of the duration of the note.
        protected int v;            // Must be +/-1. v = 1,  Call Spread. Upper and lower barriers in terms of call spreads are preferable.
        protected B b;              // B process from t to t2 Deterministic at t
        protected D d;              // D process from t to t2
        protected E e;              // E process from t to t1
        protected E f;              // E process from t to t2
        protected double t;          // Red option's ultimate maturity
        protected double rho;       // Correlation coefficient
        protected double w1;        // Portion of asset 1. Zero if only asset 2 needs computing.
        protected double w2;        // Portion of asset 2. Zero if only asset 1 needs computing.
        private NormalDistribution2D N2D;

        public virtual double Value(int u)
        {
            if (u != 1 && u != 2)
            {
                throw new Exception("Wrong u: W");
            }

            double[] DValues = new double[2];               // D(u,m,k)
            double[] EValues = new double[2];               // E(u,m,k)
            double[] FValues = new double[2];               // F(u,m,k)
            double[] expB = new double[2];                  // Exp(B(n-1+j,m,k)) deterministic at t
            double[] N2DValues = new double[4];
            double sum = 0.0;

            // Main loop
            for (int i = -m; i <= m; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    DValues[k] = v * d.Value(i, k + 1, u);        // Call Spread (given) as 'w' is set to '1'
                    // No finite double exceeds MaxValue, so these tests only turn +infinity into
                    // MaxValue. NaN passes unchanged.
                    if (DValues[k] > double.MaxValue)                 // Put to extreme value
                    {
                        DValues[k] = double.MaxValue;
                    }
                    // double.MinValue is the most negative finite double, so this maps -infinity
                    // to it.
                    if (DValues[k] < double.MinValue)
                    {
                        DValues[k] = double.MinValue;
                    }

                    EValues[k] = e.Value(i, k + 1, u);
                    if (EValues[k] > double.MaxValue)
                    {
                        EValues[k] = double.MaxValue;
                    }
                    if (EValues[k] < double.MinValue)
                    {
                        EValues[k] = double.MinValue;
                    }

                    FValues[k] = f.Value(i, k + 1, u);
                    if (FValues[k] > double.MaxValue)
                    {
                        FValues[k] = double.MaxValue;
                    }
                    if (FValues[k] < double.MinValue)
                    {
                        FValues[k] = double.MinValue;
                    }

                    // The exponent weight is w1 for u = 1 and w2 for u = 2.
                    expB[k] = Math.Exp((u == 1 ? w1 : w2) * b.Value(i, k + 1));
                    if (expB[k] > double.MaxValue)
                    {
                        expB[k] = double.MaxValue;
                    }
                    if (expB[k] < double.MinValue)
                    {
                        expB[k] = double.MinValue;
                    }

                    // Each row holds N2(D, E) and N2(D, F) for branch k.
                    N2DValues[2 * k] = N2D.Cumulative(DValues[k], EValues[k]);
                    N2DValues[2 * k + 1] = N2D.Cumulative(DValues[k], FValues[k]);
                }
                // Branch 1 enters with a plus sign and branch 2 with a minus sign, each weighted
                // by its exp(B) factor.
                sum += expB[0] * (N2DValues[0] - N2DValues[1]) - expB[1] * (N2DValues[2] - N2DValues[3]);
            }
            return sum;
        }

        // Define W process between: i, t and t2, portion of asset 1 and 2
        public W(int n, int v_, Asset asset2, double vol1, double corr, B b_, D d_, E e_, E f_)
        {
            m = n;
            v = v_;
            b = b_;
            d = d_;
            e = e_;
            f = f_;

            // The ultimate maturity comes from d, so d, e and f must share the time axis.
            t = d.GetT();           // Red option's ultimate maturity

            rho = corr;             // Correlation between two assets

            if (v != 1 && v != -1)
            {
                throw new Exception("v==1 || v==-1 not satisfied: W");
            }

            if (vol1 < 0.0)
            {
                throw new Exception("vol1 < 0: W");
            }

            if (!(-1.0 <= corr) && !(corr <= 1.0))
            {
                throw new Exception("-1 <= corr <= 1 not satisfied: W");
            }

            double t1 = e.GetT();

            // Red option's first maturity < 0 || > Red option's ultimate maturity
            if (!(0.0 <= t1 && t1 <= t))
            {
                // t1 is e's maturity and must lie in [0, t] so the square-root ratio below stays
                // in [0, 1].
                throw new Exception("0 <= t1 && t1 <= t not satisfied: W");
            }

            // Example: rho = 0.5, t1 = 1, t = 4, v = 1 gives -0.25.
            double InvCDFRho = -v * rho * Math.Sqrt(t1 / t);

            N2D = new NormalDistribution2D(InvCDFRho);

            double corrSigma1XSigma2 = corr * vol1 * asset2.Vol();
            double commonExp = asset2.Drift() + 0.5 * corrSigma1XSigma2;
            // Only vol2 squared, with no time factor.
            double sigma2SqT = asset2.Vol()*asset2.Vol();

            // Keeps w1 and w2 finite when vol2 is zero.
            if (DoubleExtension.EqualTo(sigma2SqT, 0.0, 1e-13))
            {
                sigma2SqT = 1.0e-15;
            }

            // Example: drift 0.03, corr * vol1 * vol2 = 0.02, vol2 = 0.2 give commonExp = 0.04, w1
            // = 1.25 and w2 = 0.75.
            w1 = (commonExp + 0.5 * corrSigma1XSigma2) / sigma2SqT;
            w2 = (commonExp - 0.5 * corrSigma1XSigma2) / sigma2SqT;
        }

    }

    /// <summary>
    /// Adds a third normal dimension from g and h, giving four trivariate terms per branch instead
    /// of two bivariate ones.
    /// </summary>
    class W2 : W          // shortest barrier observation period
    {
        private E g;
        private E h;
        private NormalDistribution3D N3D;

        public override double Value(int u)
        {
            if (u != 1 && u != 2)
            {
                throw new Exception("Wrong u: W2");
            }

            double[] DValues = new double[2];                   // D(u,m,k)
            double[] EValues = new double[2];                   // E(u,m,k)
            double[] FValues = new double[2];                   // F(u,m,k)
            double[] expB = new double[2];                      // Exp(B(n-1+j,m,k)) Deterministic at t
            double[] N3DValues = new double[8];

            // g and h are evaluated once at node 0, branch 1, because they do not change inside
            // the sum.
            double gValue = g.Value(0, 1, u);
            if (gValue > double.MaxValue)                 // Put to extreme value
            {
                gValue = double.MaxValue;
            }
            if (gValue < double.MinValue)
            {
                gValue = double.MinValue;
            }

            double hValue = h.Value(0, 1, u);
            if (hValue > double.MaxValue)                 // Put to extreme value
            {
                hValue = double.MaxValue;
            }
            if (hValue < double.MinValue)
            {
                hValue = double.MinValue;
            }

            double sum = 0.0;

            // Main loop
            for (int i = -m; i <= m; i++)
            {
                for (int k = 0; k < 2; k++)
                {
                    DValues[k] = v * d.Value(i, k + 1, u);
                    if (DValues[k] > double.MaxValue)                 // Put to extreme value
                    {
                        DValues[k] = double.MaxValue;
                    }
                    if (DValues[k] < double.MinValue)
                    {
                        DValues[k] = double.MinValue;
                    }

                    EValues[k] = e.Value(i, k + 1, u);
                    if (EValues[k] > double.MaxValue)
                    {
                        EValues[k] = double.MaxValue;
                    }
                    if (EValues[k] < double.MinValue)
                    {
                        EValues[k] = double.MinValue;
                    }

                    FValues[k] = f.Value(i, k + 1, u);
                    if (FValues[k] > double.MaxValue)
                    {
                        FValues[k] = double.MaxValue;
                    }
                    if (FValues[k] < double.MinValue)
                    {
                        FValues[k] = double.MinValue;
                    }

                    expB[k] = Math.Exp((u == 1 ? w1 : w2) * b.Value(i, k + 1));
                    if (expB[k] > double.MaxValue)
                    {
                        expB[k] = double.MaxValue;
                    }
                    if (expB[k] < double.MinValue)
                    {
                        expB[k] = double.MinValue;
                    }

                    N3DValues[4 * k] = N3D.Cumulative(DValues[k], EValues[k], gValue);
                    N3DValues[4 * k + 1] = N3D.Cumulative(DValues[k], FValues[k], gValue);
                    N3DValues[4 * k + 2] = N3D.Cumulative(DValues[k], EValues[k], hValue);
                    N3DValues[4 * k + 3] = N3D.Cumulative(DValues[k], FValues[k], hValue);
                }
                // Follows the pattern N3(D,E,g) - N3(D,F,g) - N3(D,E,h) + N3(D,F,h), with the same
                // branch signs as W.
                sum += expB[0] * (N3DValues[0] - N3DValues[1] - N3DValues[2] + N3DValues[3]) - expB[1] * (N3DValues[4] - N3DValues[5] - N3DValues[6] + N3DValues[7]);
            }
            return sum;
        }

        public W2(int n, int v, Asset asset2, double vol1, double corr, B b, D d, E e, E f, E g_, E h_) :
            base(n, v, asset2, vol1, corr, b, d, e, f)
        {
            g = g_;
            h = h_;

            double t1 = g.GetT();       // shorter barrier observation period's maturity
            double t2 = e.GetT();       // longer barrier observation period's maturity

            // g's maturity may not exceed e's, which in turn may not exceed d's.
            if (!(0.0 <= t1 && t1 <= t2 && t2 <= t))
            {
                throw new Exception("0 <= t1 && t1 <= t2 && t2 <= t not satisfied: W2");
            }

            // Example: rho = 0.5, v = 1, t1 = 1, t2 = 2, t = 4 give -0.354, -0.25 and 0.707.
            double InvCorrT = -v * rho * Math.Sqrt(t2 / t);
            double InvCorrT1T2 = -v * rho * Math.Sqrt(t1 / t);
            double corr2 = Math.Sqrt(t1 / t2);

            N3D = new NormalDistribution3D(InvCorrT, InvCorrT1T2, corr2);
        }

    }
    #endregion
}
