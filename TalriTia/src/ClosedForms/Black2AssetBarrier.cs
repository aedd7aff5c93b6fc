using TalriTia.Maths.Distributions;
using System;

namespace TalriTia.ClosedForms
{
    public class Black2AssetBarrier
    {
        private double t;
        private double t1;
        private double t2;
        private double r;

        private double S1;
        private double S2;

        private double vol1;
        private double vol2;

        private double q1;
        private double q2;

        private double corr;
        private double K;
        private double v;

        private double H;
        private double L;

        private int n;

        /// <summary>
        /// inputs for the black two asset barrier
        /// </summary>
        /// <param name="t_"> Current time </param>
        /// <param name="t1_"> Observation start time </param>
        /// <param name="t2_"> Observation end time </param>
        /// <param name="r_"> Rate</param>
        /// <param name="S1_"> The first asset spot </param>
        /// <param name="S2_"> The second asset spot </param>
        /// <param name="vol1_"> The first asset vol </param>
        /// <param name="vol2_"> The second asset vol </param>
        /// <param name="q1_"> The first asset dividend yield </param>
        /// <param name="q2_"> The second asset dividend yield </param>
        /// <param name="corr_"> The correlation between the two assets </param>
        /// <param name="K_"> The strike </param>
        /// <param name="isCall"> Is it a call </param>
        /// <param name="H_"> The barrier up </param>
        /// <param name="L_"> The barrier down </param>
        /// <param name="n_"> Sum limit - use at least 100 </param>
        /// <param name="m"> 0 if barrier monitored continuously </param>
        public Black2AssetBarrier(double t_,double t1_, double t2_, double r_
            , double S1_, double S2_, double vol1_, double vol2_
            , double q1_, double q2_, double corr_, double K_, bool isCall, double H_, double L_, int n_,int m)
        {
            t = t_;
            t1 = t1_;
            t2 = t2_;
            r = r_;

            S1 = S1_;
            S2 = S2_;

            vol1 = vol1_;
            vol2 = vol2_;

            q1 = q1_;
            q2 = q2_;

            corr = corr_;
            K = K_;
            v = isCall ? 1 : -1;

            H = H_;
            L = L_;

            n = n_;





            //throw all the required checks
            if (!(0 <= t1 && t1 < t2 && t2 <= t))
            {
                throw new Exception("0 <= t1 < t2 <= t not satisfied in Black2AssetBarrier");
            }

            if (!(0 < S1))
            {
                throw new Exception("0 < S1 not satisfied in Black2AssetBarrier");
            }

            if (!(0 < S2))
            {
                throw new Exception("0 < S2 not satisfied in Black2AssetBarrier");
            }

            if (!(0 <= vol1))
            {
                throw new Exception("0 <= vol1 not satisfied in Black2AssetBarrier");
            }

            if (!(0 <= vol2))
            {
                throw new Exception("0 <= vol2 not satisfied in Black2AssetBarrier");
            }



            if (!(-1 <= corr && corr <= 1))
            {
                throw new Exception("-1 <= corr <= 1 not satisfied in Black2AssetBarrier");
            }

            if (!(0 <= K))
            {
                throw new Exception("0 <= K not satisfied in Black2AssetBarrier");
            }

            if (!(0 <= L && L <= H))
            {
                throw new Exception("0 <= L <= H not satisfied in Black2AssetBarrier");
            }

            //if we want the adjusted barrier
            if (m != 0)
            {
                // With m discrete observations the barriers are widened by exp(0.5826 * vol2 *
                // sqrt((t2 - t1)/m)). For example, vol2 = 0.2, t2 - t1 = 1 and m = 252 give about
                // 1.0074, so H = 110 becomes about 110.81.
                double zetaAdjust = System.Math.Exp(0.5825971579390107 * vol2 * System.Math.Sqrt((t2 - t1) / m));
                H *= zetaAdjust;
                L /= zetaAdjust;
            }


            // This test uses the widened barriers, the same ones PV tests; PV returns 0 before
            // vol2 is used.
            if (!(L < S2 && S2 < H))
            {
                vol2 = 0;
            }


        }

