/*
 * These tests launch the built program under Mono through a bash stub script. The program gets
 * "EDGE" and a URL as its arguments, and the BROWSERS environment variable lists which browsers
 * the stub treats as registered. The stub writes its results into a fresh temporary directory. The
 * tests read those files back into a Desktop record: the started windows, the z-order lines and
 * the numbered event-log entries. They then check which browser was started, its arguments, its
 * place at the top of the z-order and the failures that were logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace URLTossLauncherW.Tests
{
    /// <summary>
    /// Runs the built URLTossLauncherW.exe under Mono on a stand-in desktop (stubs/desktop.sh), as a user would.
    /// </summary>
    public class RunClassTests
    {
        /// <summary>
        /// The URL holds a space and a double quote, and only the quote is expected to reach the
        /// browser percent-encoded, as URL_PASSED shows.
        /// </summary>
        private const string URL = "https://example.com/?q=a b\"c";
        private const string URL_PASSED = "https://example.com/?q=a b%22c";

        // tests/URLTossLauncherW.Tests/bin/<Configuration>/net10.0/
        private static readonly DirectoryInfo m_dirOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        /// <summary>
        /// Five Parent steps climb from net10.0 through the configuration folder, bin,
        /// URLTossLauncherW.Tests and tests to the repository root.
        /// </summary>
        private static readonly string m_strRoot = m_dirOutput.Parent.Parent.Parent.Parent.Parent.FullName;

        private class Desktop
        {
            public int ExitCode;
            public string[][] Browsers;
            public string[] ZOrder;
            public string[] EventLog;
        }

        private static string[] readLines(string strPath)
        {
            // A missing file counts as no lines, so a run that started nothing gives empty arrays
            // instead of throwing.
            return File.Exists(strPath) ? File.ReadAllLines(strPath) : new string[0];
        }

        private static string readEntry(string strPath)
        {
            // Trailing NUL characters are stripped first. The header lines are "Name: value" pairs
            // and the message is the last line, so an entry becomes "URLTOSS|1|8883|
            // execChromiumEdge Failed". First throws if a field is absent.
            string[] lines = File.ReadAllText(strPath).TrimEnd('\0').Split('\n');
            Func<string, string> field = name => lines.First(line => line.StartsWith(name + ": ")).Substring(name.Length + 2);
            return string.Join("|", field("Source"), field("EntryType"), field("InstanceID"), lines.Last());
        }

        private static Desktop run(string strBrowsers)
        {
            string strDesktop = Directory.CreateTempSubdirectory().FullName;
            // The configuration folder name of the test output is reused, so a Debug test run
            // checks the Debug build.
            string strExe = Path.Combine(m_strRoot, "src/URLTossLauncherW/bin", m_dirOutput.Parent.Name, "net48/URLTossLauncherW.exe");
            ProcessStartInfo info = new ProcessStartInfo("bash") { RedirectStandardOutput = true };
            foreach (string strArg in new[] { Path.Combine(m_strRoot, "stubs/desktop.sh"), "mono", strExe, "EDGE", URL })
                info.ArgumentList.Add(strArg);
            info.Environment["USER32_DESKTOP"] = strDesktop;
            info.Environment["BROWSERS"] = strBrowsers;

            using (Process proc = Process.Start(info))
            {
                // Standard output is drained before WaitForExit so that a full pipe cannot block
                // the child process.
                proc.StandardOutput.ReadToEnd();
                proc.WaitForExit();
                string strLog = Path.Combine(strDesktop, "eventlog/Application");
                // Log files are ordered by the numeric value of their names, so "10.log" follows
                // "9.log". CDViewer windows are left out of Browsers but stay in ZOrder.
                return new Desktop
                {
                    ExitCode = proc.ExitCode,
                    Browsers = readLines(Path.Combine(strDesktop, "started")).Select(line => line.Split('\t')).Where(window => window[1] != "CDViewer").ToArray(),
                    ZOrder = readLines(Path.Combine(strDesktop, "zorder")),
                    EventLog = (Directory.Exists(strLog) ? Directory.GetFiles(strLog, "*.log") : new string[0])
                        .OrderBy(entry => int.Parse(Path.GetFileNameWithoutExtension(entry))).Select(readEntry).ToArray(),
                };
            }
        }

        private static void assertBrowserBeforeCDViewers(Desktop desktop, string strBrowser)
        {
            // Exactly one non-CDViewer window must exist. Its first field is the value the z-order
            // lines are expected to contain.
            string[] browser = Assert.Single(desktop.Browsers);
            Assert.Equal(new[] { strBrowser, "--new-window", URL_PASSED }, browser.Skip(1));
            Assert.Equal(3, desktop.ZOrder.Length);
            Assert.Equal(browser[0] + "\t0\t3", desktop.ZOrder[0]);
            Assert.All(desktop.ZOrder.Skip(1), line => Assert.EndsWith("\t" + browser[0] + "\t3", line));
        }

        [Fact]
        public void EdgeOpensUrlAndComesBeforeCDViewers()
        {
            Desktop desktop = run("msedge chrome");

            assertBrowserBeforeCDViewers(desktop, "msedge.exe");
            Assert.Empty(desktop.EventLog);
        }

        [Fact]
        public void ChromeOpensUrlWhenEdgeIsNotRegistered()
        {
            Desktop desktop = run("chrome");

            assertBrowserBeforeCDViewers(desktop, "chrome.exe");
            Assert.Equal(new[] { "URLTOSS|1|8883| execChromiumEdge Failed" }, desktop.EventLog);
        }

        [Fact]
        public void NeitherBrowserLogsBothFailures()
        {
            // With no browser registered, the program still exits with 0 and logs the Edge failure
            // before the Chrome failure.
            Desktop desktop = run("");

            Assert.Equal(0, desktop.ExitCode);
            Assert.Empty(desktop.Browsers);
            Assert.Empty(desktop.ZOrder);
            Assert.Equal(new[] { "URLTOSS|1|8883| execChromiumEdge Failed", "URLTOSS|1|8883| execChrome Failed" }, desktop.EventLog);
        }
    }
}
