/*
 * Maps a type string to a LeastSquaresSolver. "LU", "QR" and "GMRES" wrap the matching linear
 * system solver in LeastSquaresLinearSolver. "SVD" returns LeastSquaresSVD. GMREStol and GMRESk
 * reach only the GMRES case.
 */
using System;
using TalriTia.Maths;

namespace TalriTia.Maths.Solvers
{
    public class LeastSquareFactory
    {
        // Returns least squares regression solver.
        public static LeastSquaresSolver Get(string type, double GMREStol = 1.0e-8, int GMRESk = 5)
        {
            LeastSquaresSolver solver = null;
            switch (type)
            {
            case "LU":
                solver = new LeastSquaresLinearSolver (new LUSolver ());
                break;
            case "QR":
                solver = new LeastSquaresLinearSolver (new QRSolver ());
                break;
            case "GMRES":
                solver = new LeastSquaresLinearSolver (new GMRESSolver (GMREStol, GMRESk));
                break;
            case "SVD":
                solver = new LeastSquaresSVD ();
                break;
            default:
                // Any other string, including a case difference, throws.
                throw new Exception ("Invalid least square solver type: " + type);
            }
            return solver;
        }
    }
}
