namespace TalriTia.Market
{
	// SVI parameter converter //////////////////////////////////////////////
	public abstract class SVIConverter
	{

		//**********
		// PROPERTIES
		//**********

		// Size of the flat parameter vector, set by each converter
		protected int   nParameters;
		private   bool  calculableAtZero;


		//**********
		// INSTANTIATION
		//**********

		// Constructor
		////////////////////
		public SVIConverter(bool calculableAtZero_)
		{
			calculableAtZero = calculableAtZero_;
		}


		//**********
		// OPERATOR METHODS
		//**********

		// Turns the flat parameter vector x into the SVI slice values at time t
		////////////////////
		public abstract void Convert(double t, double[] x,
			out double a, out double b, out double r, out double m, out double s);


		// Can the converted slice be evaluated at t = 0?
		////////////////////
		public bool CalculableAtZero()
		{
			return calculableAtZero;
		}


		// Number of parameters
		////////////////////
		public int NumberParameters()
		{
			return nParameters;
		}
	}
}
