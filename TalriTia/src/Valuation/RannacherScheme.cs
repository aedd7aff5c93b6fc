/*
 * Runs implicit steps while the step index k is at most rannacherIndex and mixed theta steps
 * afterwards. Each Evolve call is passed to one of two inner schemes built with the same direction
 * flag.
 */
namespace TalriTia.Valuation
{
    public class RannacherScheme : PDEScheme1F
    {
        private MixedScheme mScheme;
        private ImplicitScheme iScheme;
        private int rannacherIndex;

        // Class constructor
        public RannacherScheme(double theta_, int rannacherIndex_, bool backward_ = true)
            : base(backward_)
        {
            iScheme = new ImplicitScheme(backward_);
            mScheme = new MixedScheme(theta_, backward_);
            rannacherIndex = rannacherIndex_;
        }

        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double drift, double disc, int k)
        {
            // With rannacherIndex = 2, every step with k up to and including 2 is implicit.
            if (k <= rannacherIndex)
            {
                iScheme.Evolve(ref newV, oldV, ito, drift, disc, k);
                return;
            }

            mScheme.Evolve(ref newV, oldV, ito, drift, disc, k);
        }

        public override void Evolve(ref double[] newV, double[] oldV, double[] ito, double[] drift, double[] disc, int k)
        {
            if (k <= rannacherIndex)
            {
                iScheme.Evolve(ref newV, oldV, ito, drift, disc, k);
                return;
            }

            mScheme.Evolve(ref newV, oldV, ito, drift, disc, k);
        }

        public override void SetSize(int nx_, double h_)
        {
            // Each inner scheme keeps its own nx and h, so all three must be sized, or the
            // delegated steps would see a zero grid.
            base.SetSize(nx_, h_);
            iScheme.SetSize(nx_, h_);
            mScheme.SetSize(nx_, h_);
        }
    }
}
