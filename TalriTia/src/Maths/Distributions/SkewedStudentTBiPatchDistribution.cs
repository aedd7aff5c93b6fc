namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Bi-patch Student distribution
    /// </summary>
    /// <include file='Examples/Maths/Distributions/SkewedStudentTBiPatchDistributionExample1.xml' path='NOTEs/NOTE[@name="Bi-patch distribution example 1"]/*' />
    /// <include file='Examples/Maths/Distributions/SkewedStudentTBiPatchDistributionExample1.cs' path='using TalriTia.Maths.Distributions' />
    /// <include file='Examples/Maths/Distributions/SkewedStudentTBiPatchDistributionExample1.cs' path='code/Maths/Distributions/SkewedStudentTBiPatchDistributionExample1/*' />
    public class SkewedStudentTBiPatchDistribution : BiPatchDistribution
    {
        /// <summary>
        /// Both Student-t pieces share the location mu and differ only in scale and degrees of
        /// freedom. They are passed to BiPatchDistribution with the sigma1, nu1 piece first.
        /// </summary>
        public SkewedStudentTBiPatchDistribution(double mu, double sigma1, double nu1, double sigma2, double nu2)
            : base(new StudentTDistribution(mu, sigma1, nu1), new StudentTDistribution(mu, sigma2, nu2))
        { }
    }
}
