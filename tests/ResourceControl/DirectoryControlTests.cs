/*
 * Tests DirectoryControl over a temporary tree of three top-level files and two subfolders. It
 * covers listing with an extension filter and resolving shell-link shortcuts to their targets
 * while ShortcutFlag is on. It also covers copying a filtered tree, where event_Copy performs and
 * may refuse each file copy and event_CopyProgress reports each item. Sorting by name, by write
 * time and by a caller's comparison is tested, as is the application data folder. A helper writes
 * minimal .lnk files so shortcuts can be tested on any system, and each test gets a fresh tree
 * that Dispose removes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    // The copy builds destination names with '\', so it runs with MONO_IOMAP=all (.ci/test sets it).
    public class DirectoryControlTests : IDisposable
    {
        /// <summary>
        /// A Guid-named folder per test instance; the tree lives under its root subfolder so that
        /// the links, copy and none folders sit beside it.
        /// </summary>
        private readonly string m_tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dirctl" + Guid.NewGuid().ToString("N"))).FullName;
        private string Root { get { return Path.Combine(m_tmp, "root"); } }

        public DirectoryControlTests()
        {
            // Each file's content is its own relative path, which the copy test reads back to see
            // which file arrived where.
            foreach (string f in new[] { "a.txt", "b.dat", "c.txt", "sub1/x.txt", "sub1/deep/y.txt", "sub2/z.dat" })
            {
                string p = Path.Combine(Root, f);
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                File.WriteAllText(p, f);
            }
        }

        public void Dispose()
        {
            Directory.Delete(m_tmp, true);
        }

        // A minimal shell link: the header and a LinkInfo whose LocalBasePath is the target.
        internal static void WriteShortcut(string lnk, string target, bool directory)
        {
            // The target is stored as a NUL-terminated string; "/tmp/x" gives 7 bytes.
            byte[] path = Encoding.UTF8.GetBytes(target + "\0");
            // LinkInfo is its 0x1C-byte header, then the path, then one more zero byte that serves
            // as an empty common path suffix. For 7 path bytes that is 28 + 7 + 1 = 36, so the
            // file is 0x4C + 36 = 112 bytes.
            int infoSize = 0x1C + path.Length + 1;
            byte[] data = new byte[0x4C + infoSize];
            // HeaderSize 0x4C goes at offset 0; the class id at offsets 4 to 19 stays zero.
            BitConverter.GetBytes(0x4C).CopyTo(data, 0);
            // LinkFlags at offset 20: 0x02 is HasLinkInfo, so a reader expects the LinkInfo right
            // after the header.
            BitConverter.GetBytes(0x02).CopyTo(data, 20);
            // FileAttributes at offset 24: 0x10 marks a directory target and 0x20 an ordinary
            // archive file.
            BitConverter.GetBytes(directory ? 0x10 : 0x20).CopyTo(data, 24);
            int info = 0x4C;
            // LinkInfoSize comes first, followed by LinkInfoHeaderSize 0x1C at +4.
            BitConverter.GetBytes(infoSize).CopyTo(data, info);
            BitConverter.GetBytes(0x1C).CopyTo(data, info + 4);
            // LinkInfoFlags 1 is VolumeIDAndLocalBasePath; the VolumeID offset at +12 is left at
            // zero.
            BitConverter.GetBytes(1).CopyTo(data, info + 8);
            // LocalBasePathOffset at +16 points just past the header, where the path is copied.
            BitConverter.GetBytes(0x1C).CopyTo(data, info + 16);
            // CommonPathSuffixOffset at +24 points at the final zero byte, so the suffix is empty
            // and the local base path alone is the target.
            BitConverter.GetBytes(0x1C + path.Length).CopyTo(data, info + 24);
            path.CopyTo(data, info + 0x1C);
            File.WriteAllBytes(lnk, data);
        }

        private static string[] Names(ArrayList list)
        {
            return list.Cast<FileSystemInfo>().Select(i => i.Name).ToArray();
        }

        [Fact]
        public void ListsWithExtensionFilterAndShortcuts()
        {
            var dc = new DirectoryControl(Root);
            dc.TargetExtension.Add(".txt");
            // Only the .txt files pass the filter; b.dat is left out, and x.txt in sub1 is absent
            // because subfolders are not searched.
            Assert.Equal(new[] { "a.txt", "c.txt" }, Names(dc.GetFiles()).OrderBy(n => n));
            // The extension filter does not affect the folder listing.
            Assert.Equal(new[] { "sub1", "sub2" }, Names(dc.GetDirectories()).OrderBy(n => n));

            string target = Path.Combine(Root, "sub1");
            string links = Directory.CreateDirectory(Path.Combine(m_tmp, "links")).FullName;
            WriteShortcut(Path.Combine(links, "dir.lnk"), target, true);
            WriteShortcut(Path.Combine(links, "file.lnk"), Path.Combine(target, "x.txt"), false);
            File.WriteAllText(Path.Combine(links, "broken.lnk"), "not a link");
            File.WriteAllText(Path.Combine(links, "note.txt"), "n");

            var dl = new DirectoryControl(links);
            ArrayList files = dl.GetFiles();
            // With shortcuts on, file.lnk is listed as its target x.txt and dir.lnk moves to the
            // folder list. broken.lnk, which is not a real link, appears in neither list.
            Assert.Equal(new[] { Path.Combine(links, "note.txt"), Path.Combine(target, "x.txt") },
                files.Cast<FileInfo>().Select(f => f.FullName).OrderBy(n => n));
            Assert.Equal(new[] { target }, dl.GetDirectories().Cast<DirectoryInfo>().Select(d => d.FullName));
            // Opening the shortcut itself yields the target as FullName.
            Assert.Equal(target, new DirectoryControl(Path.Combine(links, "dir.lnk")).FullName);

            dl.ShortcutFlag = false;
            // With ShortcutFlag off, all four entries in links count as plain files and no folder
            // is listed.
            Assert.Equal(4, dl.GetFiles().Count);
            Assert.Empty(dl.GetDirectories());

            var missing = new DirectoryControl(Path.Combine(m_tmp, "none"));
            // A missing folder returns null instead of throwing and leaves a message in error.
            Assert.Null(missing.GetFiles());
            Assert.NotEqual("", missing.error);
        }

        [Fact]
        public void CopiesTheTreeThroughTheCallbacks()
        {
            var dc = new DirectoryControl(Root);
            dc.TargetExtension.Add(".txt");
            var progress = new List<string>();
            string refuse = null;
            // The handler does the real copy; returning false refuses that file.
            dc.event_Copy += (s, src, dst) =>
            {
                if (Path.GetFileName(src) == refuse) return false;
                File.Copy(src, dst);
                return true;
            };
            dc.event_CopyProgress += (s, src, dst) => progress.Add(src.Replace(Root, ""));
            string dest = Path.Combine(m_tmp, "copy");

            // The .txt files are copied and the .dat files skipped. Every folder is recreated even
            // when it ends up empty, as sub2 does.
            Assert.True(dc.CopyDirectoris(dest, true));
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.False(File.Exists(Path.Combine(dest, "b.dat")));
            Assert.Equal("sub1/x.txt", File.ReadAllText(Path.Combine(dest, "sub1", "x.txt")));
            Assert.True(File.Exists(Path.Combine(dest, "sub1", "deep", "y.txt")));
            Assert.True(Directory.Exists(Path.Combine(dest, "sub2")));
            Assert.False(File.Exists(Path.Combine(dest, "sub2", "z.dat")));
            // Progress reports the source path relative to Root for each copied file and each
            // folder; it is sorted here because the order is not checked.
            Assert.Equal(new[] { "/a.txt", "/c.txt", "/sub1", "/sub1/deep", "/sub1/deep/y.txt", "/sub1/x.txt", "/sub2" }, progress.OrderBy(p => p));

            refuse = "y.txt";
            // Refusing y.txt makes the whole copy return false with the interruption message in
            // error. The test expects y.txt to be absent afterwards, even though the first run
            // copied it.
            Assert.False(dc.CopyDirectoris(dest, true));
            Assert.Equal("処理が中断されました。", dc.error);
            Assert.False(File.Exists(Path.Combine(dest, "sub1", "deep", "y.txt")));
        }

        [Fact]
        public void SortsByNameTimeAndHandler()
        {
            // The write times make c.txt the oldest and b.dat the newest, which differs from the
            // name order a, b, c.
            var t = new DateTime(2001, 1, 1);
            File.SetLastWriteTime(Path.Combine(Root, "c.txt"), t);
            File.SetLastWriteTime(Path.Combine(Root, "a.txt"), t.AddDays(1));
            File.SetLastWriteTime(Path.Combine(Root, "b.dat"), t.AddDays(2));
            var dc = new DirectoryControl(Root);

            Assert.Equal(new[] { "a.txt", "b.dat", "c.txt" }, Names(dc.SortFileName(false)));
            Assert.Equal(new[] { "c.txt", "b.dat", "a.txt" }, Names(dc.SortFileName(true)));
            // Oldest first: c.txt (day 0), a.txt (day 1), b.dat (day 2).
            Assert.Equal(new[] { "c.txt", "a.txt", "b.dat" }, Names(dc.SortFileLastWriteDate(false)));
            Assert.Equal(new[] { "sub2", "sub1" }, Names(dc.SortDirectoryName(true)));

            // Without an event_Sort handler, the handler-based sort returns null.
            Assert.Null(dc.SortFile(false));
            // Compares the extension first and then the rest: ".dat…b.dat" sorts before
            // ".txt…a.txt", which sorts before ".txt…c.txt". Folders have no extension, so they
            // fall back to plain name order.
            dc.event_Sort += (s, x, y) => string.CompareOrdinal(Path.GetExtension(x) + x, Path.GetExtension(y) + y);
            Assert.Equal(new[] { "b.dat", "a.txt", "c.txt" }, Names(dc.SortFile(false)));
            Assert.Equal(new[] { "sub1", "sub2" }, Names(dc.SortDirectory(false)));
        }

        [Fact]
        public void SpecialFolders()
        {
            // The parameterless constructor is enough to ask for the application data folder.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), new DirectoryControl().GetApplicationDataFolder());
        }
    }
}
