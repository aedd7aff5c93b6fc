/*
 * Carries the four CIR parameters; the array constructor reads them as A, Theta, Sigma, X0 and
 * throws unless exactly four values are given.
 */
using System;
using TalriTia.Maths;
using TalriTia.ClosedForms;

namespace TalriTia.Valuation {
    public class CIRParameters {
        public CIRParameters () {

        }
        public CIRParameters (double[] p) {
            if (p.Length !=4)
                throw new Exception("Incorrect number of parameters in CIR model");
            A = p[0];
            Theta = p[1];
            Sigma = p[2];
            X0 = p[3];
        }

        public double A { get; set; }
        public double Theta { get; set; }
        public double Sigma { get; set; }
        public double X0 { get; set; }
    }
}
