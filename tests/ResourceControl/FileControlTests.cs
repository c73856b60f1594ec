/*
 * Exercises FileControl against real files in a per-instance temp folder: copying with and without
 * overwrite, moving, opening for text, read and append, ordering by creation time, and filtering
 * by extension. Every path goes through P, which roots a name in m_dir, and Dispose deletes the
 * whole folder with its files. Failed calls are checked as a null or false result together with a
 * non-empty error string.
 */
using System;
using System.IO;
using Xunit;
using FenvoBex.ResourceControl.File;

namespace Tests.ResourceControl
{
    public class FileControlTests : IDisposable
    {
        /// <summary>
        /// The GUID suffix gives each test its own folder, since xUnit creates a new instance for
        /// every test.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "filectl" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private string P(string name) { return Path.Combine(m_dir, name); }

        [Fact]
        public void CopyMoveAndOpen()
        {
            File.WriteAllText(P("a.txt"), "hello");
            var f = new FileControl(P("a.txt"));
            Assert.Equal("hello", File.ReadAllText(f.CopyTo(P("b.txt")).FullName));
            // Copying onto an existing target without the overwrite flag gives null and sets
            // error. Passing true on the next line overwrites instead.
            Assert.Null(f.CopyTo(P("b.txt")));
            Assert.NotEqual("", f.error);
            Assert.NotNull(f.CopyTo(P("b.txt"), true));

            // After a successful move the same object refers to the new path, so later Open calls
            // on f reach c.txt.
            Assert.True(f.MoveTo(P("c.txt")));
            Assert.Equal(P("c.txt"), f.FullName);
            Assert.False(File.Exists(P("a.txt")));
            // Moving onto a file that already exists fails rather than replacing it.
            Assert.False(new FileControl(P("b.txt")).MoveTo(P("c.txt")));
            using (StreamReader r = f.OpenText()) Assert.Equal("hello", r.ReadToEnd());
            using (FileStream s = f.Open(FileMode.Append, FileAccess.Write)) s.WriteByte((byte)'!');
            Assert.Equal("hello!", File.ReadAllText(P("c.txt")));

            var missing = new FileControl(P("none.txt"));
            Assert.Null(missing.OpenRead());
            Assert.NotEqual("", missing.error);

            // The create flag makes an empty file but never truncates one.
            new FileControl(P("new.txt"), true);
            Assert.Equal(0, new FileInfo(P("new.txt")).Length);
            new FileControl(P("c.txt"), true);
            Assert.Equal("hello!", File.ReadAllText(P("c.txt")));
        }

        [Fact]
        public void ComparesCreationTimes()
        {
            File.WriteAllText(P("old.txt"), "o");
            File.WriteAllText(P("new.txt"), "n");
            // Mono reports the earlier of the change and write times as the creation time.
            File.SetLastWriteTime(P("old.txt"), new DateTime(2001, 1, 1));
            // old.txt is the older file, so the instance compare gives -1 and the static form with
            // the paths swapped gives 1. Equal paths give 0.
            Assert.Equal(-1, new FileControl(P("old.txt")).Compare(P("new.txt")));
            Assert.Equal(1, FileControl.Compare(P("new.txt"), P("old.txt")));
            Assert.Equal(0, FileControl.Compare(P("new.txt"), P("new.txt")));
            var f = new FileControl(P("old.txt"));
            // 999 marks a file that cannot be read, whichever side of the comparison it is on.
            Assert.Equal(999, f.Compare(P("none.txt")));
            Assert.NotEqual("", f.error);
            Assert.Equal(999, FileControl.Compare(P("none.txt"), P("old.txt")));
        }

        [Fact]
        public void TargetFileCheckFollowsTheExtensionList()
        {
            var f = new FileControl(P("doc.txt"));
            // With an empty extension list every name passes. Once .txt is listed, the object's
            // own name passes, but the match is case-sensitive, so page.TXT fails.
            Assert.True(f.CheckTargetFile("any.bin"));
            f.TargetExtension.Add(".txt");
            Assert.True(f.CheckTargetFile());
            Assert.False(f.CheckTargetFile("page.TXT"));
        }
    }
}
