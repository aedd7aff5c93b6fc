/*
 * Adds the iteration limit and accuracy that subclasses pass to the iterative bootstrap.
 */
namespace TalriTia.Market {
    public abstract class NumericalYieldCurve : YieldCurve {
        public int MaxIter { get; set;}
        public double Accuracy { get; set;}
    }
}
