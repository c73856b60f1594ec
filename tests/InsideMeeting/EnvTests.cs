using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using InsideMeeting;
using Xunit;

namespace Tests.InsideMeeting
{
    // The settings dialog (Env) opened on a main window, its buttons pressed through their own
    // handlers. Documents open through the shell stand-in: stubs/shell first on PATH and, for
    // .tiff/.wav, its association library preloaded (LD_PRELOAD, as .ci/test sets); each open is
    // recorded as "name<TAB>args" in SHELL_STUB_RECORD.
    public class EnvTests : IDisposable
    {
        /// <summary>
        /// Found once, by climbing up from the base directory.
        /// </summary>
        private static readonly string Root = FindRoot();
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// The program's own work folder. Dispose removes only the folders made here, and removes
        /// the work folder itself only when it is empty.
        /// </summary>
        private readonly string work = Path.Combine(Application.StartupPath, "work");
        /// <summary>
        /// A fixed year prefix plus the current month, day, hour and minute, so the folder names
        /// take the dated form the history list shows.
        /// </summary>
        private readonly string stamp = "2090-" + DateTime.Now.ToString("MM-dd-HH-mm");
        /// <summary>
        /// The original PATH, restored in Dispose.
        /// </summary>
        private readonly string path = Environment.GetEnvironmentVariable("PATH");
        private readonly List<string> made = new List<string>();
        private readonly frmMain main;
        private readonly Env env;

        public EnvTests()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs", "shell") + ":" + path);
            Environment.SetEnvironmentVariable("SHELL_STUB_RECORD", Path.Combine(dir, "shell.txt"));
            // The open time per document. Two opens that are waited for take at least 2 × 0.4 s =
            // 800 ms, the bound asserted below.
            Environment.SetEnvironmentVariable("SHELL_STUB_SECONDS", "0.4");
            // Constructed after the variables are set, so the window and dialog start with them.
            main = new frmMain();
            env = new Env(main);
        }

        public void Dispose()
        {
            env.Dispose();
            main.Dispose();
            foreach (string meeting in made)
                if (Directory.Exists(meeting)) Directory.Delete(meeting, true);
            // Removes the work folder only if nothing is left in it.
            if (Directory.Exists(work) && !Directory.EnumerateFileSystemEntries(work).Any()) Directory.Delete(work);
            foreach (string name in new[] { "MONO_EVENTLOG_TYPE", "SHELL_STUB_RECORD", "SHELL_STUB_SECONDS" })
                Environment.SetEnvironmentVariable(name, null);
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
        }

