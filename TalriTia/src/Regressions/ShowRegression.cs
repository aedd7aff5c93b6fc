/*
 * Runs stored regressions and writes a text report to a TextDisplayer. The first RunRegression
 * loops over every regression listed in the config database, calls the second overload per ID,
 * counts passes and prints totals. The second overload loads, runs and prints one regression,
 * lists its failed trades and returns whether it passed.
 */
using System;

using TalriTia;
using TalriTia.Trades; 

namespace TalriTia.Regressions {
	public class ShowRegression {
		private const string done = "OK";
		private const string format = "0,0.00";

		public static void RunRegression(DataBase configDb, DataBase marketDb, TextDisplayer display) {
			ObjectDescription[] regressions = configDb.ListObjects(ObjectCategory.Regressions);
			int nRegressions = regressions.Length;
			int nPassed = 0;

			for (int iRegression = 0; iRegression < nRegressions; iRegression++) {
				if (RunRegression(configDb, marketDb, regressions[iRegression].ID, display))
					nPassed++;
			}

			display.AppendText("<><><><><><><><><><><><><><><><><><><><><><><><>\n");
			display.AppendText("<><><><><><><><><><> Statistics <><><><><><><><><><><>\n");
			display.AppendText("<><><><><><><><><><><><><><><><><><><><><><><><>\n");

			// With no regressions listed, nPassed and nRegressions are both 0, so the summary says
			// PASSED with 0/0.
			bool allPassed = nPassed == nRegressions;
			string result = allPassed ? "PASSED!" : "FAILED!!!!";

			display.AppendText("Regression result: " + result + "\n");
			if (allPassed) {
				display.AppendText("Passed: " + nPassed.ToString() + "/" + nRegressions.ToString() + "\n");
			} else {
				display.AppendText("Failed: " + (nRegressions - nPassed).ToString() + "/" + nRegressions.ToString() + "\n");
			}
		}

		public static bool RunRegression(DataBase configDb, DataBase marketDb,
											string regressionID, TextDisplayer display) {
			display.AppendText("<><><><><><><><><><><><><><><><><><><><><><><><>\n");
			display.AppendText("<><><><><><><><><><><><><><><><><><><><><><><><>\n");
			display.AppendText("Test ID: " + regressionID + " \n");
			display.AppendText("Loading... ");
			Regression regression = configDb.Get<Regression>(regressionID, ObjectCategory.Regressions);
			display.AppendText("OK\n");
			display.AppendText(regression.Description + "\n");

			display.AppendText("Running... ");
			RegressionResult result = regression.Run(configDb, marketDb);
			display.AppendText("OK\n");

			// Pass is decided by comparing the upper-cased result with "PASSED", which matches the
			// "Passed" string set by Regression.Run.
			string res = result.Result.ToUpper();
			bool passed = res == "PASSED";
			display.AppendText("Test result: " + res + "!\n");

			RegressionTestResult[] testResults = result.TestResults;
			int nTests = testResults.Length;
			if (passed) {
				display.AppendText("Passed: " + nTests.ToString() + "/" + nTests.ToString() + "\n");
			} else {
				// Failed tests are counted in a first pass so the count can be printed before the
				// list of failed components.
				int nFailed = 0;
				for (int i = 0; i < nTests; i++) {
					if (testResults[i].TestResult.ToUpper() != "PASSED") {
						nFailed++;
					}
				}
				display.AppendText("Failed: " + nFailed.ToString() + "/" + nTests.ToString() + "\n");
				display.AppendText("<><><><> Failed components <><><><>\n");
				for (int i = 0; i < nTests; i++) {
					if (testResults[i].TestResult.ToUpper() != "PASSED") {
						nFailed++;
						string msg = testResults[i].TradeID + ": " + testResults[i].TestComment + ". ";
						// Only value mismatches carry a numeric NewValue, while other failures
						// hold the text "Not calculated", so the double cast is limited to this
						// branch. Values use grouping and two decimals; for example, 12345.678
						// shows as 12,345.68 under an English culture.
						if (testResults[i].TestComment == "Mismatch in value") {
							display.AppendText(msg + "Old value = " + testResults[i].OldValue.ToString(format) +
												". New value = " + ((double)testResults[i].NewValue).ToString(format) + "\n");
						} else {
							display.AppendText(msg + "\n");
						}
					}
				}
			}

			return passed;
		}
	}
}
