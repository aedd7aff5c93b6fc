using TalriTia.Maths;

namespace TalriTia.Maths.Solvers
{
    // Simple Rk4 solver for Ricatti Backward.
    // NR[ j + 1 ] = NR[ j ] + DT * ( RA * NR [ j ] * NR [ j ] + RB * NR [ j ] + RC ). 
    public class RicattiSolver
    {
        // Solve for k1.
        public static void SolveStep(ref double Nr, ref double Ni, double dt, double a, double BR, double BI, double CR, double CI)
        {
            // Classical RK4 on N' = a N^2 + B N + C with complex N, B and C and real a. The real
            // and imaginary parts are expanded by hand.
            double old_re = Nr;
            double old_ie = Ni;
            double k1_re = dt * (Nr * (a * Nr + BR) - Ni * (a * Ni + BI) + CR);
            double k1_ie = dt * (a * 2.0 * Nr * Ni + BR * Ni + BI * Nr + CI);
            // Every stage restarts from the saved old values; Nr and Ni are overwritten only at
            // the end.
            double r1_re = old_re + 0.5 * k1_re;
            double r1_ie = old_ie + 0.5 * k1_ie;
            
            // Solve for k2.
            double k2_re = dt * (r1_re * (a * r1_re + BR) - r1_ie * (a * r1_ie + BI) + CR);
            double k2_ie = dt * (a * 2.0 * r1_re * r1_ie + BR * r1_ie + BI * r1_re + CI);
            double r2_re = old_re + 0.5 * k2_re;
            double r2_ie = old_ie + 0.5 * k2_ie;
            
            // Solve for k3.
            double k3_re = dt * (r2_re * (a * r2_re + BR) - r2_ie * (a * r2_ie + BI) + CR);
            double k3_ie = dt * (a * 2.0 * r2_re * r2_ie + BR * r2_ie + BI * r2_re + CI);
            double r3_re = old_re + k3_re;
            double r3_ie = old_ie + k3_ie;
            
            // Solve k4.
            double k4_re = dt * (r3_re * (a * r3_re + BR) - r3_ie * (a * r3_ie + BI) + CR);
            double k4_ie = dt * (a * 2.0 * r3_re * r3_ie + BR * r3_ie + BI * r3_re + CI);
            
            // Add to new result.
            Nr = old_re + (k1_re + 2.0 * (k2_re + k3_re) + k4_re) / 6.0;
            Ni = old_ie + (k1_ie + 2.0 * (k2_ie + k3_ie) + k4_ie) / 6.0;
        }
    }
}
