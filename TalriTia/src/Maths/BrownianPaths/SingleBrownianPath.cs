/*
 * Single Brownian path: set the time grid, build the path from uniform draws, then read each
 * step's increment.
 */
namespace TalriTia.Maths.BrownianPaths
{
    public interface SingleBrownianPath
    {
        void SetTimeGrid( double[] timeGrid );
        void BuildPath( double[] uniform );
        double GetIncrement( int timeStep );
    }
}
