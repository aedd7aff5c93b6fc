using System;

namespace TalriTia.Maths.Optimization
{
	/// <summary>
	/// Description of Constraint.
	/// </summary>
	public abstract class Constraint
	{
		public Constraint(bool deathPenalty = true)
		{
			DeathPenalty = deathPenalty;
		}

		public int Dimension
		{
			get; set;
		}

		public bool DeathPenalty
		{
			get; set;
		}

		public abstract bool Satisfied(double[] x);

		/// <summary>
		/// Only a death-penalty constraint costs anything. A violated constraint with DeathPenalty
		/// false adds 0.
		/// </summary>
		public virtual double Violation(double[] x)
		{
			if(DeathPenalty && !Satisfied(x))
				return 1.0e+20;
			else
				return 0;
		}
	}

	//A constraint vector is for defining a constraint that applies to the whole vector, rather than the indivudial values...
	//E.g. the sum of all values must be zero...
	public class ConstraintVector : Constraint {
		private Constraint[] constraintVector;
		private int size;

		public ConstraintVector(Constraint[] constraintVector_, bool deathPenalty = true) : base(deathPenalty)
		{
			constraintVector = constraintVector_;
			size = constraintVector.Length;
		}

		/// <summary>
		/// Every member sees the whole vector. Checking stops at the first failure, and an empty
		/// list is satisfied.
		/// </summary>
		public override bool Satisfied(double[] x)
		{
			bool sat = true;

			for (int i = 0; i < size; i++)
			{
				if (sat == false)
					break;

				sat = constraintVector[i].Satisfied(x);
			}

			return sat;
		}
	}

	public class CombinedConstraint : Constraint
	{
		private Constraint[] constraintVector;
		private int size;
		private int[] position;

		//Constructor takes a vector of mixed constraints boudned to certain inidivial values.
		//All indiviudal constraint dimensions must sum up to the dimensoins of the vector you wish to constraint...
		public CombinedConstraint(Constraint[] constraintVector_, bool deathPenalty = true) : base (deathPenalty)
		{
			constraintVector = constraintVector_;
			size = constraintVector.Length;

			// Each member gets a consecutive slice: position[i] is its offset and Dimension is the
			// total. Members of dimension 2 and 3 give positions 0 and 2 and Dimension 5. Member
			// Dimensions must be set before this runs.
			Dimension = 0;
			position = new int[size];
			for (int i = 0; i < size; i++)
			{
				position[i] = Dimension;
				Dimension += constraintVector[i].Dimension;
			}
		}

		public override bool Satisfied(double[] x)
		{
			if (x.Length != Dimension)
				throw new Exception("Size of bound not matching given vector in combained constraints.");

			bool sat = true;
			for (int i = 0; i < size; i++)
			{
				if (sat == false)
					break;

				// Each member checks a copy of its own slice only.
				sat = constraintVector[i].Satisfied(VectorAlgebra.SubVector(x, position[i], constraintVector[i].Dimension));
			}

			return sat;
		}
	}

	public class RangeConstraint : Constraint
	{
		protected double[] lwBound, upBound;

		/// <summary>
		/// Both bound arrays are copied, so later changes to the caller's arrays have no effect.
		/// </summary>
		public RangeConstraint(double[] lwBound_, double[] upBound_, bool deathPenalty = true) : base(deathPenalty)
		{
			Dimension = lwBound_.Length;

			// allocate memeory for lower bounds and copy those over...
			lwBound = new double[Dimension];
			lwBound_.CopyTo(lwBound, 0);

			upBound = new double[Dimension];
			upBound_.CopyTo(upBound, 0);

			if (Dimension != upBound.Length)
				throw new Exception("Size of bounds do not match in range constraint.");
		}

		public override bool Satisfied(double[] x)
		{
			bool sat = true;
			if (x.Length != Dimension)
				throw new Exception("Size of bounds do not match given vector in range constraint.");

			for (int i = 0; i < Dimension; i++)
			{
				// Both bounds are inclusive.
				if (x[i] < lwBound[i] || x[i] > upBound[i])
				{
					sat = false;
					break;
				}
			}

			return sat;
		}

		/// <summary>
		/// Returns copies, so callers cannot change the stored bounds.
		/// </summary>
		public double[] LowBounds()
		{
			return lwBound.Copy();
		}

		public double[] UpBounds()
		{
			return upBound.Copy();
		}
	}

}
