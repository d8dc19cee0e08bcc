/*
 * Runs the built console under Mono in a fresh folder with a given command file and saved results,
 * then exposes its log and result file, presses its window through xdotool, and on Dispose kills
 * it and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The console's windows share one display, and the press tests aim at the only console window.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppTestConsole.Tests
{
    /// <summary>
    /// The built console under Mono in a new temporary folder, with a command file whose tests
    /// run stubs/devtest.sh (DEV in a test line); Dispose ends the console it started.
    /// </summary>
    class ConsoleRun : IDisposable
    {
        /// <summary>
        /// A GUID without hyphens keeps each run's folder apart.
        /// </summary>
        public readonly String Dir = Path.Combine(Path.GetTempPath(), "imt-" + Guid.NewGuid().ToString("N"));
        public Process Process;

        public ConsoleRun(String sCommand, String sSaved = null)
        {
            String sBin = AppDomain.CurrentDomain.BaseDirectory;
            String sDevTest = sBin;
            // Walks up from the test binaries to the folder holding stubs/devtest.sh; if none
            // does, GetDirectoryName reaches null and Path.Combine throws.
            while (!File.Exists(Path.Combine(sDevTest, "stubs", "devtest.sh")))
            {
                sDevTest = Path.GetDirectoryName(sDevTest);
            }

            Directory.CreateDirectory(Dir);
            // The console runs from this folder, so tests.txt, the log folder and TestResult.data
            // sit beside it.
            foreach (String sFile in Directory.GetFiles(sBin, "AppTestConsole.exe*").Concat(Directory.GetFiles(sBin, "System.*.dll")))
            {
                File.Copy(sFile, Path.Combine(Dir, Path.GetFileName(sFile)));
            }
            if (sCommand != null)
            {
                // Every "DEV" anywhere in the text becomes devtest.sh's full path.
                File.WriteAllText(Path.Combine(Dir, "tests.txt"), sCommand.Replace("DEV", Path.Combine(sDevTest, "stubs", "devtest.sh")));
            }
            if (sSaved != null)
            {
                File.WriteAllText(SavedFile, sSaved);
            }
            Start();
        }

        /// <summary>
        /// A command file in English with the given cancel behaviour and demo flag; ' stands for ".
        /// </summary>
        public static String Command(int iCancel, int iDemo, params String[] saTest)
        {
            // For example, Command(0, 1, "'Yes' 'One' 'DEV' '1' 'One'") gives the lines iMT,
            // LightBlue, 1, 0, 1, tests, then "Yes" "One" "DEV" "1" "One".
            return ("iMT\nLightBlue\n1\n" + iCancel + "\n" + iDemo + "\ntests\n" + String.Join("\n", saTest) + "\n").Replace('\'', '"');
        }

        public String SavedFile
        {
            get { return Path.Combine(Dir, "TestResult.data"); }
        }

        public String Saved
        {
            get { return File.Exists(SavedFile) ? File.ReadAllText(SavedFile) : ""; }
        }

        public String Log
        {
            get
            {
                String sDir = Path.Combine(Dir, "log");
                // Empty until the log folder exists; after that, all log files joined together.
                return Directory.Exists(sDir) ? String.Concat(Directory.GetFiles(sDir).Select(File.ReadAllText)) : "";
            }
        }

        public void Start()
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "AppTestConsole.exe");
            psi.WorkingDirectory = Dir;
            psi.UseShellExecute = false;
            // MONO_IOMAP=all lets Mono match file paths whatever their case or separators.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process = Process.Start(psi);
        }

        public static bool WaitFor(Func<bool> condition, int iSeconds = 40)
        {
            // Polls five times a second, 200 times for the default 40 s, then checks once more and
            // returns that answer.
            for (int i = 0; (i < iSeconds * 5) && !condition(); i++)
            {
                Thread.Sleep(200);
            }
            return condition();
        }

        /// <summary>
        /// Presses iCount times at a fraction of the console window's width and height.
        /// </summary>
        public void Press(double dX, double dY, int iCount)
        {
            // --sync waits for a visible window whose title starts with "iMT Ver"; the first id
            // found is used.
            String sWindow = Xdotool("search --sync --onlyvisible --name \"^iMT Ver\"").Split('\n')[0];
            String[] saGeometry = Xdotool("getwindowgeometry --shell " + sWindow).Split('\n');
            // Substring skips "WIDTH=" or "HEIGHT="; for example, an 800 x 600 window with 0.875
            // gives the point 700, 525, and repeated clicks come 120 ms apart.
            int iWidth = int.Parse(saGeometry.First(s => s.StartsWith("WIDTH=")).Substring(6));
            int iHeight = int.Parse(saGeometry.First(s => s.StartsWith("HEIGHT=")).Substring(7));
            Xdotool("mousemove --window " + sWindow + " " + (int)(iWidth * dX) + " " + (int)(iHeight * dY) + " click --repeat " + iCount + " --delay 120 1");
        }

        public static String Xdotool(String sArguments)
        {
            // timeout stops xdotool after 30 s, so a search that never succeeds cannot hang the
            // test.
            ProcessStartInfo psi = new ProcessStartInfo("timeout", "30 xdotool " + sArguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process process = Process.Start(psi))
            {
                String sOutput = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return sOutput.Trim();
            }
        }

        public void Dispose()
        {
            // Kills only a console that is still running, and waits for it to end so the folder
            // can then be deleted.
            if (!Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit();
            }
            Directory.Delete(Dir, true);
        }
    }
}
