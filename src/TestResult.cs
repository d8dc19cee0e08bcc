using System;
using System.Collections.Generic;
using System.IO;

namespace AppTestConsole
{
    public class ResultItem
    {
        public String sSection;
        public int iResult;
    }

    /// <summary>
    /// Results kept between starts: one "section=result" line each. The result is read after the
    /// last "=", since section keys hold "=" for line breaks.
    /// </summary>
    public class TestResult
    {
        public List<ResultItem> m_listResult = new List<ResultItem>();

        /// <summary>
        /// True only when at least one result was read; a missing file leaves the list empty.
        /// </summary>
        public bool Load(String sFile)
        {
            if (File.Exists(sFile))
            {
                foreach (String sLine in File.ReadAllLines(sFile))
                {
                    int iPos = sLine.LastIndexOf("=");
                    int iResult;

                    if ((iPos > 0) && int.TryParse(sLine.Substring(iPos + 1), out iResult))
                    {
                        AddResultItem(sLine.Substring(0, iPos), iResult);
                    }
                }
            }

            return (m_listResult.Count > 0);
        }

        public void Save(String sFile)
        {
            List<String> listLine = new List<String>();

            foreach (ResultItem ri in m_listResult)
            {
                listLine.Add(ri.sSection + "=" + ri.iResult);
            }

            File.WriteAllLines(sFile, listLine);
        }

        /// <summary>
        /// Replaces an earlier result of the same section, compared case-insensitively.
        /// </summary>
        public void AddResultItem(String sSection, int iResult)
        {
            m_listResult.RemoveAll(ri => String.Compare(ri.sSection, sSection, true) == 0);

            ResultItem item = new ResultItem();
            item.sSection = sSection;
            item.iResult = iResult;

            m_listResult.Add(item);
        }
    }
}
