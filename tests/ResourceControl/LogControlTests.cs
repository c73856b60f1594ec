/*
 * Runs the FenvoBex LogControl in a fresh temp folder and checks its line format, its level names
 * and its size-based rotation into app_NN.txt copies. Read opens files with ReadWrite sharing so
 * it works while the log still holds them. A rotation count of zero turns rotation off. A failure
 * such as an unknown encoding lands in the error string instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    // LogControl joins its folder and file names with '\', so it runs with MONO_IOMAP=all.
    public class LogControlTests : IDisposable
    {
        /// <summary>
        /// Only the path is chosen here. The folder is created by LogControl or by a test, so
        /// Dispose checks that it exists before deleting.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "logctl" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
        }

        private string Read(string name)
        {
            using (var s = new FileStream(Path.Combine(m_dir, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var r = new StreamReader(s)) return r.ReadToEnd();
        }

        [Fact]
        public void WritesLevelsAndRotatesBySize()
        {
            // A size limit of 1 makes each write to a non-empty log rotate first, and the count of
            // 2 allows two copies.
            using (var log = new LogControl(m_dir, "app", 1, 2))
            {
                log.write(1, "m1");
                Assert.Matches(@"^.+:\d+,FAITAL,m1\r\n$", Read("app.txt"));
                log.write(2, "m2");
                Assert.Contains(",FAITAL,m1", Read("app_01.txt"));
                Assert.Matches(@"^.+:\d+,WARNING,m2\r\n$", Read("app.txt"));
                // Copies fill app_01 and then app_02. Once both exist, the newest rotated content
                // still goes to app_02 and no app_03 is made.
                log.write(0, "m3");
                Assert.Contains(",WARNING,m2", Read("app_02.txt"));
                // Braces in the message are written literally, and level 7 is logged as DEBUG. The
                // plain write adds raw with no prefix. The file still ends with raw after
                // write_title.
                log.write(7, "m4 {0} }");
                Assert.Contains(",DEBUG,m3", Read("app_02.txt"));
                Assert.False(File.Exists(Path.Combine(m_dir, "app_03.txt")));
                log.write("raw");
                log.write_title();
                Assert.EndsWith(",DEBUG,m4 {0} }\r\nraw\r\n", Read("app.txt"));
                Assert.Equal("", log.error);
            }
        }

        [Fact]
        public void CopiesAndLiveFileKeepTheNewestLinesInOrder()
        {
            using (var log = new LogControl(m_dir, "app", 300, 3))
                for (int n = 1; n <= 40; n++) log.write(0, "#" + n);
            string all = Read("app_01.txt") + Read("app_02.txt") + Read("app_03.txt") + Read("app.txt");
            // Collects every #n across the copies, oldest first, then the live file. They must
            // form one unbroken run ending at 40, so rotation loses only the oldest lines and
            // never reorders them.
            int[] kept = Regex.Matches(all, @"#(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.True(kept.Length > 20);
            Assert.Equal(Enumerable.Range(41 - kept.Length, kept.Length), kept);
        }

        [Fact]
        public void NoRotationWithoutCountAndErrorsAreKept()
        {
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(m_dir).FullName, "app.txt"), "earlier\r\n");
            // A count of 0 disables rotation, so even a one-byte limit keeps appending to the
            // existing file.
            using (var log = new LogControl(m_dir, "app", 1, 0))
            {
                log.write(1, "a");
                log.write(1, "b");
                Assert.False(File.Exists(Path.Combine(m_dir, "app_01.txt")));
                Assert.StartsWith("earlier\r\n", Read("app.txt"));
                // An unknown encoding name makes the next write fail into error instead of
                // throwing.
                log.SetEncode = "no-such-encoding";
                log.write(1, "c");
                Assert.NotEqual("", log.error);
            }
        }
    }
}
