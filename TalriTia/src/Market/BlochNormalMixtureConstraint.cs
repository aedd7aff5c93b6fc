using TalriTia.Maths.Functions;



namespace TalriTia.Market
{
		public class BlochNormalMixtureConstraint : ZeroSurfaceConstraint
		{

		
		private int nComponents;
		
		public BlochNormalMixtureConstraint(double[] lwBound_, double[] upBound_, int nComponents_, bool deathPenalty_ = true) : base(lwBound_, upBound_, deathPenalty_)
		{
			nComponents = nComponents_;
			 }
		
       public override bool Satisfied(double[] x)
       {
        // Returns true if bounds are satisfied  
		
         bool satisfied = base.Satisfied(x);

		if (satisfied)
		{
	    double[] w, shift, beta, a, b, c, d;
		// continueIfInvalid is true, so an invalid point returns false instead of throwing.
		if (!BlochFormula.GetParameters(nComponents, x, out w, out shift, out beta, out a, out b, out c, out d, true)) satisfied = false;
		// Check initial weight to be positive
		double epsilon = 0.00000001;
		// A first weight of at least 1e-8 and a first shift of at least -1 + 1e-8 keep the first
		// component's weight and 1 + shift positive.
		if (satisfied && w[0] < epsilon) satisfied = false;

		// distribution likelihood
		if (satisfied && shift[0] < -1.0 + epsilon) satisfied = false;
		
		// Check forward variance to be increasing on a grid up to T = 20
		if (satisfied && checkForwardVariance)
		{
			int N = 40;
			double nPoints = (double)N;
			double horizon = 20.0;
		for (int j = 0; j < nComponents && satisfied; j++)
		{
			NormalMixtureParameter variance = new BlochVar(a[j], b[j], c[j], d[j]);


			// Samples t = 0, 0.5, ..., 19.5. At t = 0 the derivative is a², so a = 0 fails.
			for (int n = 0; n < N && satisfied; n++)
					satisfied = variance.Diff(horizon*n/nPoints) > 0.0;
					}
		}
		}

		return satisfied;
		}


	}
}
