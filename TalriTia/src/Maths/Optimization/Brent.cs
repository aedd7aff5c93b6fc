using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Optimization
{
	/// <summary>
	/// Description of Brent.
	/// </summary>
	public class Brent : OptimizerIndividual
	{
		double ax, cx, tol;
		double a, b, x, xm;
		double tol1, tol2;
		double fx;
		/// <summary>
		/// (3 - sqrt 5)/2, the golden-section fraction of the larger subinterval.
		/// </summary>
		private const double CGOLD = 0.381966;
		/// <summary>
		/// Keeps the tolerance positive when x is exactly zero.
		/// </summary>
		private const double ZEPS = 1e-18;
		int iterations;

		public Brent(int maxFunctionEvals_, int maxIter_, double ax_, double cx_, double tol_): base(maxFunctionEvals_, maxIter_)
		{
			ax = ax_;
			cx = cx_;
			tol = tol_;
		}

		/// <summary>
		/// Searches [min(ax,cx), max(ax,cx)], starting from the first coordinate of the initial
		/// point, which should lie inside that interval.
		/// </summary>
		public override Point Minimize(Fitness f)
		{
			double d = 0.0;
			double e = 0.0;
			double etmp, fu, fv, fw, p, q, r, u, v, w;

			//Make sure the first parabolic fit takes place in the right direction!
			a = (ax < cx ? ax : cx);
			b = (ax > cx ? ax : cx);

			//save what we need in our data members for use with member functions...
			Initialize(f);

			//initialize our values
			w = v = x;
			fw = fv = fx = f.Value(VectorAlgebra.MakeVector(x));
			int iter;

			for (iter = 0; !Termination(f,iter); iter++) {
				// A parabola is only tried once the step before last was larger than tol1.
				if (Math.Abs(e) > tol1) {
					// construct a trial parabolic fit
					r = (x - w)*(fx - fv);
					q = (x - v)*(fx - fw);
					p = (x - v)*q - (x - w)*r;
					q = 2.0*(q - r);

					if (q > 0.0)
						p = -p;

					q = Math.Abs(q);

					etmp = e;
					e = d;

					// Falls back to golden section if the parabolic step is not under half the
					// step before last, or lands outside (a, b).
					if (Math.Abs(p) >= Math.Abs(0.5 * q * etmp) || (p <= q*(a-x)) || (p >= q*(b-x)))
					{
						//the above condiditon determine wheter the parabolic step is acceptable
						//or if the golden section step should be used
						d = CGOLD * (e = (x >= xm ? a - x : b - x));
					} else {
						// take the par step
						d = p / q;
						u = x + d;
						// Keeps trial points at least tol2 away from either end of the bracket.
						if (u - a < tol2 || b - u < tol2)
							d = NumericalRecipes.SIGN(tol1, xm-x);
					}
				} else {
					// make a golden section step..
					d = CGOLD * (e = (x >= xm ? a - x : b - x));
				}

				// Never evaluates closer than tol1 to x, because such points carry no usable
				// information.
				u = (Math.Abs(d) >= tol1 ? x + d : x + NumericalRecipes.SIGN(tol1, d));

				// just getting the evaluation of the function at the new point
				fu = f.Value(VectorAlgebra.MakeVector(u));
 
				//All cases of placing the new point, gives us a new interval to search in
				if (fu <= fx) {
					if (u >= x)
						a = x;
					else
						b = x;

					NumericalRecipes.shft3(ref v, ref w, ref x, u);
					NumericalRecipes.shft3(ref fv, ref fw, ref fx, fu);
				} else {
					if (u<x)
						a = u;
					else
						b = u;

					// w and v are kept as the second and third best points, which feed the next
					// parabola.
					if (fu <= fw || w == x)
					{
						v = w;
						w = u;
						fv = fw;
						fw = fu;
					} else if (fu <= fv || v == x || v == w) {
						v = u;
						fv = fu;
					}
				}

				best = new Point(VectorAlgebra.MakeVector(x), fx);
			}

			iterations = iter;

			return new Point(VectorAlgebra.MakeVector(x), fx);
		}

		public override void Initialize(Fitness f, bool enforceConstraint = true)
		{
			base.Initialize(f, enforceConstraint);
			x = initPoint.Coordinate[0];

		}

		protected override bool Termination(Fitness f, int i)
		{
			bool term = base.Termination(f,i);

			xm = 0.5 * (a + b);
			// Termination also refreshes xm, tol1 and tol2, which the loop body reads, so it must
			// run before each step. tol1 = tol*|x| + ZEPS.
			tol2 = 2.0 * (tol1 = tol * Math.Abs(x) + ZEPS);

			// Stops once the bracket has shrunk around x to about twice tol1.
			if (Math.Abs(x - xm) <= (tol2-0.5*(b-a))) {
				term = true;
			}

			return term;
		}

		public int NumberIterations()
		{
			return iterations;
		}

	}
}
