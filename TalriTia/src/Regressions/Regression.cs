/*
 * Re-prices a stored list of trades and compares each new present value with the stored old value.
 * Run yields one RegressionTestResult per test, in test order, and the overall result is "Failed"
 * if any test failed.
 */
using System;

using TalriTia;
using TalriTia.Trades;

namespace TalriTia.Regressions {
	public class Regression : ObjectType {
		/// <summary>
		/// To pass, the absolute PV difference must be below this. For example, old 100.0 and new
		/// 100.00005 passes, while new 100.0002 fails.
		/// </summary>
		private const double tolerance = 1.0e-4;
		private const string passed = "Passed";
		private const string failed = "Failed";

		public Date CalculationDate { get; set; }
		public RegressionTest[] Tests { get; set; }

		public RegressionResult Run(DataBase configDb, DataBase marketDb) {
			RegressionResult result = new RegressionResult();

			int nTests = this.Tests.Length;
			RegressionTestResult[] testResults = new RegressionTestResult[nTests];
			bool regressionPassed = true;

			// An empty Tests array skips the loop and reports "Passed".
			for (int i = 0; i < nTests; i++) {
				RegressionTestResult testResult =
						new RegressionTestResult(this.Tests[i]);
				// Exceptions are caught per test, so one failing trade is marked failed with the
				// exception message and the loop continues.
				try {
					Trade trd = TradeFactory.Get(Tests[i].TradeID, configDb, true, true);
					trd.SetMarketData(CalculationDate, marketDb);

					double newValue = trd.PV(CalculationDate);
					testResult.NewValue = newValue;
					if (Math.Abs(newValue - testResult.OldValue) < tolerance) {
						testResult.TestResult = passed;
						testResult.TestComment = "";
					} else {
						testResult.TestResult = failed;
						testResult.TestComment = "Mismatch in value";
						regressionPassed = false;
					}
				} catch (Exception exc) {
					// NewValue is object so it can hold this text. ShowRegression casts it to
					// double only for value mismatches.
					testResult.NewValue = "Not calculated";
					testResult.TestResult = failed;
					testResult.TestComment = exc.Message;
					regressionPassed = false;
				}
				testResults[i] = testResult;
			}
			result.Result = regressionPassed ? passed : failed;
			result.TestResults = testResults;
			return result;
		}
	}

	public class RegressionResult {
		public string Result { get; set; }
		public RegressionTestResult[] TestResults { get; set; }
	}

	public class RegressionTestResult {
		public RegressionTestResult(RegressionTest test) {
			this.TradeID = test.TradeID;
			this.OldValue = test.OldValue;
		}
		public string TradeID { get; set; }
		public double OldValue { get; set; }
		public object NewValue { get; set; }
		public string TestResult { get; set; }
		public string TestComment { get; set; }
	}

	public class RegressionTest {
		public string TradeID { get; set; }
		public double OldValue { get; set; }
	}
}
