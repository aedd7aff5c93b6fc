namespace TalriTia.Maths.Distributions
{
    /// <summary>
    /// Displaced Gamma distribution
    /// </summary>
    public class DisplacedGammaDistribution : Distribution
    {
        /// <summary>
        /// The shape and scale go into an undisplaced gamma. This class only shifts by location and
        /// never calls Standardize.
        /// </summary>
        private readonly GammaDistribution classicalGamma;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location_">location parameter</param>
        /// <param name="scale_">scale parameter</param>
        /// <param name="shape_">shape parameter</param>
        public DisplacedGammaDistribution(double location_, double scale_, double shape_)
        {
            location = location_;
            scale = scale_;
            // scale is stored for Scale() but reaches the density only as theta, so the support
            // starts at location.
            classicalGamma = new GammaDistribution(shape_, scale_);
        }

        /// <summary>
        /// Density function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Density(double x)
        {
            return classicalGamma.Density(x - location);
        }

        /// <summary>
        /// Cumulative function
        /// </summary>
        /// <param name="x">variable</param>
        /// <returns></returns>
        public override double Cumulative(double x)
        {
            return classicalGamma.Cumulative(x - location);
        }

        /// <summary>
        /// Inverse cumulative function
        /// </summary>
        /// <param name="y">value whose inverse is required</param>
        /// <returns></returns>
        public override double CumulativeInverse(double y)
        {
            // The 0 and 1 end values from the gamma (double.MinValue and double.MaxValue) are
            // shifted by location as well.
            return classicalGamma.CumulativeInverse(y) + location;
        }
    }
}
