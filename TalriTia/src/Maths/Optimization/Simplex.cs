using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Optimization
{
	/// <summary>
	/// Description of Simplex.
	/// </summary>
	public class Simplex : OptimizerIndividual
	{
		double[] dels;
		double[] simplexValue;
		double[][] simplexPoint;
		double ftol;
		double rtol;

		int dim;
		int nPoints;
		private const double TINY = 1.0e-10;

		/// <summary>
		/// dels gives the initial offset per coordinate. The simplex has dim + 1 vertices.
		/// </summary>
		public Simplex(int maxFunctionEvals_, int maxIter_, double[] dels_, double ftol_): base(maxFunctionEvals_, maxIter_)
		{
			dels = dels_.Copy();
			ftol = ftol_;
			dim = dels.Length;
			nPoints = dim + 1;
			simplexPoint = new double[nPoints][].SetSize(dim);
			simplexValue = new double[nPoints];
		}

		public override Point Minimize(Fitness f)
		{
			Initialize(f);

			//pseudo code
			//1. Evaluate all the points of the simplex using the file passed in earlier to this function
			//2. if the distance are too close together then stop , and return the current point
			//3. Attempt to reflect the point oposite of the worst point
			//				--if this value is better than the current value, then attempt to expand the simplex in the direction of
			//                  the reflection
			//					-- if this value is better than the reflection value, thenw swap the point with this point on the simplex
			//				--else swap the relfection in for the point which has a higher value
			//      --this algorithm about tested without other constraints...
			//4. If the reflection is no good, then attempt to contract the simplex in a positive direction in the valleys,
			//      If the contraction is better than the higher point asre far away then contract the sumplex, and try again
			//   If the contraction is worse, then keep the contraction and again compress the simplex.  After many compresiosn
			//      of the simplex toward a possible minimum, then stop when the simplex is small enough

			int jj, iLow, iHigh, iNew;
			double fNew, rTest;
			double[] psum = new double[dim];

			//Evaluate the initial vertex of the simplex
			// note that points in the simplex are rows of matrix p = [simplexPoint[j][i]] (corrisponds to VIN in FORTRAN)
			// row j represents a point, where the columns are values for varibales along each axis orthogonal in a 
			// cartesian product basis for the volume of the simplex...

			get_psum(simplexPoint, ref psum);

			// Each vertex is evaluated once. After this, psum must stay equal to the column sums
			// of simplexPoint, which amotry maintains incrementally.
			jj=0; 
			while (jj < nPoints)
			{
				simplexValue[jj] = f.Value(simplexPoint[jj]);//resets the fret value for each function evaluation...
				jj += 1;
			}

			best = SelectBestSimplex();
			bestEver = best.Copy();
			recordList.Clear();
			recordList.Add(new Record(f.Evals, bestEver.Fitness));


			for(int iter =0; iter < maxIter; iter++) 
			{
				//initial hi, < lo... - all the points on the simplex have the same value f(P(i)) = SimplexValue[i]
				iLow = 0;

				// using the saved values to check against the vertex at midpoints...
				if (simplexValue[0] > simplexValue[1]) 
				{
					//first and second value, depeneding on how they are ranked -> we take the higher and lower values -> make them high and low
					iNew = 1;
					iHigh = 0;
				} 
				else 
				{
					iNew = 0;
					iHigh = 1;
				}

				// After this loop, iLow is the best vertex, iHigh the worst and iNew the second
				// worst. At least two vertices are needed, so dim >= 1.
				jj = 0;
				// rank the points from min to max, in the upcoming loop
				while ( jj < nPoints) 
				{

					//if the current value is better than the minimum, then make sure the current point is the min
					if (simplexValue[jj] <= simplexValue[iLow])
						iLow = jj;

					//make sure the current point is a max, if the iHigh is below the rest of the  values (j)
					if (simplexValue[jj] > simplexValue[iHigh]) {
						//save the old high one as iNew
						iNew = iHigh;
						//make the current point the new iHigh
						iHigh = jj;
					} else if (simplexValue[jj] > simplexValue[iNew] && jj != iHigh) {
						//must have had values for the three points, to make the algorithm work...
						iNew = jj;
					}

					jj += 1;
				}
				//now we can calc our relative error from our co-domain stuff..which is the simplex value array is
				// in this case

				rtol = 2.0 * Math.Abs(simplexValue[iHigh] - simplexValue[iLow])/(Math.Abs(simplexValue[iHigh]) + Math.Abs(simplexValue[iLow]) + TINY);

				best = SelectBestSimplex();
				if(best.Fitness < bestEver.Fitness)
				{
					bestEver = best.Copy();
					recordList.Add(new Record(f.Evals, bestEver.Fitness));
				}

				// if the relative tolerance of hi - lo < ftol
				if(Termination(f, iter))
				{
					//then get out, put the scores in the right place (the bottom), and then return to highest level
					NumericalRecipes.SWAP<double>(ref simplexValue[0], ref simplexValue[iLow]);
					// On exit the best vertex and its value are moved to slot 0.
					for (jj= 0; jj< dim; jj++) 
					{
						NumericalRecipes.SWAP<double>(ref simplexPoint[0][jj], ref simplexPoint[iLow][jj]);
					}
					break;
				}
			
				//if we still need more info then just continue from here...
				double ytry = amotry(f, ref simplexPoint, ref simplexValue, ref psum, iHigh, -1.0);//reflection
			
				//if the reflection returned us a better value than the location of low, then try to expand from 
				// the current (reflected) point "away" from iHigh, which was recently reflected out of the way
				// Please the this link for a picture of what Im talking about here http://upload.wikimedia.org/wikipedia/commons/3/32/NelderMeadStep.png
				if (ytry <= simplexValue[iLow])
				{
					// Runs after the reflection has already replaced the worst vertex, so fac 2
					// doubles the reflected step away from the centroid.
					ytry = amotry(f, ref simplexPoint, ref simplexValue, ref psum, iHigh, 2.0);//expanasion
				}
				else if (ytry >= simplexValue[iNew]) // if the reflection is worse than the next highest value ,
				{
					// Saved first because the reflection or contraction may overwrite
					// simplexValue[iHigh].
					double oldValue = simplexValue[iHigh];
					ytry = amotry(f, ref simplexPoint, ref simplexValue, ref psum, iHigh, 0.5);//contraction

					if (ytry >= oldValue) // if the conraction is worse than the original point we started with...
					{// then we should do a search in ever smaller circles around the original point
						// Shrinks every vertex halfway toward the best one. psum is used as
						// scratch for each new vertex, so it is recomputed afterwards.
						for (jj = 0; jj < nPoints; jj++)
						{
							if (jj != iLow)
							{ // go through each point except the minimum, and reassign it into a smaller circle about iLow...
								for (int eval = 0;  eval < dim; eval++)
								{
									//set all points to be smaller than iLow...
									simplexPoint[jj][eval] = psum[eval] = 0.5*(simplexPoint[jj][eval] + simplexPoint[iLow][eval]);
								}
								// evaluate at the new point
								simplexValue[jj] = f.Value(psum);
							}
						} // to do the next set of iterations, get the new psum vector...
						get_psum(simplexPoint, ref psum);
					}
				}
			}//end of main iteration loop

			//find the minimum solution from the simplex values array
			best = SelectBestSimplex();
			FunctionEvals = f.Evals;
			return best.Copy();

		}

		public override void Initialize(Fitness f, bool enforceConstraint = true)
		{
			base.Initialize(f, enforceConstraint);
			//allocate the initial vertex, as well as an additional 10-fold distance away in the 
			//respective direction of the axis along the cartesian space...
			for (int i = 0; i < nPoints; i++)
			{
				// Vertex 0 is the initial point, and vertex i is shifted by dels[i-1] along axis
				// i-1. From (1, 1) with dels (0.1, 0.2) the vertices are (1, 1), (1.1, 1) and (1,
				// 1.2).
				simplexPoint[i] = initPoint.Coordinate.Copy();

				if (i != 0)
					simplexPoint[i][i-1] += dels[i-1];
			}
		}

		/// <summary>
		/// rtol is set in Minimize as 2|hi - lo|/(|hi| + |lo| + TINY). For hi 1.01 and lo 1.00 that
		/// is about 0.00995. TINY keeps it finite when both values are zero.
		/// </summary>
		protected override bool Termination(Fitness f, int i)
		{
			bool term = base.Termination(f, i);

			if (rtol < ftol)
				term = true;
			
			return term;
		}

		Point SelectBestSimplex()
		{
			Point[] candidates = new Point[nPoints];
			for(int i =0; i < nPoints; i++)
			{
				candidates[i] = new Point(simplexPoint[i], simplexValue[i]);
			}

			return SelectBestPoint(candidates);
		}

		/// <summary>
		/// Trial point = (1 - fac)*c + fac*worst, where c is the centroid of the other vertices.
		/// fac -1 reflects, 0.5 contracts and 2 expands. With c = (0, 0) and worst (1, 0), fac -1
		/// gives (-1, 0).
		/// </summary>
		double amotry(Fitness f, ref double[][] p, ref double[] y, ref double[] psum, int ihi, double fac)
		{
			//fac is the multipler time the high points subtraction that we make in our average helper...
			//ihi is the index of the highest point in simplex

			int dim = p[0].Length;
			double[] ptry = new double[dim];
			//Returns the test value for the simplex using ylo...
			double fac1 = (1.0-fac) / dim;
			double fac2 = fac1 - fac;

			int j;
			for (j = 0; j < dim; j++)
			{
				//take the point we were at, subtract fac2 scalar * that point, and div the dim with subtraction from 1 * scaler
				ptry[j] = psum[j] * fac1 - p[ihi][j] * fac2;
			}

			double ytry = f.Value(ptry);

			// The worst vertex is replaced only if the trial is strictly better, with psum updated
			// by the difference.
			if (ytry < y[ihi]) //make sure we keep y with the best value ( < the current yhi, which we had calculated...
			{ 
				//	old technique used to mod the highest point, to be be bt extending our current view, and swapping
				// out the highest corner -- then recalculate the vertices and repeat
				// we are using this technique to determine a plane to calcualte the vertex of our simplex...
				y[ihi] = ytry;

				for(j = 0; j < dim; ++j) //update psum and p matrix with new vector...
				{ // adjusting each constants of the monomials to adjust the slope of the new plane...
					psum[j] += ptry[j]-p[ihi][j]; //make sure psum values are carried backwards
					p[ihi][j] = ptry[j]; //make sure to update the points in the P matrix
				}
			}

			return ytry;
		}

		/// <summary>
		/// Needs at least one row, since the column count is read from p[0].
		/// </summary>
		void get_psum(double[][] p, ref double[] psum)
		{
			double sum;
			int nptss = p.Length;
			int domm = p[0].Length;

			//Get the psum, we are summing with each row of our point matrix, where the columns represent the i'th var
			for (int j = 0; j < domm; j++) // get the cols
			{
				sum = 0.0;
				for (int i = 0; i < nptss; i++) //get the rows
				{
					sum += p[i][j];
				}
				psum[j] = sum;
			}
		}

	}
}
