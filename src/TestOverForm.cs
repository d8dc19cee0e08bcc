/*
 * Shows a large Pass or Fail label above an OK button; the caller sets the language at
 * construction, then calls SetResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AppTestConsole
{
    /// <summary>
    /// The overall result of an automatic run: Pass in green or Fail in red, in Chinese when the
    /// command file asks for it.
    /// </summary>
    public class TestOverForm : Form
    {
        private String m_sLanguage;
        private Label label_Result;
        private Button button_OK;

        public TestOverForm(String sLanguage)
        {
            m_sLanguage = sLanguage;

            InitializeComponent();
        }

        public void SetResult(bool bPass)
        {
            // This is an exact, case-sensitive match, so any other value, null included, gives the
            // English text.
            bool bChinese = (m_sLanguage == "Chinese");

            if (bPass)
            {
                label_Result.Text = bChinese ? "通过" : "Pass";
                label_Result.BackColor = Color.Green;
            }
            else
            {
                label_Result.Text = bChinese ? "失败" : "Fail";
                label_Result.BackColor = Color.Red;
            }
        }

        /// <summary>
        /// The button is added last, so it is docked first, and the Fill label takes only the space
        /// above it; AcceptButton lets Enter press OK.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_Result = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Result
            // 
            this.label_Result.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_Result.Font = new System.Drawing.Font("SimHei", 72F);
            this.label_Result.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // button_OK
            // 
            this.button_OK.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Font = new System.Drawing.Font("SimHei", 24F);
            this.button_OK.Height = 60;
            this.button_OK.Text = "OK";
            // 
            // TestOverForm
            // 
            this.AcceptButton = this.button_OK;
            this.ClientSize = new System.Drawing.Size(500, 300);
            this.Controls.Add(this.label_Result);
            this.Controls.Add(this.button_OK);
            this.Name = "TestOverForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "iMT";
            this.ResumeLayout(false);
        }
    }
}
