/*
 * Checks that each culture in the Language menu has a dictionary file defining every x:Key that
 * the English dictionary defines; keys found only in a translation do not fail the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace FenraRia.Tests
{
    public class LanguageTests
    {
        // The source folder of the dictionaries, found upwards from the test assembly.
        static string LangDir()
        {
            // Climbs from the test binary's folder through each parent until one holds the
            // dictionary path, so any build output depth works; passing the root throws.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string lang = Path.Combine(dir.FullName, "FenraRia", "src", "FenraRia", "AppData", "lang");
                if (Directory.Exists(lang))
                    return lang;
            }
            throw new DirectoryNotFoundException("FenraRia/src/FenraRia/AppData/lang");
        }

        static string[] Keys(string culture)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(LangDir(), culture + ".xaml"));
            // Reads the x:Key of each element under the root; an element without one gives an
            // empty string.
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Select(e => e.GetAttribute("Key", "http://schemas.microsoft.com/winfx/2006/xaml")).ToArray();
        }

        // The cultures of the Language menu (Window1.switch_language).
        [Theory]
        [InlineData("de-DE")]
        [InlineData("es-ES")]
        [InlineData("en-US")]
        [InlineData("fi-FI")]
        [InlineData("fr-FR")]
        [InlineData("ja-JP")]
        [InlineData("pl-PL")]
        [InlineData("ru-RU")]
        [InlineData("th-TH")]
        [InlineData("tr-TR")]
        [InlineData("zh-TW")]
        [InlineData("zh-CN")]
        public void EachOfferedLanguageHasEveryEnglishString(string culture)
        {
            Assert.True(File.Exists(Path.Combine(LangDir(), culture + ".xaml")), culture);
            var english = Keys("en-US");
            Assert.NotEmpty(english);
            // Except leaves the English keys the translation lacks; the NotEmpty check keeps an
            // empty English list from passing trivially.
            Assert.Empty(english.Except(Keys(culture)));
        }
    }
}