        /// <summary>
        /// close form price of the black scholes 2 assets barrier knock-out option
        /// Fisrt Asset is an exchange for the second
        /// Ref 'Rubinstein Twoasset-Anticipaying-Barrier-Options.pdf'
        /// </summary>
        /// <returns>
        /// The price
        /// </returns>
        public double PV()
        {
            //two cases

            //1
            if(!(L < S2 && S2 < H))
            {
                // The second asset is at or outside a barrier, so the knock-out is worth nothing.
                return 0;
            }

            //2

            Asset a = new Asset(S1, vol1, q1, r);
            Asset b = new Asset(S2, vol2, q2, r);  
            B BB = new B(S2, H, L);
            D D = new D(t, a, K, vol2, corr, BB);
            E E_1 = new E(t2, b, H, vol1, corr, BB);
            E E_2 = new E(t2, b, L, vol1, corr, BB);
            
            W W;

            //option is simple
            if (DoubleExtension.EqualTo(t1, 0, 1e-13))
            {
                // Observation starting at time 0 needs no terms at t1; otherwise W2 also gets E
                // terms at t1 with an empty B.
                W = new W(n, (int)v, b, vol1, corr, BB, D, E_1, E_2);
            }
            else
            {
                E tmp1 = new E(t1, b, H, vol1, corr, new B());
                E tmp2 = new E(t1, b, L, vol1, corr, new B());
                W = new W2(n, (int)v, b, vol1, corr, BB, D, E_1, E_2, tmp1, tmp2);
            }
            
            // v = +1 for a call and -1 for a put; S1 is discounted at q1 and K at r, both over t.
            return v * (S1 * Math.Exp(-q1 * t) * W.Value(1) - K * Math.Exp(-r * t) * W.Value(2));
        }
    }

    ///<summary>
    /// The asset class
    /// </summary>
    internal class Asset
    {
        private double S;
        private double sigma;

        private double mu1;
        private double mu2;

        public Asset(double S_, double sigma_, double div, double r)
        {
            S = S_;
            sigma = sigma_;
            mu1 = r - div;
            // mu1 is the forward drift r - div; mu2 subtracts sigma^2/2 to give the log drift
            // returned by Drift.
            mu2 = mu1 - 0.5 * sigma * sigma;

            if (!(0 < S))
            {
                throw new Exception("S <= 0 in Asset class");
            }

            if (!(0 <= sigma))
            {
                throw new Exception("sigma < 0 in Asset class");
            }
        }

        public double Spot()
        {
            return S;
        }

        public double Vol()
        {
            return sigma;
        }

        public double Drift()
        {
            return mu2;
        }

        public double LogRatio(double x, double t)
        {
            if (!(0 <= x))
            {
                throw new Exception("x < 0 in Asset class");
            }

            // For x = 0 the log would be infinite, so double.MaxValue is returned instead.
            if (!DoubleExtension.EqualTo(x, 0, 1e-13))
            {
                return Math.Log(S / x) + mu1 * t;
            }
            else
            {
                return double.MaxValue;
            }
        }
    }

    internal class B
    {
        double bH;
        double bH_L;

        public B()
        {
            // The default form holds zeros; PV uses it for the terms at t1.
            bH = 0;
            bH_L = 0;
        }

        public B(double S, double H, double L)
        {
            if (!(0 <= L && L <= H))
            {
                throw new System.Exception("0 <= L <= H not satisfied: B");
            }

            // ln(H/L) is 0 when the barriers coincide and double.MaxValue when L is 0; H = 120 and
            // L = 80 give 0.405.
            bH_L = DoubleExtension.EqualTo(H, L, 1e-13)
                ? 0
                : (DoubleExtension.EqualTo(L, 0, 1e-13) ? double.MaxValue : Math.Log(H / L));

            if (!(0 < S))
            {
                throw new System.Exception("S <= 0: B");
            }

            // ln(H/S) is 0 when spot sits on H.
            this.bH = DoubleExtension.EqualTo(H, S,1e-13)
                ? 0
                : (DoubleExtension.EqualTo(H, 0, 1e-13) ? double.MinValue : Math.Log(H / S));
        }

        /// <summary>
        /// Probability / Tanh(negative half beta) in Rubinstein's notation
        /// </summary>
        /// <param name="i"> multiplier </param>
        /// <param name="k"> choice </param>
        /// <returns> Value of the function </returns>
        public double Value(int i, int k)
        {
            if (k != 1 && k != 2)
            {
                throw new System.Exception("k is wrong: B");
            }
            // k = 1 gives 2 i ln(H/L); k = 2 gives 2 (ln(H/S) - i ln(H/L)). With H = 120, L = 80,
            // S = 100 and i = 1, these are 0.811 and -0.446.
            return 2 * (k == 1 ? i * bH_L : bH - i * bH_L);
        }
    }
}