        private static string FindRoot()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(d, "stubs", "shell", "control.exe")))
                d = Path.GetDirectoryName(d.TrimEnd('/'));
            return d;
        }

        // A meeting's work folder holding the given files.
        private string Meeting(string name, params string[] files)
        {
            string meeting = Directory.CreateDirectory(Path.Combine(work, name)).FullName;
            made.Add(meeting);
            // One-byte placeholder content; only the file names matter.
            foreach (string file in files) File.WriteAllBytes(Path.Combine(meeting, file), new byte[] { 1 });
            return meeting;
        }

        private T Field<T>(string name) =>
            (T)typeof(Env).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(env);

        private CheckedListBox List => Field<CheckedListBox>("checkedListBox1");

        private void Check(params string[] names)
        {
            // Items are looked up by their displayed name.
            foreach (string name in names) List.SetItemChecked(List.Items.IndexOf(name), true);
        }

        // Presses a button through its handler while a timer watches the dialog: every message box
        // shown is closed and its text returned; whether the dialog was ever disabled is noted.
        private List<string> Press(string handler, out bool disabled)
        {
            var boxes = new List<string>();
            bool off = false;
            // ORs in every disabled moment, so a dialog that was disabled and later re-enabled
            // still reports true.
            EventHandler watch = (s, e) => off |= !env.Enabled;
            env.EnabledChanged += watch;
            // The handler runs on this thread, so ticks arrive only while the handler keeps
            // messages flowing, as a modal message box does.
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                        if (form.GetType().Name == "MessageBoxForm")
                        {
                            boxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                            form.Close();
                        }
                };
                timer.Start();
                // Invoke blocks until the handler returns, so the timer is stopped only after the
                // handler has finished.
                typeof(Env).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(env, new object[] { null, EventArgs.Empty });
                timer.Stop();
            }
            env.EnabledChanged -= watch;
            disabled = off;
            return boxes;
        }

        private List<string> Press(string handler) => Press(handler, out bool disabled);

        private string[] Opened()
        {
            string record = Path.Combine(dir, "shell.txt");
            // No record file means nothing has been opened yet.
            return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
        }

        [Fact]
        public void HistoryListsMeetingFoldersChecksAllAndDeletesTheChecked()
        {
            string first = Meeting(stamp + "-01"), second = Meeting(stamp + "-02 extra"), other = Meeting("notes-" + stamp);
            env.Show();
            Assert.Contains(stamp + "-01", List.Items.Cast<string>());
            Assert.Contains(stamp + "-02 extra", List.Items.Cast<string>());
            // Folders whose names do not start with the stamp are left out of the list.
            Assert.DoesNotContain("notes-" + stamp, List.Items.Cast<string>());

            // button8 checks every item and button7 clears every check.
            Press("button8_Click");
            Assert.Equal(List.Items.Count, List.CheckedItems.Count);
            Press("button7_Click");
            Assert.Empty(List.CheckedItems);

            Check(stamp + "-01", stamp + "-02 extra");
            // A successful delete shows no message box, and the folder outside the list survives.
            Assert.Empty(Press("button3_Click"));
            Assert.False(Directory.Exists(first));
            Assert.False(Directory.Exists(second));
            Assert.True(Directory.Exists(other));
            Assert.DoesNotContain(stamp + "-01", List.Items.Cast<string>());
        }

        [Fact]
        public void DeleteFailureIsShownOnTheStatusBarAndTheListIsRefreshed()
        {
            string gone = Meeting(stamp + "-03");
            env.Show();
            Check(stamp + "-03");
            // Removed after being checked, so the delete handler meets a missing folder.
            Directory.Delete(gone);
            List<string> boxes = Press("button3_Click");
            Assert.Single(boxes);
            // The single message box and the status bar carry the same text.
            Assert.Equal(boxes[0], Field<StatusBar>("status").Text);
            Assert.DoesNotContain(stamp + "-03", List.Items.Cast<string>());
        }

        [Fact]
        public void ResultOpensEachCheckedMeetingsTiffInTurnWhileTheDialogWaitsDisabled()
        {
            string a = Meeting(stamp + "-04", "会議結果資料.tiff"), b = Meeting(stamp + "-05"), c = Meeting(stamp + "-06", "会議結果資料.tiff");
            env.Show();
            Check(stamp + "-04", stamp + "-05", stamp + "-06");
            var clock = Stopwatch.StartNew();
            // Meeting -05 holds no result file and is skipped, so two viewers are opened.
            Assert.Empty(Press("button1_Click", out bool disabled));
            // Two opens waited for one after the other, at 0.4 s each, give at least 800 ms.
            Assert.True(clock.ElapsedMilliseconds >= 800, "each viewer waited for: " + clock.ElapsedMilliseconds);
            Assert.True(disabled);
            Assert.True(env.Enabled);
            // Each record line is the opener and its argument separated by a tab, sorted so that
            // only the set of opened files is compared.
            Assert.Equal(new[] { "xdg-open\t" + a + "/会議結果資料.tiff", "xdg-open\t" + c + "/会議結果資料.tiff" }, Opened().OrderBy(l => l, StringComparer.Ordinal));
        }

        [Fact]
        public void RecordingsPlayInNumberOrderUntilTheFirstMissingNumber()
        {
            // Number 3 is missing, so 00000004.wav is never played.
            string a = Meeting(stamp + "-07", "00000001.wav", "00000002.wav", "00000004.wav");
            env.Show();
            Check(stamp + "-07");
            var clock = Stopwatch.StartNew();
            Assert.Empty(Press("button9_Click", out bool disabled));
            Assert.True(clock.ElapsedMilliseconds >= 800, "each recording played to its end: " + clock.ElapsedMilliseconds);
            Assert.True(disabled);
            // Compared unsorted, because the files must open in number order.
            Assert.Equal(new[] { "xdg-open\t" + a + "/00000001.wav", "xdg-open\t" + a + "/00000002.wav" }, Opened());
        }

        [Fact]
        public void ControlPanelButtonsOpenTheSoundAndDisplayApplets()
        {
            Press("button4_Click");
            Press("button5_Click");
            string[] lines = new string[0];
            // The applet opens are not waited for, so the record is polled up to 100 × 50 ms until
            // both lines appear.
            for (int i = 0; i < 100 && lines.Length < 2; i++)
            {
                System.Threading.Thread.Sleep(50);
                lines = Opened();
            }
            // The lines hold just the applet names, compared after an ordinal sort.
            Assert.Equal(new[] { "desk.cpl", "mmsys.cpl" }, lines.OrderBy(l => l, StringComparer.Ordinal).ToArray());
        }

        // The main window's settings button opens the dialog; once shown, its updater button is
        // pressed against the update server's stand-in publishing the given version. Returns the
        // message boxes shown.
        private List<string> CheckForUpdate(string published)
        {
            var boxes = new List<string>();
            main.Show();
            var server = new UpdateStub.Server(published, null);
            server.Start();
            try
            {
                using (var timer = new Timer { Interval = 50 })
                {
                    bool pressed = false;
                    timer.Tick += (s, e) =>
                    {
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                            if (form.GetType().Name == "MessageBoxForm")
                            {
                                boxes.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                                form.Close();
                            }
                            else if (form is Env shown && !pressed)
                            {
                                // Pressed outside the tick, so that the tick goes on closing message boxes.
                                pressed = true;
                                shown.BeginInvoke(new Action(() =>
                                {
                                    typeof(Env).GetMethod("button10_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(shown, new object[] { null, EventArgs.Empty });
                                    if (!shown.IsDisposed && shown.Visible) shown.Close(); // the user closes it
                                }));
                            }
                    };
                    timer.Start();
                    // The timer keeps closing boxes and watching for the dialog until this handler
                    // returns.
                    typeof(frmMain).GetMethod("button1_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(main, new object[] { null, EventArgs.Empty });
                    timer.Stop();
                }
            }
            finally
            {
                server.Stop();
                // Lets messages posted during the check run before the method returns.
                Application.DoEvents();
            }
            return boxes;
        }

        [Fact]
        public void UpdateCheckStartsANewerVersionClosesTheDialogAndEndsTheProgram()
        {
            string record = Path.Combine(dir, "update.txt"), updater = Path.Combine(Path.GetTempPath(), "InsideMeetingUpdate.exe");
            Environment.SetEnvironmentVariable("UPDATE_STUB_RECORD", record);
            try
            {
                // A published version far above the program's own counts as newer: no box is shown
                // and the update flag is set.
                Assert.Empty(CheckForUpdate("99.0.0.0"));
                Assert.True(main.m_update);
                // The program's end (its end button's handler) logged its entry.
                Assert.Contains(Directory.GetFiles(Path.Combine(dir, "eventlog"), "*", SearchOption.AllDirectories),
                    f => File.ReadAllText(f).Contains("プログラム終了"));
                for (int i = 0; i < 200 && !File.Exists(record); i++) System.Threading.Thread.Sleep(50);
                // The record starts with the updater's path in the temp folder.
                Assert.StartsWith(updater, File.ReadAllText(record));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UPDATE_STUB_RECORD", null);
                // Deletes the updater file at that path.
                File.Delete(updater);
            }
        }

        [Fact]
        public void UpdateCheckWithNoNewerVersionTellsTheUserAndFlagsNothing()
        {
            // Publishing exactly the program's assembly version means nothing newer is found.
            List<string> boxes = CheckForUpdate(typeof(frmMain).Assembly.GetName().Version.ToString());
            Assert.Single(boxes);
            Assert.StartsWith("最新のバージョンです。", boxes[0]);
            Assert.False(main.m_update);
            // The main window stays open, unlike in the newer-version case.
            Assert.True(main.Visible);
        }
    }
}
