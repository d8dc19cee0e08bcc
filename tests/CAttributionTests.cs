/*
 * Checks CAttribution on small XML files in temporary paths: the Common strings, a section's
 * indexed strings, and empty strings for anything absent.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace AppTestConsole.Tests
{
    public class CAttributionTests
    {
        /// <summary>
        /// GetTempFileName creates an empty file; the given elements are written inside one Root
        /// element.
        /// </summary>
        private static String WriteXml(String sRoot)
        {
            String sPath = Path.GetTempFileName();
            File.WriteAllText(sPath, "<Root>" + sRoot + "</Root>");
            return sPath;
        }

        [Fact]
        public void ReadsCommonAndSectionStrings()
        {
            String sPath = WriteXml(
                "<Common><Control index='0' text='LightBlue'/><Control index='1' text='English'/><Control index='2' text='App.exe'/>" +
                "<Control index='3' text='Yes'/><Control index='4' text='1'/></Common>" +
                "<Camera><Control index='0' text='Front\\nBack'/><Control index='29' text='Last'/><Control index='30' text='Dropped'/></Camera>" +
                "<Audio><Control index='1' text='Speaker'/></Audio>");
            CAttribution attribution = new CAttribution(sPath);

            // Common indexes 0 to 4 are expected to be the colour, language, application, active
            // and cancel behaviour, in that order.
            Assert.Equal(new[] { "LightBlue", "English", "App.exe", "Yes", "1" },
                new[] { attribution.GetColor(), attribution.GetLanguage(), attribution.GetApplication(), attribution.GetActive(), attribution.GetCancelBehavior() });

            attribution.InitAttribution("Camera");
            // The backslash-n written in the XML comes back as a real line break.
            Assert.Equal("Front\nBack", attribution.GetAttribution(0));
            Assert.Equal("Last", attribution.GetAttribution(29));
            // Index 30 gives an empty string although the file has it, as does -1; index 29 is
            // still read.
            Assert.Equal("", attribution.GetAttribution(30));
            Assert.Equal("", attribution.GetAttribution(-1));

            attribution.InitAttribution("Audio");
            Assert.Equal(new[] { "", "Speaker", "" }, Enumerable.Range(0, 3).Select(attribution.GetAttribution));

            attribution.InitAttribution("Unknown");
            Assert.All(Enumerable.Range(0, CAttribution.STRING_COUNT), i => Assert.Equal("", attribution.GetAttribution(i)));

            // A missing file throws nothing, and GetColor and GetAttribution then give empty
            // strings.
            CAttribution missing = new CAttribution(sPath + ".missing");
            missing.InitAttribution("Camera");
            Assert.Equal("", missing.GetColor());
            Assert.Equal("", missing.GetAttribution(0));
            File.Delete(sPath);
        }

        [Fact]
        public void InitSectionOverflowKeepsLoadedStrings()
        {
            // Root holds Camera plus STRING_COUNT more elements; the string already loaded from
            // Camera must survive InitSection.
            String sPath = WriteXml("<Camera><Control index='0' text='Front'/></Camera>" +
                String.Concat(Enumerable.Range(0, CAttribution.STRING_COUNT).Select(i => "<S" + i + "/>")));
            CAttribution attribution = new CAttribution(sPath);

            attribution.InitAttribution("Camera");
            attribution.InitSection();

            Assert.Equal("Front", attribution.GetAttribution(0));
            File.Delete(sPath);
        }
    }
}
