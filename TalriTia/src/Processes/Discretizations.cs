/*
 * Scheme choices for simulating processes; each enum puts its first scheme at 0, so that scheme is
 * the default value.
 */
namespace TalriTia.Processes
{
    public enum DiscretizationScheme
    {
        Euler = 0,
        Milstein = 1,
        Milstein1p5 = 2,
        LogEuler = 3,
        LogRungeKutta = 4
    }

    public enum GenericSpotDiscretization
    {
        Euler = 0,
        Andersen = 1
    }

    public enum HestonSpotDiscretization
    {
        Euler = 0,
        Andersen = 1
    }

    /// <summary>
    /// ChiSquareExact = 0 is the default for the variance step.
    /// </summary>
    public enum HestonVolDiscretization
    {
        ChiSquareExact = 0,
        ChiSquareApproximation = 1,
        Euler = 2,
        RescaledEuler = 3,
        Milstein = 4,
        RescaledMilstein = 5
    }

    public enum MertonSpotDiscretization
    {
        Euler = 0
    }

    public enum SABRSpotDiscretization
    {
        Euler = 0,
        Andersen = 1
    }
}
