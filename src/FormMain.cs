/*
 * Runs a test console: ReadSections parses the first .txt file in the startup folder into arrays
 * indexed by button and slot. FormMain_Load then lays out one button for each section or dotted
 * group, plus an Exit button. Unless a saved result file was read, the Shown timer starts an
 * automatic run. In it, StartOneGUISubTest launches tests in order through DoSubTest and SubTest,
 * and SubTestExited continues the run after each GUI test. OnSubTestDone maps each exit code to
 * pass, fail or cancel, saves it through TestResult and recolors the button. Once every button is
 * done, OnAllSubTestDone enables the buttons and may show the summary dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics; // include Process
using System.IO;
using System.Threading;
using AppTestConsole.Properties;
using System.Runtime.InteropServices;

using CommonAPI;

namespace AppTestConsole
{
    public class FormMain : Form
    {
        /// <summary>
        /// Values of the fourth command-file line. When a test is cancelled, OnSubTestDone exits
        /// the process for 2, only logs for 1, and stops the automatic run for 0; any other value
        /// does nothing.
        /// </summary>
        private const int BEHAVIOR_CANCEL = 0;
        private const int BEHAVIOR_CONTINUE = 1;
        private const int BEHAVIOR_EXIT = 2;
        private const int BEHAVIOR_RESUME = 3;

        private int m_iCancelBehavior = BEHAVIOR_CANCEL;
        /// <summary>
        /// Set only by a cancel under BEHAVIOR_CANCEL. SubTestExited then finishes the run instead
        /// of launching the next GUI test.
        /// </summary>
        private bool m_bAutoTestCanceled = false;

        /// <summary>
        /// Defaults, which FormMain_Load overwrites from the window size for every section count
        /// ReadSections can produce.
        /// </summary>
        private int m_iButtonWidth = 150,
                    m_iButtonHeight = 80,
                    m_iButtonGapX = 10,
                    m_iButtonGapY = 1;

        private const String ATTR_COMMON = "Common";
        private const String Version = "1.1.0.2";

        /// <summary>
        /// Matched with IndexOf against the first field of each test line. "No" is checked before
        /// "Yes", and "Yes" before "Third".
        /// </summary>
        private const String RUN_GUI_YES = "Yes";
        private const String RUN_GUI_NO = "No";
        private const String RUN_GUI_THIRD = "Third";

        /// <summary>
        /// TEST_COUNT caps the number of buttons. SUB_COUNT caps the children of one dotted group,
        /// so every per-slot array has SUB_COUNT + 1 columns.
        /// </summary>
        private const int TEST_COUNT = 35;
        private const int SUB_COUNT = 15;
        private ToolButton[] m_buttonArray = new ToolButton[TEST_COUNT];
        private ToolButton button_Exit;

        private String m_sCommandFile;
        private String m_sAttrColor;
        private String m_sAttrLanguage;

        private int m_iDemoSleepTime;

        private int m_iSectionCount;
        /// <summary>
        /// Slot 0 holds the single section or a parent's first child; the code that launches tests
        /// reads only slot 0.
        /// </summary>
        private String[,] m_saSection = new String[TEST_COUNT, SUB_COUNT + 1];
        /// <summary>
        /// Per-slot result code: 100 means parsed but not yet run, 1 pass, 0 fail, -1 cancel.
        /// IsAllSubTestPass treats only 0 as a failure.
        /// </summary>
        private int[,] m_iaSection = new int[TEST_COUNT, SUB_COUNT + 1];

        private String[,] m_saApplication = new String[TEST_COUNT, SUB_COUNT + 1];
        private String[,] m_saParameter = new String[TEST_COUNT, SUB_COUNT + 1];
        /// <summary>
        /// Run mode per slot: 1 for "No", 0 for "Yes", 3 for "Third". Modes 0 and 3 count as GUI
        /// tests, and so does a field matching none of the three, since the int stays 0.
        /// </summary>
        private int[,] m_iaSupportMultitask = new int[TEST_COUNT, SUB_COUNT + 1];

        /// <summary>
        /// Button caption text. ReadSections turns its spaces into carriage returns so each word
        /// sits on its own line.
        /// </summary>
        private String[,] m_saDevDescription = new String[TEST_COUNT, SUB_COUNT + 1];

        /// <summary>
        /// Index of the next section the automatic run will start. Only StartOneGUISubTest advances
        /// it.
        /// </summary>
        private int m_iCurrentSection = 0;

        private String m_sLogDir;
        private String m_sLogFile;
        private String m_sTestResultFile;
        private TestResult m_testresult = null;
        /// <summary>
        /// Exit codes that mean pass, fail and cancel. They are reset to 1, 0, -1 for each test,
        /// except in mode 3, where the last three parameter words replace them.
        /// </summary>
        private int m_iPass = 1;
        private int m_iFail = 0;
        private int m_iCancel = -1;

        /// <summary>
        /// Completion flags. OnSubTestDone counts column 0 of the first m_iSectionCount rows to
        /// decide that the whole run is finished.
        /// </summary>
        private bool[,] m_bTestDone = new bool[TEST_COUNT, SUB_COUNT + 1];
        /// <summary>
        /// Blocks a second click from launching a test that is still running. OnSubTestDone clears
        /// it.
        /// </summary>
        private bool[] m_isTestRunning = new bool[TEST_COUNT];

        private Thread[,] m_threadMultitask = new Thread[TEST_COUNT, SUB_COUNT + 1];

        /// <summary>
        /// True until a saved result file is found or a run finishes. It gates the timer start, the
        /// chaining of GUI tests and the final summary dialog.
        /// </summary>
        private bool m_bAutoRun = true;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Timer autoTestTimer;

        public FormMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends a status line to the caption and colors the button from a saved code of 1, 0 or
        /// -1. Any other code only resets the color to white.
        /// </summary>
        public void SetButtonTestResult(Button button, ResultItem ri)
        {
            if (ri.iResult == 1) // pass
            {
                button.Text = button.Text + "\nPass";
                button.BackColor = Color.Green;
            }
            else if (ri.iResult == 0) // fail
            {
                button.Text = button.Text + "\nFail";
                button.BackColor = Color.Red;
            }
            else if (ri.iResult == -1)
            {
                button.Text = button.Text + "\nCancel";
                button.BackColor = Color.Yellow;
            }
            else
            {
                button.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Restores earlier results onto the buttons. Each caption is normalized the way
        /// GetButtonSection builds the saved keys and compared case-insensitively; e.g. the caption
        /// "Wifi\rTest" becomes "Wifi=Test". Only the first matching button is updated for each
        /// result.
        /// </summary>
        public void SetAllButtonTestResult()
        {
            foreach (ResultItem ri in m_testresult.m_listResult)
            {
                foreach (Button b in m_buttonArray)
                {
                    if (b != null)
                    {
                        String text = b.Text;

                        text = (text.Replace("\r\n", "=-")).Replace("\r", "=").Replace("\n", "-");

                        if (!String.IsNullOrWhiteSpace(text))
                        {
                            if (String.Compare(text, ri.sSection, true) == 0)
                            {
                                SetButtonTestResult(b, ri);
                                break;
                            }
                        }
                    }
                }
            }
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            CommonAPI.Common.SetWindowTopMost(this);
            CommonAPI.Common.SetAutoRotation(false);

            // The saved results live beside the executable. Whether Load reads them decides, at
            // the end of this method, whether the automatic run is skipped.
            m_sTestResultFile = Application.StartupPath + @"\TestResult.data";

            m_testresult = new TestResult();

            bool bTestResultRead = m_testresult.Load(m_sTestResultFile);

            Version version = new Version(Application.ProductVersion);
            String sVersion = version.ToString();

            this.Text = "iMT Ver" + sVersion;

            // Without a command file there is nothing to show, so screen rotation is restored and
            // the process ends.
            m_sCommandFile = GetFilePath(Application.StartupPath, ".txt");

            if (m_sCommandFile == "")
            {
                CommonAPI.Common.SetAutoRotation(true);
                System.Environment.Exit(0);
                return;
            }

            // Must run before layout, because the column count, the captions and the loop bound
            // all come from the parsed sections.
            ReadSections(m_sCommandFile);

            BackColor = Common.GetColor(m_sAttrColor);

            int iX = 0, iY = 0;
            int iGapLeft = 20;
            int iGapY = 40;
            int iColumnCount = 4;

            // The column count follows the section count: up to 15 gives 4, 16 to 24 gives 5, and
            // 25 to 35 gives 6. With 4 columns and a width of 1040, each button is (1040 - 10 -
            // 20) / 4 - 10 = 242 pixels wide, using integer division.
            if (m_iSectionCount <= SUB_COUNT)
            {
                m_iButtonWidth = (this.Width - m_iButtonGapX - (iGapLeft)) / 4 - m_iButtonGapX;
                m_iButtonHeight = (this.Height - m_iButtonGapY - iGapY) / 4 - m_iButtonGapY;

                iColumnCount = 4;
            }
            else if ((m_iSectionCount <= 24) && (m_iSectionCount > SUB_COUNT))
            {
                m_iButtonWidth = (this.Width - m_iButtonGapX) / 5 - m_iButtonGapX;
                m_iButtonHeight = (this.Height - m_iButtonGapY) / 5 - m_iButtonGapY;

                iColumnCount = 5;
            }
            else if ((m_iSectionCount <= TEST_COUNT) && (m_iSectionCount > 24))
            {
                m_iButtonWidth = (this.Width - m_iButtonGapX) / 6 - m_iButtonGapX;
                m_iButtonHeight = (this.Height - m_iButtonGapY) / 6 - m_iButtonGapY;

                iColumnCount = 6;
            }

            for (int iSection = 0; iSection < m_iSectionCount; iSection++)
            {
                m_buttonArray[iSection] = new ToolButton();

                // Column is iSection % iColumnCount, and iY changes only when a new row begins.
                // With 4 columns, section 5 lands in column 1 of row 1.
                iX = m_iButtonGapX + iSection % iColumnCount * (m_iButtonWidth + m_iButtonGapX);

                if ((iSection % iColumnCount) == 0)
                {
                    iY = m_iButtonGapY + iSection / iColumnCount * (m_iButtonHeight + m_iButtonGapY);
                }
                m_buttonArray[iSection].Location = new System.Drawing.Point(iX, iY);
                // The name holds the array index. button_Click and DoSubTest parse it back with
                // Convert.ToInt32, so it must stay numeric.
                m_buttonArray[iSection].Name = iSection.ToString();
                m_buttonArray[iSection].Size = new System.Drawing.Size(m_iButtonWidth, m_iButtonHeight);
                m_buttonArray[iSection].TabIndex = iSection;
                // Slot 0's description. For a dotted group that is the text of its first child.
                m_buttonArray[iSection].Text = m_saDevDescription[iSection, 0];

                m_buttonArray[iSection].BackColor = System.Drawing.Color.White;

                m_buttonArray[iSection].Click += new System.EventHandler(button_Click);

                m_buttonArray[iSection].DoubleClick += new EventHandler(button_DoubleClick);

                if (iColumnCount == 4)
                {
                    m_buttonArray[iSection].Font = new Font("SimHei", 32, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
                }
                else if (iColumnCount == 5)
                {
                    m_buttonArray[iSection].Font = new Font("SimHei", 24, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
                }
                else if (iColumnCount == 6)
                {
                    m_buttonArray[iSection].Font = new Font("SimHei", 22, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
                }

                // Buttons stay disabled until EnableAllButton runs at the end of a run, or right
                // away when saved results exist.
                m_buttonArray[iSection].Enabled = false;

                this.Controls.Add(m_buttonArray[iSection]);
            }

            // Exit takes the cell at the last column and the last row of a square grid. That cell
            // is always free: 15 sections fill cells 0 to 14 of a 4x4 grid, 24 fill 0 to 23 of
            // 5x5, and 35 fill 0 to 34 of 6x6.
            iX = m_iButtonGapX + (iColumnCount - 1) * (m_iButtonWidth + m_iButtonGapX);
            iY = m_iButtonGapY + (iColumnCount - 1) * (m_iButtonHeight + m_iButtonGapY);

            button_Exit = new ToolButton();
            this.Controls.Add(button_Exit);
            button_Exit.Click += new System.EventHandler(button_Exit_Click);
            button_Exit.DoubleClick += new EventHandler(button_Exit_DoubleClick);
            button_Exit.Text = "Exit";
            button_Exit.BackColor = System.Drawing.Color.White;
            button_Exit.Location = new System.Drawing.Point(iX, iY);
            button_Exit.Size = new System.Drawing.Size(m_iButtonWidth, m_iButtonHeight);
            button_Exit.Font = new Font("SimHei", 32, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            button_Exit.Enabled = false;

            String sDir = Application.StartupPath + @"\log";

            if (!Directory.Exists(sDir))
            {
                Directory.CreateDirectory(sDir);
            }

            m_sLogDir = Application.StartupPath + @"\log\";

            // One log file per day, named from the year, month and day joined by underscores
            // without zero padding.
            m_sLogFile = Application.StartupPath + @"\log\" + DateTime.Now.Year + "_" + DateTime.Now.Month + "_" + DateTime.Now.Day + ".txt";

            String source = "Console";
            String content = "Start test - v" + Version;

            CommonAPI.Common.WriteLogFile(m_sLogFile, source, source, content);

            // Every completion and running flag starts cleared before any test can run.
            for (int iSection = 0; iSection < TEST_COUNT; iSection++)
            {
                for (int iSub = 0; iSub < (SUB_COUNT + 1); iSub++)
                {
                    m_bTestDone[iSection, iSub] = false;
                }

                m_isTestRunning[iSection] = false;
            }

            // Colors buttons from saved results before deciding whether to run automatically.
            SetAllButtonTestResult();

            // Saved results turn this into a manual session. All buttons are marked done, so each
            // later manual test immediately passes the all-done check in OnSubTestDone, which then
            // shows no summary because m_bAutoRun is false.
            if (bTestResultRead)
            {
                m_bAutoRun = false;

                EnableAllButton();

                for (int i = 0; i < m_iSectionCount; i++)
                {
                    m_bTestDone[i, 0] = true;
                }
            }
        }

        /// <summary>
        /// Returns the first path, in Directory.GetFiles order, whose first occurrence of the
        /// extension lies in its last extension-length characters, or "" when none does. The match
        /// is case-sensitive, and a path containing the extension earlier is skipped.
        /// </summary>
        private String GetFilePath(String sDirPath, String sExtension)
        {
            String sFilename = "";

            foreach (string fileName in Directory.GetFiles(sDirPath))
            {
                if (fileName.IndexOf(sExtension) >= (fileName.Length - sExtension.Length))
                {
                    sFilename = fileName;
                    break;
                }
            } // foreach (string fileName in Directory.GetFiles(sDirPath))

            return sFilename;
        }

        /// <summary>
        /// Returns the text between the first "=" and the first "|", or before "|" when there is no
        /// "="; gives "" when "|" is missing or comes first.
        /// </summary>
        private String GetAttrValue(String str)
        {
            String sRet = "";

            int iPos1 = str.IndexOf("=");
            int iPos2 = str.IndexOf("|");

            if (iPos1 < iPos2)
            {
                sRet = str.Substring(iPos1 + 1, iPos2 - iPos1 - 1);
            }
            else
            {
                sRet = "";
            }

            return sRet;
        }

        /// <summary>
        /// The sender's Name gives the section index. Clicks on a test that is already running are
        /// ignored.
        /// </summary>
        private void button_Click(Object sender, EventArgs e)
        {
            int index = System.Convert.ToInt32(((Button)sender).Name);

            if (!m_isTestRunning[index])
            {
                m_isTestRunning[index] = true;

                StartSingleSubTest(index);
            }
        }

        /// <summary>
        /// Shows the log modally, then puts the console back on top because the dialog may have
        /// changed the window order.
        /// </summary>
        private void button_DoubleClick(Object sender, EventArgs e)
        {
            // show log ->
            FormShowLog fsl = new FormShowLog(m_sLogFile);

            fsl.ShowDialog();
            Common.SetWindowTopMost(this);
            // show log <-
        }

        /// <summary>
        /// Strips earlier status suffixes from the caption so a rerun shows a single status line.
        /// The log source is the caption with spaces and line breaks removed.
        /// </summary>
        private bool DoSubTest(Button button, bool bGuiTest)
        {
            bool bRet = false;

            int index = System.Convert.ToInt32(button.Name);

            String text = button.Text;

            text = text.Replace("\nPass", "");
            text = text.Replace("\nFail", "");
            text = text.Replace("\nCancel", "");
            text = text.Replace("\nNoActive", "");

            String sAppToRun = m_saApplication[index, 0];
            String sAppPara = m_saParameter[index, 0];

            String source = (((text.Replace(" ", "")).Replace("\n", "")).Replace("\r", ""));

            // Mode 3 takes pass, fail and cancel codes from the last three parameter words and
            // passes only the remaining words to the program. For example, "-a -b 2 3 4" gives
            // pass 2, fail 3, cancel 4 and arguments "-a -b ". Other modes use 1, 0 and -1 and
            // append the quoted log path.
            if (m_iaSupportMultitask[index, 0] == 3)
            {
                String[] saParameter = sAppPara.Split(' ');
                int iWordCount = saParameter.Length;

                int.TryParse(saParameter[iWordCount - 3], out m_iPass);
                int.TryParse(saParameter[iWordCount - 2], out m_iFail);
                int.TryParse(saParameter[iWordCount - 1], out m_iCancel);

                sAppPara = "";

                for (int iPara = 0; iPara < iWordCount - 3; iPara++)
                {
                    sAppPara += saParameter[iPara];
                    sAppPara += " ";
                }
            }
            else
            {
                m_iPass = 1;
                m_iFail = 0;
                m_iCancel = -1;

                String logfile = " \"" + m_sLogFile + "\"";

                sAppPara += logfile;
            }

            Common.WriteLogFile(m_sLogFile, "----------", source, "Start");

            // With no application there is no launch, so bRet stays false and the test is reported
            // below as a failure.
            if (!String.IsNullOrWhiteSpace(sAppToRun))
            {
                button.BackColor = Color.Yellow;
                String sTest = text + "\nTesting";

                SetButtonText(button, sTest);

                // Lets the yellow "Testing" caption paint before the launch call.
                Application.DoEvents();

                SubTest subTest = new SubTest();

                try
                {
                    SubTestPara thepara = new SubTestPara();

                    thepara.sAppToRun = sAppToRun;
                    thepara.sAppPara = sAppPara;
                    thepara.testButton = button;
                    thepara.ui = this;
                    thepara.index = index;
                    thepara.isGUITest = bGuiTest;

                    // SubTestExited receives the process exit code once the launched program ends.
                    subTest.TestExited += new System.EventHandler<TestExitEventArgs>(SubTestExited);
                    if (bGuiTest)
                    {
                        // Lets the GUI test's window come above the console while it runs.
                        SetWindowF();
                    }
                    bRet = subTest.Start(thepara);
                }
                catch (Exception ex)
                {
                    Common.WriteLogFile(m_sLogFile, "Console", "Exception", ex.ToString());
                }
            }

            // A launch that fails or throws is recorded at once with the current fail code, which
            // OnSubTestDone maps to 0.
            if (!bRet) // can not run -> 
            {
                OnSubTestDone(m_iFail, index, button, bGuiTest);
            }

            return bRet;
        }

        /// <summary>
        /// Handles a finished process. Once the result is recorded, the run ends early if it was
        /// cancelled; otherwise, only after a GUI test of an automatic run with sections left is
        /// the next test started.
        /// </summary>
        private void SubTestExited(Object sender, TestExitEventArgs e)
        {
            int iTestResult = e.Process.ExitCode;
            bool testGUI = e.testGUI;
            Button testButton = e.Button;
            int index = e.index;

            OnSubTestDone(iTestResult, index, testButton, testGUI);

            Application.DoEvents();

            if (m_bAutoTestCanceled)
            {
                OnAllSubTestDone();
                return;
            }

            // continue to do next GUI test  if auto test
            if (testGUI && (m_iCurrentSection < m_iSectionCount) && m_bAutoRun)
            {
                StartOneGUISubTest();
            }
        }

        /// <summary>
        /// Launches sections in order from m_iCurrentSection. Non-GUI tests (mode 1) start and the
        /// loop moves on, so they can run together. The loop stops after the first GUI test that
        /// starts, and SubTestExited resumes it. For modes 1, 0, 1: sections 0 and 1 start, and
        /// section 2 waits for section 1 to exit.
        /// </summary>
        private void StartOneGUISubTest()
        {
            bool bRet = false;

            while (m_iCurrentSection < m_iSectionCount)
            {
                bool bGuiTest = ((m_iaSupportMultitask[m_iCurrentSection, 0] == 0) || (m_iaSupportMultitask[m_iCurrentSection, 0] == 3));

                // Delay or to save ->
                if (m_iCurrentSection > 0)
                {
                    // In demo mode this pauses 5000 ms before every section except the first.
                    Thread.Sleep(m_iDemoSleepTime);
                }
                // Delay or to save <-

                int index = m_iCurrentSection;
                // The index advances before launching, so a failed launch, which OnSubTestDone
                // records straight away, does not stall the loop.
                m_iCurrentSection++;

                bRet = StartSingleSubTest(index);

                if (bRet)
                {
                    if (bGuiTest)
                    {
                        break;
                    }
                }
            } // while(m_iCurrentSection < m_iSectionCount)
        }

        /// <summary>
        /// Launches one section's slot 0 and returns whether the program started. Modes 0 and 3 are
        /// treated as GUI tests.
        /// </summary>
        private bool StartSingleSubTest(int index)
        {
            bool bRet = false;

            Button testButton = m_buttonArray[index];

            bool bGuiTest = ((m_iaSupportMultitask[index, 0] == 0) || (m_iaSupportMultitask[index, 0] == 3));

            Thread.Sleep(10);

            bRet = DoSubTest(testButton, bGuiTest);

            return bRet;
        }

        /// <summary>
        /// Recomputes the mode 3 codes exactly as DoSubTest does, because this method can run later
        /// and from the exit event. An exit code equal to none of them leaves iRet at 0, a failure;
        /// pass is checked first when codes coincide. With codes 2 3 4, exit 3 gives 0 and exit 9
        /// also gives 0.
        /// </summary>
        private void OnSubTestDone(int iTestResult, int index, Button testButton, bool isGUITest)
        {
            String AppPara = m_saParameter[index, 0];

            if (m_iaSupportMultitask[index, 0] == 3)
            {
                String[] saParameter = AppPara.Split(' ');
                int iWordCount = saParameter.Length;

                int.TryParse(saParameter[iWordCount - 3], out m_iPass);
                int.TryParse(saParameter[iWordCount - 2], out m_iFail);
                int.TryParse(saParameter[iWordCount - 1], out m_iCancel);

                AppPara = "";

                for (int iPara = 0; iPara < iWordCount - 3; iPara++)
                {
                    AppPara += saParameter[iPara];
                    AppPara += " ";
                }
            }
            else
            {
                m_iPass = 1;
                m_iFail = 0;
                m_iCancel = -1;

                String logfile = " \"" + m_sLogFile + "\"";

                AppPara += logfile;
            }

            int iRet = 0;

            if (iTestResult == m_iPass)
            {
                iRet = 1;
            }
            else if (iTestResult == m_iFail)
            {
                iRet = 0;
            }
            else if (iTestResult == m_iCancel)
            {
                iRet = -1;
            }

            String text = testButton.Text;
            Common.WriteLogFile(m_sLogFile, "Console", "DEBUG", text);

            // The key is the caption normalized by GetButtonSection, which also removes the
            // "Testing" suffix. Saving after every test lets a restart restore all results so far.
            m_testresult.AddResultItem(GetButtonSection(text), iRet);
            m_testresult.Save(m_sTestResultFile);

            // Marks the section complete and allows it to be clicked again.
            m_bTestDone[index, 0] = true;
            m_isTestRunning[index] = false;

            // After a GUI test the console returns on top. Invoke runs SetWindowT on the form's UI
            // thread.
            if (isGUITest)
            {
                SetWindowDelegate swd = new SetWindowDelegate(SetWindowT);
                this.Invoke(swd);
            }

            // A cancelled test adds no color, so it keeps the yellow set by DoSubTest.
            String sButtonText = testButton.Text.Replace("\nTesting", "");

            if (iRet == 1)
            {
                testButton.BackColor = Color.Green;
                sButtonText += "\nPass";

                m_iaSection[index, 0] = 1;
            }
            else if (iRet == 0)
            {
                testButton.BackColor = Color.Red;
                sButtonText += "\nFail";

                m_iaSection[index, 0] = 0;
            }
            else if (iRet == -1)
            {
                sButtonText += "\nCancel";

                m_iaSection[index, 0] = -1;
            }
            else if (iRet == -2)
            {
                sButtonText += "\nNoActive";

                m_iaSection[index, 0] = -2;
            }
            else
            {
                testButton.BackColor = Color.Red;
                sButtonText += "\nFail";

                m_iaSection[index, 0] = 0;
            }

            SetButtonText(testButton, sButtonText);

            // process cancel ->
            if (iRet == -1)
            {
                // The exit behavior ends the process at once, skipping the rest of this method and
                // the all-done check.
                if (m_iCancelBehavior == BEHAVIOR_EXIT)
                {
                    Common.WriteLogFile(m_sLogFile, "Console", "test", "Cancel exit");

                    CommonAPI.Common.SetAutoRotation(true);
                    System.Environment.Exit(0);
                    return;
                }
                else if (m_iCancelBehavior == BEHAVIOR_CONTINUE)
                {
                    Common.WriteLogFile(m_sLogFile, "Console", "test", "Cancel continue");
                }
                else if (m_iCancelBehavior == BEHAVIOR_CANCEL)
                {
                    m_bAutoTestCanceled = true;

                    Common.WriteLogFile(m_sLogFile, "Console", "test", "Cancel cancel");
                }
            }
            // process cancel <-

            int iCount = 0;
            // The run is over when every shown button is marked done. Under saved results all are
            // already done, so each manual test reaches OnAllSubTestDone.
            for (int i = 0; i < m_iSectionCount; i++)
            {
                if (m_bTestDone[i, 0])
                {
                    iCount++;
                }
            }

            bool bAllDone = (iCount == m_iSectionCount);

            if (bAllDone)
            {
                OnAllSubTestDone();
            }
        }

        /// <summary>
        /// Also called by SubTestExited when a cancel stops the run, so buttons get re-enabled even
        /// though not every test ran.
        /// </summary>
        private void OnAllSubTestDone()
        {
            SetWindowTop(true);

            EnableAllButton();

            // show message ->
            if (m_bAutoRun && !m_bAutoTestCanceled)
            {
                // The summary appears only at the end of an automatic run that was not cancelled.
                // Clearing m_bAutoRun afterwards keeps later manual tests from showing it again.
                ShowOverMsg();
            }
            // show message <-

            m_bAutoRun = false;
        }

        /// <summary>
        /// Only an explicit fail, code 0, breaks the pass. Cancelled (-1) and never-run (100)
        /// sections still count as passing.
        /// </summary>
        private bool IsAllSubTestPass()
        {
            for (int i = 0; i < m_iSectionCount; i++)
            {
                if (m_iaSection[i, 0] == 0)
                {
                    return false;
                }
            }

            return true;
        }

        private void SetButtonText(Button b, String s)
        {
            b.Text = s;
            b.Invalidate();
        }

        public void ReadSections(String sCommandFilename)
        {
            if (!File.Exists(sCommandFilename))
            {
                return;
            }

            FileStream fileStream = new FileStream(sCommandFilename, FileMode.Open);
            StreamReader stream = new StreamReader(fileStream);

            String str;
            String sGUITest, sText;

            str = stream.ReadLine();

            m_sAttrColor = stream.ReadLine().Trim();

            str = stream.ReadLine().Trim();
            int iLanguage = 0;
            int.TryParse(str, out iLanguage);
            if (iLanguage == 0)
            {
                m_sAttrLanguage = "Chinese";
            }
            else
            {
                m_sAttrLanguage = "English";
            }

            str = stream.ReadLine().Trim();
            int iCancelBehavior = 0;
            int.TryParse(str, out iCancelBehavior);
            m_iCancelBehavior = iCancelBehavior;

            str = stream.ReadLine().Trim();
            int iDemoMode = 0;
            int.TryParse(str, out iDemoMode);
            if (iDemoMode == 0)
            {
                m_iDemoSleepTime = 0;
            }
            else
            {
                m_iDemoSleepTime = 5000;
            }

            str = stream.ReadLine();

            List<String> listAttr = new List<string>();
            List<String> listText = new List<string>();

            List<String> listApp = new List<string>();
            List<String> listPara = new List<string>();
            List<String> listSection = new List<string>();

            int iPos;

            while (true)
            {
                str = stream.ReadLine();

                if (String.IsNullOrEmpty(str))
                {
                    break;
                }

                // get GUITest ->
                iPos = str.IndexOf("\"" + " ");
                sGUITest = str.Substring(0, iPos).Trim().Replace("\"", "");
                str = str.Substring(iPos + 1).Trim();

                listAttr.Add(sGUITest);
                // get GUITest <-

                // get title ->
                iPos = str.IndexOf("\"" + " ");
                sText = str.Substring(0, iPos).Trim().Replace("\"", "");
                str = str.Substring(iPos + 1).Trim();

                listText.Add(sText);
                // get title <-

                // get executable application name and its parameter ->
                String sApp;

                // Third lines use the title as the section name. Their parameter text must end
                // with the three exit codes that DoSubTest reads.
                if (sGUITest.IndexOf(RUN_GUI_THIRD) >= 0)
                {
                    iPos = str.IndexOf(" ");
                    sApp = str.Substring(0, iPos).Trim().Replace("\"", "");  // "Demo.exe"
                    String sPara = str.Substring(iPos + 1).Trim();           // "" or ""4 25"

                    listApp.Add(sApp);
                    listPara.Add(sPara);

                    listSection.Add(sText);

                }
                else
                {
                    iPos = str.IndexOf(" ");
                    sApp = str.Substring(0, iPos).Trim().Replace("\"", "");  // "Demo.exe"
                    String sPara = str.Substring(iPos + 1).Trim();           // "" or ""4 25"

                    listApp.Add(sApp);
                    listPara.Add(sPara);

                    // The section is the text after the last quote-space-quote. It also stays
                    // inside the parameter string passed to the program.
                    iPos = str.LastIndexOf("\"" + " \"");
                    String sSection = str.Substring(iPos + 1).Trim().Replace("\"", "");  //  Section

                    listSection.Add(sSection);
                }
            } // while(true)

            stream.Close();
            fileStream.Close();

            int iSubIndex = 0;
            int iIndex = 0;
            String sParentSection, sChildSection;

            String sParent0 = "";

            // A name with a dot, "Parent.Child", joins the group of the last dotted parent seen.
            // Dotless entries do not reset sParent0, so for Parent.A, X, Parent.B, entry B becomes
            // slot 1 of the first button.
            for (int i = 0; i < listSection.Count; i++)
            {
                String sSection = listSection.ElementAt(i);

                if (String.IsNullOrEmpty(sSection))
                {
                    continue;
                }

                // A dot at position 0 does not count as a parent separator, so ".x" gets its own
                // button.
                int iPosParent = sSection.IndexOf(".");
                if (iPosParent > 0)
                {
                    sParentSection = sSection.Substring(0, iPosParent);
                    sChildSection = sSection.Substring(iPosParent + 1);

                    if (sParent0 == sParentSection)
                    {
                        iSubIndex++;

                        m_saSection[iIndex, iSubIndex] = sChildSection;
                        m_iaSection[iIndex, iSubIndex] = 100;

                        // 0: GUITest = true
                        if (listAttr[i].IndexOf(RUN_GUI_NO) >= 0) // running  no  GUItest
                        {
                            m_iaSupportMultitask[iIndex, iSubIndex] = 1;
                        }
                        else if (listAttr[i].IndexOf(RUN_GUI_YES) >= 0)
                        {
                            m_iaSupportMultitask[iIndex, iSubIndex] = 0;
                        }
                        else if (listAttr[i].IndexOf(RUN_GUI_THIRD) >= 0)
                        {
                            m_iaSupportMultitask[iIndex, iSubIndex] = 3;
                        }

                        // Children beyond slot 0 are stored here, but the caption and the launch
                        // code read only slot 0.
                        m_saDevDescription[iIndex, iSubIndex] = (listText[i].Trim()).Replace(" ", "\r");

                        m_saApplication[iIndex, iSubIndex] = listApp[i];

                        m_saParameter[iIndex, iSubIndex] = listPara[i];

                    } // if (sParent0 == sParentSection)
                    else // (sParent0 != sParentSection)
                    {
                        sParent0 = sParentSection;

                        // A new parent gets the next button index; its first child takes slot 0,
                        // which the button's caption and launch read.
                        iIndex = m_iSectionCount;
                        iSubIndex = 0;

                        m_saSection[iIndex, 0] = sParentSection;
                        m_saSection[iIndex, iSubIndex] = sChildSection;

                        m_iaSection[iIndex, 0] = 100;
                        m_iaSection[iIndex, iSubIndex] = 100;

                        // 0: GUITest = true
                        if (listAttr[i].IndexOf(RUN_GUI_NO) >= 0) // running  no  GUItest
                        {
                            m_iaSupportMultitask[iIndex, iSubIndex] = 1;
                        }
                        else if (listAttr[i].IndexOf(RUN_GUI_YES) >= 0)
                        {
                            m_iaSupportMultitask[iIndex, iSubIndex] = 0;
                        }
                        else if (listAttr[i].IndexOf(RUN_GUI_THIRD) >= 0)
                        {
                            m_iaSupportMultitask[iIndex, iSubIndex] = 3;
                        }

                        m_saDevDescription[iIndex, iSubIndex] = (listText[i].Trim()).Replace(" ", "\r");

                        m_saApplication[iIndex, iSubIndex] = listApp[i];

                        m_saParameter[iIndex, iSubIndex] = listPara[i];

                        m_iSectionCount++;
                    }
                }
                else //if(iPosParent < 0)
                {
                    m_saSection[m_iSectionCount, 0] = sSection;

                    m_iaSection[m_iSectionCount, 0] = 100;

                    // 0: GUITest = true
                    if (listAttr[i].IndexOf(RUN_GUI_NO) >= 0) // running  no  GUItest
                    {
                        m_iaSupportMultitask[m_iSectionCount, 0] = 1;
                    }
                    else if (listAttr[i].IndexOf(RUN_GUI_YES) >= 0)
                    {
                        m_iaSupportMultitask[m_iSectionCount, 0] = 0;
                    }
                    else if (listAttr[i].IndexOf(RUN_GUI_THIRD) >= 0)
                    {
                        m_iaSupportMultitask[m_iSectionCount, 0] = 3;
                    }

                    m_saDevDescription[m_iSectionCount, 0] = (listText[i].Trim()).Replace(" ", "\r");

                    m_saApplication[m_iSectionCount, 0] = listApp[i];

                    m_saParameter[m_iSectionCount, 0] = listPara[i];

                    m_iSectionCount++;
                }

                // Reading stops at 35 buttons, which the fixed-size arrays cannot exceed.
                if (m_iSectionCount == TEST_COUNT) break;

                // Reading of all remaining lines stops, not just this group, once a group reaches
                // 15 extra children.
                if (iSubIndex == SUB_COUNT)
                {
                    break;
                }
            } // for
        } // ReadSections(String sCommandFilename)

        void SetWindowTop(bool topMost)
        {
            this.TopMost = topMost;
        }

        /// <summary>
        /// A parameterless form of SetWindowTop so it fits SetWindowDelegate for Invoke. SetWindowF
        /// pairs with it before a GUI test starts.
        /// </summary>
        void SetWindowT()
        {
            this.TopMost = true;
        }

        void SetWindowF()
        {
            this.TopMost = false;
        }

        /// <summary>
        /// The verdict comes from IsAllSubTestPass, is logged, and is shown modally in the language
        /// chosen by the command file.
        /// </summary>
        private void ShowOverMsg()
        {
            TestOverForm testform = new TestOverForm(m_sAttrLanguage);

            testform.TopMost = true;

            bool allpass = IsAllSubTestPass();

            testform.SetResult(allpass);

            if (allpass) // pass
            {
                Common.WriteLogFile(m_sLogFile, "Console", "test", "Pass");
            }
            else // fail
            {
                Common.WriteLogFile(m_sLogFile, "Console", "test", "Fail");
            }

            testform.ShowDialog();
        } // ShowOverMsg()

        /// <summary>
        /// Assumes FormMain_Load created a button for every counted section and the Exit button.
        /// </summary>
        private void EnableAllButton()
        {
            for (int iSection = 0; iSection < m_iSectionCount; iSection++)
            {
                m_buttonArray[iSection].Enabled = true;
            }

            button_Exit.Enabled = true;
        }

        /// <summary>
        /// Restores screen rotation before ending the process immediately, without closing the form
        /// normally.
        /// </summary>
        private void button_Exit_Click(Object sender, EventArgs e)
        {
            CommonAPI.Common.SetAutoRotation(true);
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Deleting the saved results makes the next start run every test automatically again. A
        /// failed delete is ignored, and the program exits either way.
        /// </summary>
        private void button_Exit_DoubleClick(Object sender, EventArgs e)
        {
            try
            {
                if (File.Exists(m_sTestResultFile))
                {
                    File.Delete(m_sTestResultFile);
                }
            }
            catch (Exception)
            {

            }
            this.button_Exit_Click(sender, e);
        }

        /// <summary>
        /// Starts the automatic run 2 seconds after the form first appears, replacing the
        /// designer's 1000 ms interval.
        /// </summary>
        private void FormMain_Shown(Object sender, EventArgs e)
        {
            m_iCurrentSection = 0;

            if (m_bAutoRun)
            {
                autoTestTimer.Tick += new EventHandler(this.TimerEventAutoTest);

                autoTestTimer.Interval = 2000; //Delay two s
                autoTestTimer.Start();
            }
        }

        /// <summary>
        /// Stopping first makes this a one-shot timer. Exit stays disabled while the run is in
        /// progress.
        /// </summary>
        private void TimerEventAutoTest(object sender, EventArgs args)
        {
            this.autoTestTimer.Stop();

            button_Exit.Enabled = false;

            StartOneGUISubTest();
        }

        /// <summary>
        /// Suffixes are removed before line breaks are mapped, or "\nPass" would become "-Pass".
        /// For example, "Wifi\rTest\nTesting" gives "Wifi=Test", the same key that
        /// SetAllButtonTestResult compares against.
        /// </summary>
        private String GetButtonSection(String text)
        {
            String section = text;

            section = section.Replace("\nTesting", "");
            section = section.Replace("\nPass", "");
            section = section.Replace("\nFail", "");
            section = section.Replace("\nCancel", "");
            section = section.Replace("\nNoActive", "");

            section = (section.Replace("\r\n", "=-")).Replace("\r", "=").Replace("\n", "-");
            section = section.Trim();

            return section;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The timer interval set here is replaced with 2000 ms in FormMain_Shown before the timer
        /// starts.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.autoTestTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // autoTestTimer
            // 
            this.autoTestTimer.Interval = 1000;
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1028, 594);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FormMain";
            this.Text = "iMT";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.ResumeLayout(false);

        }

        private delegate void EnableButtonDelegate();
        private delegate void SetButtonTextDelegate(Button b, String s);
        private delegate void SetWindowDelegate();
        private delegate void ShowNoticeDelegate();

    } // class FormMain
} // namespace AppTestConsole
