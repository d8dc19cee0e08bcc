using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace AppTestConsole
{
    public class SubTestPara
    {
        public String sAppToRun;
        public String sAppPara;
        public Button testButton;
        public Form ui;
        public int index;
        public bool isGUITest;
    }

    public class TestExitEventArgs : EventArgs
    {
        public Process Process;
        public bool testGUI;
        public Button Button;
        public int index;
    }

    /// <summary>
    /// Runs one test program and raises TestExited on the form's thread when it exits.
    /// </summary>
    public class SubTest
    {
        public event EventHandler<TestExitEventArgs> TestExited;

        /// <summary>
        /// True when the program started; a program that cannot start throws to the caller.
        /// </summary>
        public bool Start(SubTestPara para)
        {
            Process process = new Process();

            process.StartInfo.FileName = para.sAppToRun;
            process.StartInfo.Arguments = para.sAppPara;
            process.StartInfo.UseShellExecute = false;
            process.EnableRaisingEvents = true;
            process.SynchronizingObject = para.ui;

            process.Exited += delegate(Object sender, EventArgs e)
            {
                TestExitEventArgs args = new TestExitEventArgs();
                args.Process = process;
                args.testGUI = para.isGUITest;
                args.Button = para.testButton;
                args.index = para.index;

                TestExited(this, args);
            };

            return process.Start();
        }
    }
}
