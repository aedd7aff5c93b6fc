/*
 * Chi-square with dof degrees of freedom, passed to the gamma base as 0.5·dof and 2.0.
 */
using TalriTia.Maths.Functions;

namespace TalriTia.Maths.Distributions
{
    public class ChiSquareDistribution : GammaDistribution
    {
        public ChiSquareDistribution(double dof_ = 1.0) : base( 0.5 * dof_, 2.0) { }
    }
}
