/*
 * Simulates one path of a spot ratio X and a variance V on a time grid. SetParameters must run
 * first; it fills derived constants and passes theta, a and gamma to the square-root process.
 * SetTimeDependency optionally attaches a piecewise-constant phi, which SetDiscretizationGrid then
 * samples onto the grid. BuildMonteCarloPath fills the whole variance path from Brownian factor 1,
 * then steps X using factor 0 with an Euler or Andersen log update.
 */
using System;
using System.Linq;
using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Valuation;

namespace TalriTia.Processes
{
	/// <summary>
	// Summary description for HestonProcess.
	/// </summary>
	public class HestonProcess : StochasticVolatilityProcess
	{
		/// <summary>
		/// Parameters
		/// </summary>
		HestonSpotDiscretization spotDisc;
		SquareRootProcess sqp;
		double sigma;
		double rho;
		double a;
		double theta;
		double aTheta;
		double gamma;
		double sqrtmRho2;
		double mRho2;
		double[] tPhi;
		double[] phi;
		double[] phiMC;
		bool isTimeDependent;
        double s2;

		public HestonProcess(HestonFX model)
		{
			spotDisc = SpotDiscretization(model.SpotDiscretization);
			sqp = SquareRootProcessFactory.Get(model.VolatilityDiscretization);
		}

		public override void SetParameters(double[] p)
		{
			sigma = p[0];
			rho = p[1];
			theta = p[2];
			a = p[3];
			gamma = p[4];

			sqp.SetParameters(theta, a, gamma);

			aTheta = a*theta;
            s2 = Math.Pow(sigma, 2.0);
            mRho2 = 1.0-Math.Pow(rho, 2.0);
			sqrtmRho2 = Math.Sqrt(mRho2);
			// This clears any earlier time dependency, so SetTimeDependency must come after this
			// call and before SetDiscretizationGrid.
			isTimeDependent = false;
		}

        public void SetTimeDependency(double[] tPhiGrid, double[] phiGrid)
		{
			tPhi = tPhiGrid;
			phi = phiGrid;
			isTimeDependent = true;
		}

		public override void SetDiscretizationGrid(double[] tGrid_)
		{
			base.SetDiscretizationGrid(tGrid_);
			if (isTimeDependent)
			{
				phiMC = new double[nGrid];
				double eps = 1.0e-8;
				for (int i = 0; i<nGrid; i++) {
					double t = tGrid[i];
					// Times before zero take the first phi, and times after the last knot take the
					// last phi; in between, the value comes from the knot index the search
					// returns.
					if (t<0.0) {
						phiMC[i] = phi[0];
					} else if (t>tPhi.Back()) {
						phiMC[i] = phi.Back();
					} else {
						int idx = tPhi.UpperBound(t, eps) - 1;
						phiMC[i] = phi[idx];
					}

				}
			}
		}

        public override void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm)
        {
            // X and V both start at 1.0, so XGrid holds multiples of the starting spot.
            double X = 1.0;
            double V = 1.0;
            XGrid[0] = X;
            volGrid[0] = V;
            double lastT = 0.0;

            bm.BuildPath(uniform);
            for (int i = 1; i < nGrid; i++)
            {
                double t = tGrid[i];
                double dT = t - lastT;
                // The variance path is finished first because the Andersen branch needs volGrid[k]
                // at the end of each step as well as at its start.
                V = sqp.DiscretizeStep(V, dT, bm.GetIncrement(i - 1, 1));
                volGrid[i] = V;
                lastT = t;
            }

            lastT = 0.0;
            for (int k = 1; k < nGrid; k++) {
                double t = tGrid[k];
                double dT = t-lastT;
                double phiVal,dTPhi;
                if (isTimeDependent)
                {
                    // phi is taken at the left end of each step, so the last grid entry of phiMC
                    // is never read.
                    phiVal = phiMC[k - 1];
                    dTPhi = phiVal * dT;
                } else {
                    phiVal = 0.0; 
                    dTPhi = 0.0;
                }
 
				if (spotDisc == HestonSpotDiscretization.Euler)
				{
					// Negative variance is floored at zero before the square root. The step is
					// log-Euler: -0.5·s2·V·dT plus sigma·sqrt(V) times a normal that mixes both
					// factors through rho.
					double xv = Math.Max(volGrid[k-1],0.0);
					double integratedVol = 0.5*s2*xv*dT;
					double corrSeed = bm.GetIncrement(k-1, 0);
					if (isTimeDependent)
					{
	                    integratedVol += 0.5*s2*dTPhi;
	                    double corrMod = rho*Math.Sqrt(xv)*bm.GetIncrement(k-1,1);
	                    double corrOrth = Math.Sqrt(mRho2*xv+phiVal)*corrSeed;
	                    X *= Math.Exp(-integratedVol+sigma*(corrMod+corrOrth));
					} else {
	                    double corr = rho*bm.GetIncrement(k-1, 1)+sqrtmRho2*corrSeed;
	                    X *= Math.Exp(-integratedVol+sigma*Math.Sqrt(xv)*corr);
					}
				}

				else if (spotDisc == HestonSpotDiscretization.Andersen)
				{
					double vk = volGrid[k-1];
					double vkp = volGrid[k];
					double intVol = 0.5*(vk+vkp)*dT;
					// The correlated part of the move comes from the variance change itself, k3 =
					// k2·(V_k+1 − V_k − a·theta·dT), rather than from a fresh draw. k4 uses only
					// factor 0 with the trapezoidal variance average intVol/dT.
					double k2 = (sigma*rho)/gamma;
					double k1 = (0.5*s2-a*k2)*intVol;
					if (isTimeDependent)
					{
                        k1 += 0.5*s2*dTPhi;
					}
					double k3 = k2*(vkp-vk-aTheta*dT);
					double k4 = sigma*Math.Sqrt(mRho2*intVol/dT+phiVal)*bm.GetIncrement(k-1,0);
					X *= Math.Exp(-k1+k3+k4);
				}
				else
					throw new Exception("Unknown discretization scheme in Heston");
                XGrid[k] = X;
                lastT = t;
            }
        }

		private HestonSpotDiscretization SpotDiscretization(string type)
		{
			switch (type)
			{
				case "Euler":
					return HestonSpotDiscretization.Euler;
				case "Andersen":
					return HestonSpotDiscretization.Andersen;
				default:
					throw new Exception("Unknown spot discretization scheme in Heston model");
			}
		}
	}
}
