using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Optimization
{
	public class Fitness
	{
		private bool calculableIfConstraintNotSatisfied;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="objective_">Objective function</param>
		/// <param name="constraint_">Constraints on the objective function</param>
		/// <param name="calculable">If objective is to be calculated in case constraint is violated</param>
		public Fitness(Function objective_,  Constraint constraint_, bool calculable = false)
		{
			Objective = objective_;
			Constraint = constraint_;
			Evals = 0;
			calculableIfConstraintNotSatisfied = calculable;
		}

		/// <summary>
		/// Calculates the objective
		/// </summary>
		/// <returns>The calculated value</returns>
		/// <param name="x">Vector of specified inputs</param>
		public double CalculateObjective(double[] x)
		{
			// Counts only real objective evaluations. Returns that consist of the violation alone
			// are not counted.
			Evals++;
			return Objective.Value(x);
		}

		/// <summary>
		/// Value only reaches this when a constraint is set, because a null constraint counts as
		/// satisfied.
		/// </summary>
		public double ConstraintViolation(double[] x)
		{
			return Constraint.Violation(x);
		}

		public bool ConstraintSatisfied(double[] x)
		{
			if (Constraint == null)
				return true;
			else
				return Constraint.Satisfied(x);
		}

		/// <summary>
		/// If satisfied, returns the objective. If not, returns the violation alone, or the
		/// objective plus the violation when the calculable flag is set. Under a death penalty that
		/// adds 1e20.
		/// </summary>
		public virtual double Value(double[] x)
		{
			if (ConstraintSatisfied(x))
				return CalculateObjective(x);
			else
			{
				if (calculableIfConstraintNotSatisfied)
					return (CalculateObjective(x) + ConstraintViolation(x));
				else
					return ConstraintViolation(x);
			}
		}

		public void ResetEvals()
		{
			Evals = 0;
		}

		/// <summary>
		/// Get or set the objective
		/// </summary>
		/// <value>The object function</value>
		public Function Objective
		{
			get; set;
		}
		/// <summary>
		/// Gets or sets the constraint.
		/// </summary>
		/// <value>The constraint.</value>
		public Constraint Constraint
		{
			get; set;
		}

		public int Evals
		{
			get; set;
		}


	}

}
