/*
 * Loads display strings from an XML file whose document element must be named Root. The
 * constructor fills the Common control texts and the names of Root's child elements. The texts of
 * one named section are loaded only when InitAttribution is called. Each Init method re-reads the
 * file, blanks its own array first, and leaves that whole array empty if anything throws. Getters
 * return "" for any slot that was never filled.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace AppTestConsole
{
    class CAttribution
    {
        /// <summary>
        /// Size of each string array. A Control whose index attribute is outside 0..29 never
        /// matches, so its text is ignored.
        /// </summary>
        public const int STRING_COUNT = 30;

        /// <summary>
        /// Path of the XML file. It is reopened by every Init call, so later edits to the file are
        /// picked up on the next call.
        /// </summary>
        private String m_sPath;
        /// <summary>
        /// Texts of Root/Common/Control elements, stored by their index attribute.
        /// </summary>
        private String[] m_sStringCommon = new String[STRING_COUNT];
        /// <summary>
        /// Names of Root's direct child elements, in document order.
        /// </summary>
        private String[] m_sStringSection = new String[STRING_COUNT];
        /// <summary>
        /// Texts of the section last passed to InitAttribution. They stay "" until that call.
        /// </summary>
        private String[] m_sStringAttribution = new String[STRING_COUNT];

        /// <summary>
        /// Common and section names load here. Attribution texts start blank because no section has
        /// been chosen yet.
        /// </summary>
        public CAttribution(String sPath)
        {
            m_sPath = sPath;

            InitCommon();
            InitSection();

            for (int i = 0; i < STRING_COUNT; i++)
            {
                m_sStringAttribution[i] = "";
            }
        }

        /// <summary>
        /// The five getters read fixed Common slots 0 to 4. Each returns "" when no Control with
        /// that index exists or loading failed.
        /// </summary>
        public String GetColor()
        {
            return m_sStringCommon[0];
        }

        public String GetLanguage()
        {
            return m_sStringCommon[1];
        }

        public String GetApplication()
        {
            return m_sStringCommon[2];
        }

        public String GetActive()
        {
            return m_sStringCommon[3];
        }

        public String GetCancelBehavior()
        {
            return m_sStringCommon[4];
        }

        /// <summary>
        /// An out-of-range index gives "" instead of throwing, e.g. -1 or 30.
        /// </summary>
        public String GetAttribution(int iIndex)
        {
            if ((iIndex >= STRING_COUNT) || (iIndex < 0))
            {
                return "";
            }

            return m_sStringAttribution[iIndex];
        }

        /// <summary>
        /// Loads the whole file on every call. Returns the document element only when its name
        /// equals elementName, otherwise null; a null makes the callers' Elements calls throw into
        /// their catch blocks.
        /// </summary>
        private XElement Select(String xmlPath, String elementName)
        {
            var document = XDocument.Load(xmlPath);

            return document.Element(elementName);
        }

        /// <summary>
        /// Blanking first keeps indexes with no matching Control at "".
        /// </summary>
        public void InitCommon()
        {
            for (int iIndex = 0; iIndex < STRING_COUNT; iIndex++)
            {
                m_sStringCommon[iIndex] = "";
            }

            try
            {
                var root = this.Select(m_sPath, "Root");

                var controls = root.Elements("Common").Elements("Control");

                // Each slot scans every Control, so when two share an index the later one in the
                // file wins. The two-character sequence backslash-n in the text becomes a real
                // line break.
                for (int iIndex = 0; iIndex < STRING_COUNT; iIndex++)
                {
                    foreach (XElement controlElement in controls)
                    {
                        // A Control without an index or text attribute throws here, and the catch
                        // then clears every slot.
                        if (controlElement.Attribute("index").Value == iIndex.ToString())
                        {
                            m_sStringCommon[iIndex] = controlElement.Attribute("text").Value.Replace("\\n", "\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Partial results are discarded: after any failure all 30 slots are "".
                for (int j = 0; j < STRING_COUNT; j++)
                {
                    m_sStringCommon[j] = "";
                }

                e.ToString();
            }
        } // InitCommon()

        /// <summary>
        /// A Root with more than 30 child elements throws at the 31st, and the catch clears all
        /// names.
        /// </summary>
        public void InitSection()
        {
            for (int iIndex = 0; iIndex < STRING_COUNT; iIndex++)
            {
                m_sStringSection[iIndex] = "";
            }

            try
            {
                var root = this.Select(m_sPath, "Root");

                var elements = root.Elements();

                int i = 0;
                foreach (XElement element in elements)
                {
                    m_sStringSection[i] = element.Name.ToString();
                    i++;
                }
            }
            catch (Exception e)
            {
                for (int j = 0; j < STRING_COUNT; j++)
                {
                    m_sStringSection[j] = "";
                }

                e.ToString();
            }
        } // InitSection()

        /// <summary>
        /// An unknown section name yields no Control elements, so every slot stays "" without an
        /// exception.
        /// </summary>
        public void InitAttribution(String sSection)
        {
            for (int iIndex = 0; iIndex < STRING_COUNT; iIndex++)
            {
                m_sStringAttribution[iIndex] = "";
            }

            try
            {
                var root = this.Select(m_sPath, "Root");

                var controls = root.Elements(sSection).Elements("Control");

                for (int iIndex = 0; iIndex < STRING_COUNT; iIndex++)
                {
                    foreach (XElement controlElement in controls)
                    {
                        if (controlElement.Attribute("index").Value == iIndex.ToString())
                        {
                            m_sStringAttribution[iIndex] = controlElement.Attribute("text").Value.Replace("\\n", "\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                for (int j = 0; j < STRING_COUNT; j++)
                {
                    m_sStringAttribution[j] = "";
                }

                e.ToString();
            }
        } // InitAttribution(String sSection)
    } // class CAttribution
} // namespace AppTestConsole
