/*
 * Drives INIFileControl over an app.ini that Ini writes into a random temp folder. The tests read
 * values, write and remove them, list sections and keys, and drop a section. Section and key
 * lookups ignore case, values lose surrounding spaces and quotes, and missing entries fall back to
 * a default. Writes rewrite the file in place, so the write tests check the exact file text
 * afterwards. Dispose removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    public class INIFileControlTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// Overwrites app.ini with the given text on every call and returns its path.
        /// </summary>
        private string Ini(string text)
        {
            string file = Path.Combine(dir, "app.ini");
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void ReadValueMatchesAnyCaseAndFallsBackToTheDefault()
        {
            var ini = new INIFileControl(Ini("[Server]\r\nHost = 127.0.0.1\r\nName=\"quoted\"\r\n"), false);
            Assert.Equal("127.0.0.1", ini.ReadValue("SERVER", "host"));
            Assert.Equal("quoted", ini.ReadValue("Server", "Name"));
            Assert.Equal("8080", ini.ReadValue("Server", "Port", "8080"));
            Assert.Equal("", ini.ReadValue("Client", "Host"));
            ini.PT_MaxBufferLen = 4;
            Assert.Equal("127", ini.ReadValue("Server", "Host"));
        }

        [Fact]
        public void WriteAndRemoveValueRewriteTheFile()
        {
            string file = Path.Combine(dir, "new.ini");
            // The true flag creates the file when it is absent.
            var ini = new INIFileControl(file, true);
            Assert.True(File.Exists(file));
            Assert.True(ini.WriteValue("Pen", "Width", "3"));
            Assert.True(ini.WriteValue("Pen", "Color", "red"));
            // A write with differently cased names replaces Width in place. It keeps the original
            // spelling and position ahead of Color.
            Assert.True(ini.WriteValue("pen", "WIDTH", "5"));
            Assert.Equal("[Pen]\r\nWidth=5\r\nColor=red\r\n", File.ReadAllText(file));
            Assert.True(ini.RemoveValue("Pen", "width"));
            Assert.Equal("", ini.ReadValue("Pen", "Width"));
            Assert.Equal("red", ini.ReadValue("Pen", "Color"));
        }

        [Fact]
        public void SectionsAndTheirKeysAreListed()
        {
            // Comment lines starting with ';' and blank lines are not reported as keys.
            var ini = new INIFileControl(Ini("; settings\n[A]\nx=1\n; note\ny=2\n\n[B]\nz=3\n"), false);
            Array keys = null, sections = null;
            Assert.True(ini.ReadValues("a", ref keys));
            Assert.Equal(new[] { "x", "y" }, keys.Cast<string>());
            Assert.True(ini.ReadSections(ref sections));
            Assert.Equal(new[] { "A", "B" }, sections.Cast<string>());
            // An absent section still succeeds, but it yields a single empty string rather than an
            // empty array.
            Assert.True(ini.ReadValues("C", ref keys));
            Assert.Equal(new[] { "" }, keys.Cast<string>());
        }

        [Fact]
        public void RemoveSectionDropsItsKeysOnly()
        {
            string file = Ini("[A]\nx=1\n\n[B]\nz=3\n");
            var ini = new INIFileControl(file, false);
            Assert.True(ini.RemoveSection("a"));
            // Removing A also drops the blank line that followed it, leaving B as the first line.
            Assert.Equal("[B]\nz=3\n", File.ReadAllText(file));
            Assert.Equal("3", ini.ReadValue("B", "z"));
        }

        [Fact]
        public void WriteIntoAMissingFolderFails()
        {
            var ini = new INIFileControl(Path.Combine(dir, "missing", "app.ini"), false);
            // The folder does not exist, so the write fails and m_last_error names the method.
            // Later reads fall back to the default.
            Assert.False(ini.WriteValue("A", "x", "1"));
            Assert.Equal("INIFileControl Error: WriteValue", ini.m_last_error);
            Assert.Equal("d", ini.ReadValue("A", "x", "d"));
        }
    }
}
