/*
 * Runs winApp.exe under mono with a unique tag and a second argument, and waits up to a minute for
 * a zero exit code. It then finds the tev_*.txt log beside the test binaries by that tag. It
 * checks the log's name pattern, the numbered argument list, and the gap between the last two
 * stamps on the line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace TalriTia.Tests
{
    public class ConsoleProgramTests
    {
        [Fact]
        public void LogsItsArgumentsBesideTheProgram()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The "N" format gives 32 hex digits without dashes, so the tag cannot contain the " -
            // " separator used to split the line.
            string tag = Guid.NewGuid().ToString("N");
            // Logs that already exist are recorded so that only a log created by this run is
            // deleted at the end.
            string[] before = Directory.GetFiles(folder, "tev_*.txt");

            ProcessStartInfo start = new ProcessStartInfo("mono", "winApp.exe " + tag + " second")
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            };
            using (Process process = Process.Start(start))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }

            // The log is named after the start second, in the program's own folder.
            string log = Directory.GetFiles(folder, "tev_*.txt").Single(f => File.ReadAllText(f).Contains(tag));
            string line = File.ReadAllLines(log).Single(l => l.Contains(tag));
            Assert.Matches(@"^tev_\d{4}-\d\d-\d\d-\d\d-\d\d-\d\d\.txt$", Path.GetFileName(log));
            Assert.Contains(" - 1 - " + tag + ";  - 2 - second; ", line);
            // With arguments it works about five seconds between its start and end stamps.
            string[] parts = line.Split(new[] { " - " }, StringSplitOptions.None);
            // The last two " - " fields are the start and end stamps. Trim strips the spaces
            // around them before the exact parse.
            DateTime[] stamps = parts.Skip(parts.Length - 2).Select(t => DateTime.ParseExact(t.Trim(), "yyyy-MM-dd-HH-mm-ss", null)).ToArray();
            Assert.InRange((stamps[1] - stamps[0]).TotalSeconds, 4.0, 30.0);
            if (!before.Contains(log))
                File.Delete(log);
        }
    }
}
