/*
 * Records the command-line arguments, waits about five seconds when any were given, then appends
 * one line with the arguments and the start and end timestamps to a log file beside the
 * executable.
 */
using System;
using System.IO;
using System.Reflection;

namespace winApp
{
	static class Program
	{
        public static string m_exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Set once before Main runs; it also names the log file, so every LogInfo call in a run
        /// appends to the same file.
        /// </summary>
        public static string strTimestamp_start = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
        public static string strTimestamp_end = "";

		[STAThread]
		static void Main(string[] args)
		{
            string strArgsLine = "";

			if (args.Length > 0) 
			{ 
                for (int i = 0; i < args.Length; i++)
				    strArgsLine += " - " + (i+1) + " - " + args[i] + "; ";


                // do something here to make it take time after running with parameters
				for (int i = 0; i < 10; i++)
				{
                    // Ten 500 ms sleeps make a delay of about five seconds.
                    System.Threading.Thread.Sleep(500);
				}
            }
            else strArgsLine = "no arguments";

            strTimestamp_end = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");

            LogInfo(strArgsLine + " - " + strTimestamp_start + " - " + strTimestamp_end);

        }

        public static void LogInfo(String i_info)
        {
            string l_logPath = Path.Combine(m_exePath, "tev_" + strTimestamp_start + ".txt");

            File.AppendAllText(l_logPath, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "--" + i_info + Environment.NewLine);

        }

    }
}
