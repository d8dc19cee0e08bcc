// Stand-in for CommonAPI, the maker's shared library, which is not in this repository: only the
// members that the console calls. SetAutoRotation stands in for the tablet's screen
// auto-rotation lock, a device this machine lacks, and does nothing.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CommonAPI
{
    public static class Common
    {
        public static void SetWindowTopMost(Form form)
        {
            form.TopMost = true;
        }

        /// <summary>
        /// Stand-in: there is no rotation lock here, so the call does nothing.
        /// </summary>
        public static void SetAutoRotation(bool bEnable)
        {
        }

        /// <summary>
        /// Appends one line: date and time, source, title and content.
        /// </summary>
        public static void WriteLogFile(String sFile, String sSource, String sTitle, String sContent)
        {
            String sLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + sSource + "] " + sTitle + ": " + sContent;

            File.AppendAllText(sFile, sLine + Environment.NewLine);
        }

        /// <summary>
        /// A known colour name or #RRGGBB; an empty or unknown value gives the form's default
        /// colour, since a form cannot take a transparent back colour.
        /// </summary>
        public static Color GetColor(String sColor)
        {
            Color color = Color.Empty;

            try
            {
                color = ColorTranslator.FromHtml(sColor);
            }
            catch (Exception)
            {
            }

            if (color.A < 255)
            {
                return Control.DefaultBackColor;
            }

            return color;
        }
    }
}
