/*
 * Computes parametric VaR from factor time series. The constructor copies the inputs and converts
 * each series to absolute or relative returns, and the covariance matrix of those returns is built
 * once on first use. VaR scales sensitivities to absolute shifts and returns confidence times the
 * square root of the shifts' quadratic form with that matrix.
 */
using System;
using TalriTia.Maths;
using TalriTia.Maths.Distributions;

namespace TalriTia.Risk.VaR {
	public class AnalyticVaRCalculator {
		private double[][] timeSeries;
		private double[][] returns;
		private string[] returnTypes;
		private double[][] vcvMatrix;
		private int nFactors;
		/// <summary>
		/// Guards CalculateVCVMatrix so the covariance matrix is built once per instance.
		/// </summary>
		private bool vcvCalculated;


		public AnalyticVaRCalculator(double[][] timeSeries_, string[] returnTypes_) {
			timeSeries = timeSeries_.Copy();
			returnTypes = returnTypes_.Copy();

			nFactors = timeSeries.Length;
			if (returnTypes.Length != nFactors) {
				throw new Exception("Invalid input sizes in VaR calculation");
			}

			CalculateReturns();
			vcvCalculated = false;
		}

		public double[][] VCVMatrix() {
			CalculateVCVMatrix();
			return vcvMatrix.Copy();
		}

		public double VaR(double[] deltaPVs, double confidence) {
			if (deltaPVs.Length != nFactors) {
				throw new Exception("Invalid size of sensivity vector");
			}
			CalculateVCVMatrix();

			// Convert deltaPV vector to absolute shift

			double[] absShift = new double[nFactors];
			for (int iFactor = 0; iFactor < nFactors; iFactor++) {
				if (returnTypes[iFactor] == "Absolute") {
					absShift[iFactor] = deltaPVs[iFactor];
				} else if (returnTypes[iFactor] == "Relative") {
					// A relative sensitivity is scaled by the last series value; for example,
					// deltaPV 200 with a last value of 1.5 gives 300.
					absShift[iFactor] = deltaPVs[iFactor] * timeSeries[iFactor].Back();
				} else {
					throw new Exception("Invalid return type in time series");
				}
			}

			// Calculate VaR

			double[] vcError = new double[nFactors];
			for (int iFactor = 0; iFactor < nFactors; iFactor++) {
				vcError[iFactor] = VectorAlgebra.InnerProduct(vcvMatrix[iFactor], absShift);
			}

			// Confidence acts as a multiplier. For example, shifts (1, 2) and covariance
			// [[4,1],[1,9]] give vcError (6, 19) and a product of 44, so confidence 2.33 gives
			// about 15.45.
			return confidence * Math.Sqrt(VectorAlgebra.InnerProduct(absShift, vcError));
		}

		private void CalculateVCVMatrix() {
			if (!vcvCalculated) {
				vcvMatrix = new double[nFactors][].SetSize(nFactors);
				for (int i = 0; i < nFactors; i++) {
					for (int j = 0; j < nFactors; j++) {
						// Only the upper triangle is computed; lower entries copy the symmetric
						// value already set in an earlier row.
						if (j < i) {
							vcvMatrix[i][j] = vcvMatrix[j][i];
						} else {
							vcvMatrix[i][j] = HistoricalDistribution.Covariance(returns[i], returns[j]);
						}
					}
				}
				vcvCalculated = true;
			}
		}

		private void CalculateReturns() {
			// Every series must have the first series' length. n points give n-1 returns; for
			// example, 100 then 110 gives an absolute return of 10 or a relative return of 0.1.
			int nPoints = timeSeries[0].Length;
			returns = new double[nFactors][].SetSize(nPoints - 1);

			for (int iFactor = 0; iFactor < nFactors; iFactor++) {
				if (timeSeries[iFactor].Length != nPoints) {
					throw new Exception("Invalid time series size in VaR calculation");
				}

				if (returnTypes[iFactor] == "Absolute") {
					for (int i = 0; i < nPoints - 1; i++) {
						returns[iFactor][i] = timeSeries[iFactor][i + 1] - timeSeries[iFactor][i];
					}
				} else if (returnTypes[iFactor] == "Relative") {
					for (int i = 0; i < nPoints - 1; i++) {
						returns[iFactor][i] = timeSeries[iFactor][i + 1] / timeSeries[iFactor][i] - 1.0;
					}
				} else {
					throw new Exception("Invalid return type in time series");
				}
			}
		}
	}

}
