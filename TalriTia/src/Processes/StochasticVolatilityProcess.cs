/*
 * Base for path simulators that keep spot and variance on a shared time grid.
 * SetDiscretizationGrid must run before paths are built or state is read.
 */
using TalriTia.Maths;
using TalriTia.Maths.BrownianPaths;

namespace TalriTia.Processes
{
	/// <summary>
	/// Description of StochasticVolatilityProcess.
	/// </summary>
	public abstract class StochasticVolatilityProcess
	{
		protected int nGrid;
		protected double[] tGrid, XGrid, volGrid;
		protected double[] stateVariables;

		public abstract void SetParameters(double[] p);

		public abstract void BuildMonteCarloPath(double[] uniform, MultipleBrownianPath bm);

		public virtual void SetDiscretizationGrid(double[] tGrid_)
		{
            nGrid = tGrid_.Length;
			tGrid = tGrid_.Copy();
			XGrid = new double[nGrid];
			volGrid = new double[nGrid];
            stateVariables = new double[2];
		}

		/// <summary>
		/// Returns the same two-element array on every call, overwritten with X and the variance at
		/// grid index idx.
		/// </summary>
		public double[] StateVariables(int idx) {
            stateVariables[0] = XGrid[idx];
            stateVariables[1] = volGrid[idx];
            return stateVariables;
		}
	}
}
