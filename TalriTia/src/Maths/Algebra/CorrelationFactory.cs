using System;

namespace TalriTia.Maths.Algebra
{
    public class CorrelationFactory
    {
        /// <summary>
        /// Creates a correlation instance of the denoted family and with the given parameters
        /// </summary>
        /// <param name="type"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static ParametricCorrelation Get(String type, Double[] parameters)
        {
            // Matching is exact and case-sensitive. Parameter count and ranges are checked by each
            // constructor, which throws on bad input.
            switch (type)
            {
                case "Exponential":
                    return new ExponentialCorrelation(parameters);
                case "Jaeckel":
                    return new JaeckelCorrelation(parameters);
                case "Morini":
                    return new MoriniCorrelation(parameters);
                case "TMax":
                    return new TMaxCorrelation(parameters);
                default:
                    throw new Exception("Invalid parametric correlation type: " + type);
            }
        }
             
    }
}
