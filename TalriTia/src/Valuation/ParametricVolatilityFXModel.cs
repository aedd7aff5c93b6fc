
/*
 * Adds the parameter type, which BlackFX and DDFX read case-insensitively as IMPLIED or
 * INSTANTANEOUS.
 */
namespace TalriTia.Valuation
{
    public abstract class ParametricVolatilityFXModel : LocalVolatilityFXModel
    {
        public string GivenParameterType { get; set; }
    }
}
