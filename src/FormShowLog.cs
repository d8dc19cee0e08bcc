/*
 * Reads the whole log file once at construction and shows it in a window-filling, read-only,
 * scrolling text box.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace AppTestConsole
{
    /// <summary>
    /// Shows the log file's text, read-only.
    /// </summary>
    public class FormShowLog : Form
    {
        private TextBox textBox_Log;

        public FormShowLog(String sLogFile)
        {
            InitializeComponent();

            // Throws if the file cannot be read.
            textBox_Log.Text = File.ReadAllText(sLogFile);
        }

        private void InitializeComponent()
        {
            this.textBox_Log = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBox_Log
            // 
            this.textBox_Log.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox_Log.Multiline = true;
            this.textBox_Log.ReadOnly = true;
            this.textBox_Log.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            // 
            // FormShowLog
            // 
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.textBox_Log);
            this.Name = "FormShowLog";
            this.Text = "Log";
            this.ResumeLayout(false);
        }
    }
}
