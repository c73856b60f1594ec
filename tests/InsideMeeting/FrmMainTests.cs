/*
 * Checks a single main window that is not in a call. Drawing commands handed to its command
 * receiver must end up as pixels on the conference surface. Clicks on the pen, colour and width
 * controls must move borders and change the cursor and colour swatch. The log flags in the
 * configuration decide which entries reach the event log. Each test gets a fresh temporary folder
 * and window, and Dispose removes both. The log checks run a second window in a separate AppDomain
 * that reads an edited copy of the configuration.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FenvoBex.FormControl;
using InsideMeeting;
using Xunit;

namespace Tests.InsideMeeting
{
    public class FrmMainTests : IDisposable
    {
        /// <summary>
        /// The folder is created while the field initializer runs, before the constructor body, so
        /// the event-log path set there already points inside it.
        /// </summary>
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly frmMain form;

        public FrmMainTests()
        {
            // Set before the window exists so every entry it logs becomes a file under the
            // temporary folder, which is where LoggedWith looks for new entries.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            form = new frmMain();
        }

        public void Dispose()
        {
            form.Dispose();
            // Cleared only after the window is disposed, so nothing later in the process writes
            // into the folder deleted next.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Searches child controls at every depth and takes the first match; a name with no match
        /// throws from the indexer.
        /// </summary>
        private T Find<T>(string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        /// <summary>
        /// OnClick is protected on Control, so reflection raises Click as a real click would, also
        /// on labels and picture boxes that have no PerformClick.
        /// </summary>
        private static void Click(Control control) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });

        [Fact]
        public void PenAndTextPacketsAreDrawnOnTheSurface()
        {
            var surface = Find<ConferenceControl>("conferenceControl1");
            string page = Path.Combine(dir, "page.png");
            // A white 100x80 page, so any drawn colour stands out against it.
            using (var white = new Bitmap(100, 80)) { using (var g = Graphics.FromImage(white)) g.Clear(Color.White); white.Save(page); }
            Assert.True(surface.SetPage(page));

            form.frmMain_event_ReceiveUserCommand("DRAW_PEN:0:4:" + Color.Red.ToArgb() + ":50:0:5:10:45:10:0:2:2");
            // The same Bitmap is read again after the text packet, so both packets must draw into
            // this object rather than replace the picture box's image.
            var shown = (Bitmap)surface.pictureBox1.Image;
            Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(20, 10).ToArgb());

            // The colon-separated text description is Base64-encoded as UTF-8, so the DRAW_TEXT
            // command carries it as one field after its colon.
            string text = FontFamily.GenericSansSerif.Name + ":24:1:5:30:" + Color.Blue.ToArgb() + ":WW";
            form.frmMain_event_ReceiveUserCommand("DRAW_TEXT:" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)));
            // Counts blue pixels in the 55x30 area from (5, 30); more than 20 shows glyphs were
            // drawn there, without depending on the font's exact shapes.
            int blue = 0;
            for (int x = 5; x < 60; x++)
                for (int y = 30; y < 60; y++)
                    if (shown.GetPixel(x, y).ToArgb() == Color.Blue.ToArgb()) blue++;
            Assert.True(blue > 20, "text drawn in blue: " + blue);
        }

        [Fact]
        public void PenColourAndWidthClicksMoveTheBorderAndCursor()
        {
            var surface = Find<ConferenceControl>("conferenceControl1");
            Cursor before = surface.Cursor;
            Click(Find<PictureBox>("pen_marker"));
            Assert.Equal(BorderStyle.FixedSingle, Find<PictureBox>("pen_marker").BorderStyle);
            Assert.Equal(BorderStyle.None, Find<PictureBox>("pen_normal").BorderStyle);
            Assert.NotSame(before, surface.Cursor);

            Click(Find<Label>("color_blue"));
            // Choosing a preset colour also shows it as the custom swatch's background.
            Assert.Equal(Color.Blue, Find<Label>("color_custom").BackColor);

            Click(Find<Label>("pen_size_big"));
            Assert.Equal(BorderStyle.FixedSingle, Find<Label>("pen_size_big").BorderStyle);
            Assert.Equal(BorderStyle.None, Find<Label>("pen_size_little").BorderStyle);
        }

        /// <summary>
        /// Runs inside the other AppDomain through DoCallBack, and is static so the callback
        /// carries no test instance across. It writes one level-2 and one level-1 entry, and the
        /// level-1 entry is the one the errors-only case expects to survive.
        /// </summary>
        private static void WriteOneOfEach()
        {
            using (var other = new frmMain())
            {
                other.WriteLog(2, "flag-test-operation", null);
                other.WriteLog(1, "flag-test-error", null);
            }
        }

        // The program's config with one change, read by a frmMain in its own AppDomain; gives the test entries written.
        private string[] LoggedWith(string from, string to)
        {
            string config = Path.Combine(dir, Path.GetRandomFileName() + ".config");
            // Copies the running host's configuration with `from` replaced by `to`; giving the
            // same string twice yields an unchanged copy.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(from, to));
            string log = Path.Combine(dir, "eventlog");
            // Snapshots the existing log files, so that only files created during the callback are
            // counted.
            Func<string[]> files = () => Directory.Exists(log) ? Directory.GetFiles(log, "*.log", SearchOption.AllDirectories) : new string[0];
            string[] before = files();
            var domain = AppDomain.CreateDomain("flags", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            // The environment variable is process-wide, so the other domain's window logs into the
            // same folder; unloading in finally frees the domain even if the callback throws.
            try { domain.DoCallBack(WriteOneOfEach); } finally { AppDomain.Unload(domain); }
            // Each new file that holds the marker counts as one entry written.
            return files().Except(before).Select(File.ReadAllText).Where(t => t.Contains("flag-test-")).ToArray();
        }

        [Fact]
        public void LogEntriesFollowTheConfigFlags()
        {
            Assert.Equal(2, LoggedWith("log.flag", "log.flag").Length);
            // Turning log.mode2 from 1 to 0 leaves only the level-1 error entry.
            string[] errorsOnly = LoggedWith("\"log.mode2\" value=\"1\"", "\"log.mode2\" value=\"0\"");
            Assert.Single(errorsOnly);
            Assert.Contains("flag-test-error", errorsOnly[0]);
            Assert.Empty(LoggedWith("\"log.flag\" value=\"1\"", "\"log.flag\" value=\"0\""));
        }
    }
}
