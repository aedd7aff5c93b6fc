/*
 * Holds the grid spacing and sweep direction shared by the one-factor finite-difference schemes.
 * It turns diffusion, drift and discount inputs into three-point stencil weights, which the Evolve
 * implementations assemble into linear systems.
 */
namespace TalriTia.Valuation
{
    public abstract class PDEScheme1F
    {
        /// <summary>
        /// nx and h stay zero until SetSize is called, and the coefficient methods divide by h and
        /// h2.
        /// </summary>
        protected int nx;
        protected double h;
        protected double h2;
        protected bool backward;

        // Abstract virtual methods until they will be overridden by the derived clases

        // One factor explicit. Ornstein-Uhlenbeck version
        public abstract void Evolve(ref double[] newV, double[] oldV, double[] ito, double drift, double disc, int k);

        // One factor explicit. Ornstein-Uhlenbeck - Piecewise linear version.
        public abstract void Evolve(ref double[] newV, double[] oldV, double[] ito, double[] drift, double[] disc, int k);
        
        // Class consturctor
        public PDEScheme1F(bool backward_ = true)
        {
            backward = backward_;
        }
        
        // Set the grid size
        public virtual void SetSize(int nx_, double h_)
        {
            nx = nx_;
            h = h_;
            h2 = h * h;
        }
        
        // Trinomial tree coefficients
        protected void TrinomialCoefficients(out double alpha, out double beta, out double gamma, 
            double ito, double drift, double disc)
        {
            // Travel in time
            double a = ito / h2;
            // Example with ito = 0.02, drift = 0 and h = 0.1: a = 2 and b = 0.1, so a backward
            // scheme gets alpha = 2.1 and gamma = 1.9, and beta = -4 - disc.
            double b = 0.5 * (ito - drift) / h;
            
            // The direction flag only swaps which neighbour receives the +b term, and beta is the
            // same either way.
            if (backward)
            {
                alpha = a + b;
                gamma = a - b;
            }
            else
            {
                alpha = a - b;
                gamma = a + b;
            }
            beta = -2.0 * a - disc;
        }

        /// <summary>
        /// Neighbour weights use the inputs at nodes j-1 and j+1 and beta uses node j, so j must
        /// lie between 1 and the array length minus 2.
        /// </summary>
        protected void TrinomialCoefficients(out double alpha, out double beta, out double gamma, double[] ito, double[] drift, double[] disc, int j)
        {
            if (backward)
            {
                alpha = ito[j - 1] / h2 + 0.5 * (ito[j - 1] - drift[j - 1]) / h;
                gamma = ito[j + 1] / h2 - 0.5 * (ito[j + 1] - drift[j + 1]) / h;
            }
            else
            {
                alpha = ito[j - 1] / h2 - 0.5 * (ito[j - 1] - drift[j - 1]) / h;
                gamma = ito[j + 1] / h2 + 0.5 * (ito[j + 1] - drift[j + 1]) / h;
            }
            beta = -2.0 * ito[j] / h2 - disc[j];
        }

        public int Size()
        {
            return nx;
        }
    }
}
