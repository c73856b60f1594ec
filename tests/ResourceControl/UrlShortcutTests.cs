/*
 * Checks UrlShortcut reading and writing the URL and Modified entries of the InternetShortcut
 * section and BASEURL in the DEFAULT section of a .url file. A second instance must read back what
 * the first wrote. A missing value reads as an empty string, and setting fails when the file's
 * folder does not exist.
 */
using System;
using System.IO;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    public class UrlShortcutTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void UrlBaseUrlAndModifiedAreReadAndWritten()
        {
            string file = Path.Combine(dir, "site.url");
            File.WriteAllText(file, "[InternetShortcut]\r\nURL=http://127.0.0.1/old\r\n");
            var shortcut = new UrlShortcut(file);
            Assert.Equal("http://127.0.0.1/old", shortcut.GetURL());
            Assert.Equal("", shortcut.GetBaseURL());
            Assert.True(shortcut.SetURL("http://127.0.0.1/new"));
            Assert.True(shortcut.SetModified("C0E1A2B3D4E5F601D2"));
            Assert.True(shortcut.SetBaseURL("http://127.0.0.1/"));
            // Setters update existing entries in place and append new ones. When the DEFAULT
            // section is absent, it is added after InternetShortcut.
            Assert.Equal("[InternetShortcut]\r\nURL=http://127.0.0.1/new\r\nModified=C0E1A2B3D4E5F601D2\r\n"
                + "[DEFAULT]\r\nBASEURL=http://127.0.0.1/\r\n", File.ReadAllText(file));
            var again = new UrlShortcut(file);
            Assert.Equal("http://127.0.0.1/new", again.GetURL());
            Assert.Equal("http://127.0.0.1/", again.GetBaseURL());
            Assert.Equal("C0E1A2B3D4E5F601D2", again.GetModified());
        }

        [Fact]
        public void AShortcutInAMissingFolderCannotBeSet()
        {
            var shortcut = new UrlShortcut(Path.Combine(dir, "missing", "site.url"));
            Assert.False(shortcut.SetURL("http://127.0.0.1/"));
            Assert.Equal("", shortcut.GetURL());
        }
    }
}
