/*
 * Starts the console on generated command files and checks its log and saved results after
 * automatic runs; ConsoleRun disposes each console and its folder.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace AppTestConsole.Tests
{
    /// <summary>
    /// FormMain's automatic run, which starts by itself 2 s after the console opens.
    /// </summary>
    public class AutoRunTests
    {
        /// <summary>
        /// Parses the timestamp of the first "[----] name: Start" log line, to the second; if there
        /// is no such line, the test fails with the name.
        /// </summary>
        private static DateTime StartTime(String sLog, String sSource)
        {
            Match match = Regex.Match(sLog, @"^(\S+ \S+) \[-+\] " + sSource + ": Start", RegexOptions.Multiline);
            Assert.True(match.Success, sSource + " did not start");
            return DateTime.Parse(match.Groups[1].Value);
        }

        [Fact]
        public void RunsEveryTestAndRecordsItsResult()
        {
            // Results are expected to be saved under the test name with spaces turned to "=", and
            // start lines to use the name with spaces removed rather than the fifth field.
            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(0, 0,
                "'Yes' 'Pass Test' 'DEV' '1' 'PassTest'",
                "'Yes' 'Fail Test' 'DEV' '0' 'FailTest'",
                "'No' 'Side Test' 'DEV' '1' 'SideTest'",
                "'Third' 'Own Codes' 'DEV' 7 7 8 9",
                "'Yes' 'Child Test' 'DEV' '1' 'Group.Child'")))
            {
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("test: Fail")), run.Log);
                // The lines are sorted first, so file order is not checked; "Own Codes" exits with
                // 7, the first of its codes 7 8 9, and is saved as 1.
                Assert.Equal(new[] { "Child=Test=1", "Fail=Test=0", "Own=Codes=1", "Pass=Test=1", "Side=Test=1" },
                    run.Saved.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(s => s));
                foreach (String sSource in new[] { "PassTest", "FailTest", "SideTest", "OwnCodes", "ChildTest" })
                {
                    StartTime(run.Log, sSource);
                }
                // devtest writes its own line to the log path that it was given.
                Assert.Contains("[devtest] 1 PassTest " + run.Dir, run.Log);
            }
        }

        [Fact]
        public void CancelBehaviourStopsGoesOnOrQuits()
        {
            // The middle test exits with 9, the last of its codes, which takes the cancel path;
            // the runs below set cancel behaviour 0, 1 and 2.
            String[] saTest = { "'Yes' 'First' 'DEV' '1' 'First'", "'Third' 'Cancel' 'DEV' 9 7 8 9", "'Yes' 'Last' 'DEV' '1' 'Last'" };

            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(0, 0, saTest)))
            {
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("Cancel cancel")), run.Log);
                // With behaviour 0 the run stops: 3 more seconds pass without Last starting or any
                // overall result being logged.
                Thread.Sleep(3000);
                Assert.DoesNotContain("Last: Start", run.Log);
                Assert.DoesNotMatch("test: (Pass|Fail)", run.Log);
            }
            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(1, 0, saTest)))
            {
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("test: Pass")), run.Log);
                Assert.Contains("Cancel continue", run.Log);
            }
            // Behaviour 2 ends the console with exit code 0 before Last starts.
            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(2, 0, saTest)))
            {
                Assert.True(run.Process.WaitForExit(40000));
                Assert.Equal(0, run.Process.ExitCode);
                Assert.Contains("Cancel exit", run.Log);
                Assert.DoesNotContain("Last: Start", run.Log);
            }
        }

        [Fact]
        public void DemoModeWaitsBetweenTests()
        {
            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(0, 1, "'Yes' 'One' 'DEV' '1' 'One'", "'Yes' 'Two' 'DEV' '1' 'Two'")))
            {
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("test: Pass")), run.Log);
                // Demo flag 1 is expected to put at least 4 s between the two starts, measured on
                // whole-second timestamps.
                Assert.True((StartTime(run.Log, "Two") - StartTime(run.Log, "One")).TotalSeconds >= 4, run.Log);
            }
        }

        [Fact]
        public void NoTestsRunAlongsideAndGuiTestsOneAtATime()
        {
            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(0, 0,
                "'No' 'Slow' 'DEV' '1 3' 'Slow'",
                "'Yes' 'Quick' 'DEV' '1' 'Quick'",
                "'Yes' 'Wait' 'DEV' '1 2' 'Wait'",
                "'Yes' 'Next' 'DEV' '1' 'Next'")))
            {
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("test: Pass")), run.Log);
                String sLog = run.Log;
                // Quick finishing before Slow shows that the "No" test did not hold back the next
                // one; Next starting after Wait shows that "Yes" tests run one at a time.
                Assert.True(sLog.IndexOf("DEBUG: Quick") < sLog.IndexOf("DEBUG: Slow"), sLog);
                Assert.True(sLog.IndexOf("DEBUG: Wait") < sLog.IndexOf("Next: Start"), sLog);
            }
        }

        [Fact]
        public void ProgramThatCannotStartIsRecordedAsFail()
        {
            // Starting a program that does not exist throws; the run is expected to log the
            // exception, save Missing as 0 and still run After.
            using (ConsoleRun run = new ConsoleRun(ConsoleRun.Command(0, 0,
                "'Yes' 'Missing' '/nonexistent/devtest' '1' 'Missing'",
                "'Yes' 'After' 'DEV' '1' 'After'")))
            {
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("test: Fail")), run.Log);
                Assert.Contains("Missing=0", run.Saved);
                Assert.Contains("After=1", run.Saved);
                Assert.Contains("Exception", run.Log);
            }
        }

        [Fact]
        public void WithoutCommandFileTheConsoleEnds()
        {
            // With null, no tests.txt is written, and the console is expected to exit on its own
            // with code 0.
            using (ConsoleRun run = new ConsoleRun(null))
            {
                Assert.True(run.Process.WaitForExit(40000));
                Assert.Equal(0, run.Process.ExitCode);
            }
        }
    }
}
