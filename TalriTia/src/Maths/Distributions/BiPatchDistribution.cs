/*
 * Joins two distributions at a junction point into one density: the left one below the junction,
 * the right one at and above it. Each part is scaled so that the joined density is continuous at
 * the junction and integrates to one. Set computes the two scale factors once, from the parts'
 * densities and cumulatives at the junction. Density, Cumulative and CumulativeInverse then
 * dispatch on which side of the junction their argument falls.
 */
using System;

namespace TalriTia.Maths.Distributions
{
    public class BiPatchDistribution : Distribution
    {
        // Data

        private Distribution dLeft;
        private Distribution dRight;

        private double junction;

        private double cLeft;
        private double cRight;

        private double aLeft;
        private double aRight;

        // Constructors
                
        public BiPatchDistribution(Distribution dLeft_, Distribution dRight_, double junction_)
        {
            junction = junction_;

            Set(dLeft_, dRight_, false);
        }

        public BiPatchDistribution(Distribution dLeft_, Distribution dRight_)
        {
            Set(dLeft_, dRight_, true);
        }

        // Methods

        private void Set(Distribution dLeft_, Distribution dRight_, bool standardJunction)
        {
            dLeft = dLeft_;
            dRight = dRight_;

            location = 0.5 * (dLeft.Location() + dRight.Location());
            scale = Math.Sqrt(Math.Pow(dLeft.Scale(), 2) + Math.Pow(dRight.Scale(), 2));

            // Without an explicit junction, the junction sits at the midpoint of the two parts'
            // locations.
            if (standardJunction == true)
            {
                junction = location;
            }

            double densityLeft = dLeft.Density(junction);
            double densityRight = dRight.Density(junction);

            cLeft = dLeft.Cumulative(junction);
            cRight = dRight.Cumulative(junction);

            // Continuity aLeft·fL(J) = aRight·fR(J) and total mass aLeft·cLeft + aRight·(1 −
            // cRight) = 1 solve to this. It divides by densityLeft, so the left density must be
            // nonzero at the junction.
            aRight = 1.0 / (1.0 - cRight + cLeft * densityRight / densityLeft);
            aLeft = aRight * densityRight / densityLeft;
        }

        public override double Density(double x)
        {
            if (x < junction)
            {
                return aLeft * dLeft.Density(x);
            }

            return aRight * dRight.Density(x);
        }

        public override double Cumulative(double x)
        {
            if (x < junction)
            {
                return aLeft * dLeft.Cumulative(x);
            }

            return 1.0 - aRight * (1.0 - dRight.Cumulative(x));
        }

        public override double CumulativeInverse(double y)
        {
            // b is the total probability below the junction, so y < b is answered by the left part
            // and the rest by the right part.
            double b = aLeft * cLeft;

            if (y < b)
            {
                return dLeft.CumulativeInverse(y / aLeft);
            }

            return dRight.CumulativeInverse(1.0 - (1.0 - y) / aRight);
        }
    }
}
