using System;
using System.Threading;
using Xunit;

namespace AppTestConsole.Tests
{
    /// <summary>
    /// Presses on the console's buttons through the real window. With up to 15 tests the grid has
    /// 4 columns and 4 rows: the first test's button holds the point at 1/8 of the width and
    /// height, Exit the point at 7/8. A single press counts after the 500 ms double-click time.
    /// </summary>
    public class PressTests
    {
        private static readonly String s_sCommand = ConsoleRun.Command(0, 0, "'Yes' 'Pass Test' 'DEV' '1' 'PassTest'", "'Yes' 'Other' 'DEV' '1' 'Other'");

        [Fact]
        public void SavedResultsResumeWithoutRunningAndExitEndsAtOnce()
        {
            using (ConsoleRun run = new ConsoleRun(s_sCommand, "Pass=Test=1\nOther=0\n"))
            {
                Thread.Sleep(5000);
                Assert.DoesNotContain("----", run.Log);
                run.Press(0.875, 0.875, 1);
                Assert.True(run.Process.WaitForExit(10000));
                Assert.Contains("Other=0", run.Saved);
            }
        }

        [Fact]
        public void OnePressRunsThatTestAndReplacesItsResult()
        {
            using (ConsoleRun run = new ConsoleRun(s_sCommand, "pass=test=0\nOther=0\n"))
            {
                run.Press(0.125, 0.125, 1);
                Assert.True(ConsoleRun.WaitFor(() => run.Saved.Contains("Pass=Test=1")), run.Log);
                Assert.Single(run.Saved.Split('\n'), s => s.StartsWith("pass=test", StringComparison.OrdinalIgnoreCase));
                Assert.Single(run.Log.Split('\n'), s => s.EndsWith(": Start"));
            }
        }

        [Fact]
        public void DoublePressShowsTheLog()
        {
            using (ConsoleRun run = new ConsoleRun(s_sCommand, "Pass=Test=1\n"))
            {
                run.Press(0.125, 0.125, 2);
                Assert.NotEqual("", ConsoleRun.Xdotool("search --sync --onlyvisible --name \"^Log$\""));
                Assert.DoesNotContain("----", run.Log);
            }
        }

        [Fact]
        public void DoublePressOnExitDeletesTheResults()
        {
            using (ConsoleRun run = new ConsoleRun(s_sCommand, "Pass=Test=1\n"))
            {
                run.Press(0.875, 0.875, 2);
                Assert.True(run.Process.WaitForExit(10000));
                Assert.Equal("", run.Saved);
                run.Start();
                Assert.True(ConsoleRun.WaitFor(() => run.Log.Contains("test: Pass")), run.Log);
            }
        }
    }
}
