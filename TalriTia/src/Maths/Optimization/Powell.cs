using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Optimization
{
	/// <summary>
	/// Description of Powell.
	/// </summary>
	public class Powell : OptimizerIndividual
	{
		/// <summary>
		/// Per-coordinate scale: a line step of s moves p[i] by s*magnitude[i]*xit[i].
		/// </summary>
		double[] magnitude;
		double ftol;
		double fret, fp;
		int dim;
		double[][] xi;
		Brent min1dim;
		private const double TINY = 1.0e-25;

		public Powell(int maxFunctionEvals_, int maxIter_, double[] magnitude_, double ftol_): base(maxFunctionEvals_, maxIter_)
		{
			magnitude = magnitude_.Copy();
			ftol = ftol_;
			dim = magnitude.Length;
 
			
			// Every line search looks for a step multiplier in [-2, 2], starting from 0, which is
			// the current point.
			int maxIter = 1000000;
			double tol = 1.0e-8;
			double ax = -2.0;
			double mid = 0.0;
			double cx = 2.0;
			min1dim = new Brent(maxFunctionEvals_, maxIter, ax, cx, tol);
			min1dim.SetInitialPoint(VectorAlgebra.MakeVector(mid));
		}

		public override Point Minimize(Fitness f)
		{
			double fptt;
			double[] p = new double[dim];
			double[] pt = new double[dim];
			double[] ptt = new double[dim];
			double[] xit = new double[dim];

			// Initialize also resets the direction set to the identity, so directions never carry
			// over between calls.
			Initialize(f);
			p = initPoint.Coordinate.Copy();
			pt = p.Copy();
			fret = f.Value(p);

			bestEver = new Point(p, fret);
			recordList.Clear();
			recordList.Add(new Record(f.Evals, fret));

			// Start pf main loop
			for (int iter = 0; ; iter++) {
				fp = fret;

				int ibig = 0;
				double del = 0.0;

				for (int i = 0; i < dim; i++) //In each iteration, loop over all ireectionsin the set
				{
					// Copy current direction out of xi
					for (int j = 0; j < dim; j++)
						xit[j] = xi[j][i];

					fptt = fret;
					// linmin moves p to the line minimum, scales xit by the step taken and sets
					// fret.
					linmin(ref p, ref xit, ref fret, f); /* remember that linmin takes fet and p by reference to
                                                    * alter there values during there minimization routine
                                                    * along the direction xit */

					if ((fptt - fret) > del) //keep track of the best direction to eliminate in future  iterations
						{
						del = fptt - fret; // amount of decrease the fucntion...
						// Stored one-based. The direction with the largest single decrease is the
						// one that may be replaced.
						ibig = i+1; // nibe that i+1 -> so that we get a value greater than zero, which we will use
                                    // to index into vector xi[] to eliminate the best direction from to our direction
						//matrix via shift
					    }
				}

				best = new Point(p, fret);
				if(best.Fitness < bestEver.Fitness)
				{
					bestEver = best.Copy();
					recordList.Add(new Record(f.Evals, bestEver.Fitness));
				}

				// Convergence is checked after a full sweep and before extrapolating.
				if (Termination(f, iter))
				{
					break;
				}

				for (int j = 0; j < dim; j++) // Construct average direction and new starting anchor by swapping...
				{
					// ptt = 2p - pt extrapolates through the sweep. For pt = 1 and p = 2, ptt = 3.
					// xit is divided by magnitude so linmin's scaling reproduces the actual
					// displacement.
					ptt[j] = 2.0 * p[j] - pt[j];
					xit[j] = (p[j] - pt[j])/magnitude[j];// Save oldstart point in pt, and the direction traveling...
					pt[j] = p[j];
				}

				fptt = f.Value(ptt); // the value at the new point...

				if (fptt < fp)
				{

					double t = (fp - fret - del);
					double c = (fp - fptt);
					// Powell's test: the averaged direction is only adopted when it is likely to
					// help and will not make the set degenerate.
					if (2.0 * (fp - 2.0 * fret + fptt) * t * t-del * c * c < 0.0)
					{
						linmin(ref p, ref xit, ref fret, f);
						for (int j = 0; j < dim; j++) { // Update the direction set...
							// The direction of largest decrease is dropped, the last one takes its
							// slot, and the new direction goes last.
							xi[j][ibig-1] = xi[j][dim-1];
							xi[j][dim-1] = xit[j];
						}
					}
				}
			}
			best = new Point(p, fret);
			FunctionEvals = f.Evals;
			return best.Copy();
		}

		public override void Initialize(Fitness f, bool enforceConstraint = true)
		{
			base.Initialize(f, enforceConstraint); 
			// The init direction space is usually set to be the idential directions repsenting the closed Euclid. Dsitance

			xi = new double[dim][]; 

			for (int i = 0; i < dim; i++) //assur xi is the identity in n dims (where n = dim)
			{ //initial direction set
				double[] vec = new double[dim];
				for(int j = 0; j < dim; j++)
				{
					if (j == i)
						vec[j] = 1.0; // unit length along the direction i
					else
						vec[j] = 0.0; // zero in all other directions
				}

				xi[i] = vec; // save the directions in the lookup table
			}
		}

		protected override bool Termination(Fitness f, int i)
		{
			bool teriminate = base.Termination(f,i);
			if (2.0*(fp - fret) <= (ftol*(Math.Abs(fp) + Math.Abs(fret)) + TINY))
				teriminate = true;

			return teriminate;
		}

		//Normal output of this function is fret and p (the vector )
		void linmin(ref double[] p, ref double[] xit, ref double fret, Fitness f)
		{
			SubFunc subF = new SubFunc(f, p, xit, magnitude); //so brent can operate on the subfunction

			//preform the brent minimization - call him min1dim
			Point tmp = min1dim.Minimize(subF);

			//retrive delta, or the solution from brent - it will have 1 element for a single dimension problem...
			//So we just index into it to get the point
			double xx = tmp.Coordinate[0];

			//get the minimum...
			fret = tmp.Fitness;

			for (int i = 0; i < dim; i++)
			{
				xit[i] *= xx;
				// Together with 1174 this moves p by step*magnitude*direction, matching SubFunc.
				p[i] += magnitude[i] * xit[i];
			}
		}
	}

	/// <summary>
	/// One-dimensional slice f(p0 + x*magnitude*direction). Copies are taken, so later changes to p
	/// or xit do not move the line.
	/// </summary>
	class SubFunc : Fitness
	{
		Fitness f;
		double[] p0, direction, magnitude;
		public SubFunc(Fitness f_, double[] p0_, double[] direction_, double[] magnitude_): base(null, null, false)
		{
			f = f_;
			p0 = p0_.Copy();
			direction = direction_.Copy();
			magnitude = magnitude_.Copy();
		}
		public override double Value(double[] x)
		 {
			double xx = 0;
			double[] temp = p0.Copy();

			int ss = temp.Length;
			xx = x[0];

			for (int i = 0; i < ss; ++i)
			{
				temp[i] += xx * magnitude[i] * direction[i];
			}
			return f.Value(temp); // Makes sense, get the solution form powels attempted soluation...
		}
	}
}
