/*
 * Checks the TelroRex LogControl. Each line is Shift-JIS text with a timestamp, a level name and
 * the message joined by ', '. The live file is app.log, and past the size limit it is moved into
 * numbered copies app01.log onward. The log keeps its file open, so Read shares write access.
 * Dispose deletes the folder with every copy.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using TelroRex.LogControl;

namespace Tests.TelroRex
{
    // LogControl joins its folder and file names with '\', so it runs with MONO_IOMAP=all (.ci/run sets it).
    public class LogControlTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // The log keeps its file open for writing, so read it with write sharing.
        string Read(string name)
        {
            using (FileStream s = new FileStream(Path.Combine(dir, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader r = new StreamReader(s, Encoding.GetEncoding("shift_jis")))
                return r.ReadToEnd();
        }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void WritesTimestampedShiftJisLinesByLevel()
        {
            LogControl log = new LogControl(dir, "app", 10000, 3);
            log.write(1, "会議 開始");
            log.write(2, "warn");
            log.write(0, "debug {0} }");
            string[] lines = Read("app.log").Split(new[] { "\r\n" }, StringSplitOptions.None);
            // The timestamp ends in a one-to-three-digit part before the level. Levels 1, 2 and 0
            // map to FAITAL, WARNING and DEBUG, and braces pass through unformatted.
            Assert.Matches(@"^\S.*:\d{1,3}, FAITAL, 会議 開始$", lines[0]);
            Assert.EndsWith(", WARNING, warn", lines[1]);
            Assert.EndsWith(", DEBUG, debug {0} }", lines[2]);
            // Each line ends with CRLF, so the split leaves an empty last element.
            Assert.Equal("", lines[3]);
            // With a 10000-byte limit and three short lines, no copies are made.
            Assert.Equal(new[] { "app.log" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
        }

        [Fact]
        public void RotatesIntoNumberedCopiesAtTheSizeLimit()
        {
            // A limit of one byte rotates before every write to a non-empty log.
            LogControl log = new LogControl(dir, "app", 1, 2);
            log.write(0, "m1");
            log.write(0, "m2");
            log.write(0, "m3");
            Assert.EndsWith("m1\r\n", Read("app01.log"));   // free numbers are filled first
            Assert.EndsWith("m2\r\n", Read("app02.log"));
            // With both copies present, m4 and m5 each shift the copies down: app01 takes the old
            // app02, and app02 takes the old live file.
            log.write(0, "m4");
            log.write(0, "m5");
            Assert.EndsWith(", DEBUG, m5\r\n", Read("app.log"));
            Assert.DoesNotContain("m4", Read("app.log"));
            Assert.EndsWith("m3\r\n", Read("app01.log"));   // when all exist, the oldest copy goes
            Assert.EndsWith("m4\r\n", Read("app02.log"));
            // Two copies plus the live file is the most that ever exists with a count of 2.
            Assert.Equal(3, Directory.GetFiles(dir).Length);
        }

        [Fact]
        public void CopiesAndLiveFileKeepTheNewestLinesInOrder()
        {
            LogControl log = new LogControl(dir, "app", 300, 3);
            for (int n = 1; n <= 40; n++) log.write(0, "#" + n);
            // Copies are read oldest first. The numbers found must form one run ending at 40, so
            // rotation drops only the oldest lines and keeps them in order.
            string all = Read("app01.log") + Read("app02.log") + Read("app03.log") + Read("app.log");
            int[] kept = Regex.Matches(all, @"#(\d+)").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.True(kept.Length > 20);
            Assert.Equal(Enumerable.Range(41 - kept.Length, kept.Length), kept);
        }
    }
}
