/*
 * Runs two main windows through calls placed on an in-process call-client server. It checks
 * conference mode, document transfer, drawing, text stamps, page and document sync, recording, the
 * result TIFF, resync after DURATION stops, error recovery and window capture. The constructor
 * starts the server and sets the environment variables the windows read for its port and the user
 * to attach as, then opens alice and bob. Call places the call and waits until both windows are
 * ready. All work happens on the test thread: Pump spins the message loop while polling a
 * condition, and a Forms timer ticking inside that loop closes modal dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CallClientStub;
using FenvoBex.FormControl;
using InsideMeeting;
using Norlalio.Network.IPVoice;
using Xunit;
using static Tests.Capture.CaptureTests;

namespace Tests.InsideMeeting
{
    /// <summary>
    /// A meeting between two users in this process: alice's and bob's main windows attach to the
    /// call-client stand-in (on a free port) and meet in a call placed on it. The programs keep
    /// their work folders under Application.StartupPath (here the test host's folder), named by the
    /// meeting's start second; bob's meeting is started again a second later so that each has its
    /// own. Message boxes are closed as they open and their texts kept.
    /// </summary>
    public class MeetingTests : IDisposable
    {
        /// <summary>
        /// Public and non-public instance members, for the window's private fields and Control's
        /// protected On* methods.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Dispose stops every server in the list; the tests use the first one.
        /// </summary>
        readonly List<Server> servers = new List<Server>();
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// messages keeps the text of each message box CloseDialogs closes, for assertions and
        /// timeout reports; made keeps paths for Dispose to delete.
        /// </summary>
        readonly List<string> messages = new List<string>(), made = new List<string>();
        /// <summary>
        /// A Forms timer ticks on the UI thread whenever a message loop runs, including a modal
        /// dialog's own loop, so it can close dialogs that block inside a window's handler.
        /// </summary>
        readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 50 };
        readonly frmMain alice, bob;
        /// <summary>
        /// Receives modal forms that are not the program's message boxes; the default leaves them
        /// open until a test sets its own handler.
        /// </summary>
        Action<Form> onDialog = f => { };

        public MeetingTests()
        {
            // Started first so the port variable is set before either window is created.
            StartServer();
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "eventlog"));
            closer.Tick += CloseDialogs;
            closer.Start();
            // Only paths missing beforehand go into made, so Dispose never deletes a work folder
            // or whiteboard image that already existed.
            string work = Path.Combine(Application.StartupPath, frmMain.WORD_WORK), white = Path.Combine(Application.StartupPath, frmMain.WORD_WHITE_BOARD);
            if (!Directory.Exists(work)) made.Add(work);
            if (!File.Exists(white)) { File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, frmMain.WORD_WHITE_BOARD), white); made.Add(white); }
            // Open sets the user variable before each window, so after this it names bob.
            alice = Open("alice");
            bob = Open("bob");
        }

        public void Dispose()
        {
            // Disposed first so no tick runs against disposed windows.
            closer.Dispose();
            alice.Dispose();
            bob.Dispose();
            servers.ForEach(s => s.Stop());
            // Reversed so paths recorded by Call go before the work folder recorded first; a
            // directory path that no longer exists falls through to File.Delete.
            foreach (string path in made.Distinct().Reverse())
                if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path);
            foreach (string name in new[] { "MONO_EVENTLOG_TYPE", "CALLCLIENT_STUB_PORT", "CALLCLIENT_STUB_USER" })
                Environment.SetEnvironmentVariable(name, null);
            Directory.Delete(dir, true);
        }

        void StartServer()
        {
            var server = new Server { Log = TextWriter.Null };
            // Given 0, and the port to use is read back from Port afterwards.
            server.Start(0);
            servers.Add(server);
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_PORT", server.Port.ToString());
        }

        void CloseDialogs(object sender, EventArgs e)
        {
            // Copied with ToList, because closing forms while enumerating OpenForms would change
            // the collection.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible && f.Modal).ToList())
            {
                // A form with a msgbox_text field is taken as the program's message box: its text
                // is kept and setting DialogResult ends its ShowDialog loop.
                FieldInfo text = f.GetType().GetField("msgbox_text", Any);
                if (text == null) { onDialog(f); continue; }
                messages.Add((string)text.GetValue(f));
                f.DialogResult = DialogResult.OK;
            }
        }

        void Pump(Func<bool> done, int ms = 15000)
        {
            int stop = Environment.TickCount + ms;
            while (!done())
            {
                // alice and bob can be null here, because Open pumps inside the constructor before
                // the fields are assigned.
                Assert.True(Environment.TickCount < stop, "timed out; messages: " + string.Join(" / ", messages)
                    + "; status: " + string.Join(" / ", new[] { alice, bob }.Where(f => f != null).Select(f => Get<StatusBar>(f, "status").Text)));
                // Lets queued messages, timer ticks and the windows' handlers run; the 2 ms sleep
                // keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(2);
            }
        }

        /// <summary>
        /// Waits by pumping so the windows keep working; as Pump's 15 s limit still applies, ms
        /// above about 15000 fails.
        /// </summary>
        void Wait(int ms)
        {
            int stop = Environment.TickCount + ms;
            Pump(() => Environment.TickCount > stop);
        }

        frmMain Open(string user)
        {
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_USER", user);
            var f = new frmMain();
            f.SetTimeout(5000);
            f.Show();
            // Attaching is complete once the window's current id equals the user name.
            Pump(() => f.m_current_id == user);
            return f;
        }

        /// <summary>
        /// Also requires every call member to have a partner handle and a stream number; a window
        /// with an empty member list passes that part.
        /// </summary>
        static bool Ready(frmMain f) => f.IsCall() && Surface(f).Visible
            && f.GetMemberList().Cast<Skype.MemberRec>().All(m => m.partner_handle != "" && m.stream_number != "");

        void Call()
        {
            servers[0].Execute("call alice bob");
            Pump(() => Ready(alice) && Ready(bob));
            // Compares to the second, so this ends at the first tick of the next second: a start
            // at 12:00:03.900 ends it at 12:00:04.000, and bob's restart then lands in a later
            // second.
            Pump(() => DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") != alice.m_conference_date.ToString("yyyy-MM-dd-HH-mm-ss"));
            bob.SetConferenceMode(true);
            // Recorded after the restart, so bob's new folder is the one deleted.
            made.Add(alice.GetCurrentConferenceDir());
            made.Add(bob.GetCurrentConferenceDir());
        }

        static T Get<T>(frmMain f, string name) => (T)typeof(frmMain).GetField(name, Any).GetValue(f);
        static ConferenceControl Surface(frmMain f) => Get<ConferenceControl>(f, "conferenceControl1");
        static Bitmap Shown(frmMain f) => (Bitmap)Surface(f).pictureBox1.Image;
        /// <summary>
        /// The document list is comboBox2; the tests use comboBox1 as the page list.
        /// </summary>
        static List<string> Docs(frmMain f) => Get<ComboBox>(f, "comboBox2").Items.Cast<object>().Select(o => o.ToString()).ToList();
        static void Click(frmMain f, string name) => typeof(Control).GetMethod("OnClick", Any).Invoke(Get<Control>(f, name), new object[] { EventArgs.Empty });
        /// <summary>
        /// Compares ARGB values, since Color equality also compares names and a named colour never
        /// equals a pixel read back.
        /// </summary>
        static bool Is(Bitmap b, int x, int y, Color c) => b.GetPixel(x, y).ToArgb() == c.ToArgb();

        /// <summary>
        /// Coordinates are in the picture box's client space, with the left button.
        /// </summary>
        static void Mouse(frmMain f, string what, Point p) =>
            typeof(Control).GetMethod("On" + what, Any).Invoke(Surface(f).pictureBox1, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });

        static void Drag(frmMain f, int x1, int y1, int x2, int y2)
        {
            Mouse(f, "MouseDown", new Point(x1, y1));
            // Four steps ending on the end point, with integer division: 20 to 200 gives x = 65,
            // 110, 155, 200.
            for (int i = 1; i <= 4; i++) Mouse(f, "MouseMove", new Point(x1 + (x2 - x1) * i / 4, y1 + (y2 - y1) * i / 4));
            Mouse(f, "MouseUp", new Point(x2, y2));
        }

        /// <summary>
        /// Calls the window's private drop handler with a file-drop object holding one path.
        /// </summary>
        void Drop(frmMain f, string file) =>
            typeof(frmMain).GetMethod("conferenceControl1_DragDrop", Any).Invoke(f, new object[] { Surface(f),
                new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.All, DragDropEffects.Move) });

        /// <summary>A TIFF of 120x90 pages: white, then light grey.</summary>
        string TwoPages()
        {
            string path = Path.Combine(dir, "plan.tif");
            var pages = new[] { Color.White, Color.LightGray }.Select(c => { var b = new Bitmap(120, 90); using (var g = Graphics.FromImage(b)) g.Clear(c); return b; }).ToArray();
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/tiff");
            var p = new EncoderParameters(1);
            // The GDI+ multi-frame sequence: Save with MultiFrame, SaveAdd each further page with
            // FrameDimensionPage, then Flush to close the file.
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
            pages[0].Save(path, codec, p);
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
            pages[0].SaveAdd(pages[1], p);
            p.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.Flush);
            pages[0].SaveAdd(p);
            return path;
        }

        [Fact]
        public void TheCallTurnsConferenceModeOnInBothAndItsEndOff()
        {
            Assert.False(Surface(alice).Visible);
            Call();
            foreach (frmMain f in new[] { alice, bob })
            {
                Assert.True(Directory.Exists(f.GetCurrentMemoDir()));
                Assert.True(Get<Button>(f, "white_board").Enabled && Get<Button>(f, "rec_button").Enabled && Get<Panel>(f, "pen_select_panel").Enabled);
            }
            servers[0].Execute("hangup 1");
            Pump(() => !Surface(alice).Visible && !Surface(bob).Visible);
            Assert.False(Get<Button>(bob, "file_button").Enabled);
            // The handlers' entries reach the event log (the config's flags are all on).
            string[] log = Directory.GetFiles(Path.Combine(dir, "eventlog"), "*.log", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray();
            Assert.Contains(log, t => t.Contains("会議開始"));
            Assert.Contains(log, t => t.Contains("会議モード変更　OFF"));
        }

        [Fact]
        public void TheWhiteboardIsAddedAndShownOnBothSides()
        {
            Call();
            Click(alice, "white_board");
            // Waiting on bob's list means both the send and the receipt have finished.
            Pump(() => Docs(bob).Count == 1);
            foreach (frmMain f in new[] { alice, bob })
            {
                // Documents get a four-digit sequence prefix, and the whiteboard is the first, so
                // 0000_.
                Assert.Equal("0000_" + frmMain.WORD_WHITE_BOARD, Docs(f).Single());
                // Names are appended by plain concatenation, so the conference folder path ends
                // with a separator.
                Assert.True(File.Exists(f.GetCurrentConferenceDir() + Docs(f)[0]));
                // (350, 270) is the middle of the 700x540 whiteboard.
                Assert.True(Is(Shown(f), 350, 270, Color.White));
            }
        }

        [Fact]
        public void ADroppedDocumentIsCopiedSentAndShownAndRefusalsDoWhatTheCodeSays()
        {
            Call();
            bool progress = false;
            // Records whether the progress control was ever shown, since it may be hidden again
            // before the check.
            alice.m_progress.VisibleChanged += (s, e) => progress |= alice.m_progress.Visible;
            string plan = TwoPages();
            Drop(alice, plan);
            Pump(() => Docs(bob).Count == 1);
            Assert.True(progress);
            // Byte equality shows the file arrives unchanged under its numbered name.
            Assert.Equal(File.ReadAllBytes(plan), File.ReadAllBytes(bob.GetCurrentConferenceDir() + "0000_plan.tif"));
            Assert.True(File.Exists(alice.GetCurrentConferenceDir() + "0000_plan.tif"));
            // One page entry per TIFF frame.
            Assert.Equal(2, Get<ComboBox>(bob, "comboBox1").Items.Count);
            Assert.Equal(120, Shown(bob).Width);

            // Not a picture: copied into the work folder only.
            string notes = Path.Combine(dir, "notes.txt");
            File.WriteAllText(notes, "x");
            // The text file still takes number 0001, so the counter advances for files that are
            // not listed.
            Drop(alice, notes);
            Assert.True(File.Exists(alice.GetCurrentConferenceDir() + "0001_notes.txt"));
            Assert.Single(Docs(alice));

            // A peer that is busy refuses the transfer: the sender says so and adds nothing.
            bob.SetBusy(true);
            Drop(alice, plan);
            Assert.Contains(messages, m => m.Contains("ファイルの転送に失敗しました"));
            Assert.Single(Docs(alice));
            Assert.Single(Docs(bob));
            // A name that is no file name is refused and leaves the receiver free.
            string name = "..";
            Assert.False(bob.frmMain_event_StartReceiveData(ref name));
            Assert.False(bob.CheckBusy());
        }

        [Fact]
        public void PenStrokesAppearOnThePeerInTheirColourWidthAndShape()
        {
            Call();
            Click(alice, "white_board");
            Pump(() => Docs(bob).Count == 1);
            Color custom = Color.FromArgb(0, 128, 128);
            Get<ColorDialog>(alice, "color_control").Color = custom;
            // Closes with OK any other modal form, such as the one for the custom colour, so the
            // preset dialog colour is taken.
            onDialog = f => f.DialogResult = DialogResult.OK;
            // Probes: the thick line at y = 64 tests width; (20, 130) is the box's left edge at
            // mid height (100 + 60 / 2); (260, 50) is the filled box's centre; (120, 160) lies on
            // the green box's bottom edge inside the cleared area; and (60, 20) is where the
            // eraser crosses the first red line.
            var strokes = new (string pen, string colour, string width, Rectangle at, Point probe, Color expect)[] {
                ("pen_normal", "color_red", "pen_size_little", new Rectangle(20, 20, 180, 0), new Point(110, 20), Color.Red),
                ("pen_line", "color_blue", "pen_size_big", new Rectangle(20, 60, 180, 0), new Point(110, 64), Color.Blue),
                ("pen_box", "color_green", "pen_size_middle", new Rectangle(20, 100, 180, 60), new Point(20, 130), Color.Lime),
                ("pen_fill_box", "color_yellow", "pen_size_little", new Rectangle(220, 20, 80, 60), new Point(260, 50), Color.Yellow),
                ("pen_arc", "color_pink", "pen_size_middle", new Rectangle(220, 100, 80, 60), new Point(220, 130), Color.Magenta),
                ("pen_fill_arc", "color_custom", "pen_size_little", new Rectangle(320, 20, 80, 60), new Point(360, 50), custom),
                ("pen_eraser", "color_red", "pen_size_big", new Rectangle(60, 10, 0, 20), new Point(60, 20), Color.White),
                ("pen_area", "color_red", "pen_size_big", new Rectangle(100, 150, 40, 20), new Point(120, 160), Color.White),
            };
            foreach (var s in strokes)
            {
                Click(alice, s.pen); Click(alice, s.colour); Click(alice, s.width);
                Drag(alice, s.at.Left, s.at.Top, s.at.Right, s.at.Bottom);
            }
            // Waits until the area clearing and the custom-colour fill show on bob before checking
            // every probe.
            Pump(() => Is(Shown(bob), 120, 160, Color.White) && Is(Shown(bob), 360, 50, custom));
            foreach (var s in strokes)
            {
                Assert.True(Is(Shown(alice), s.probe.X, s.probe.Y, s.expect), s.pen);
                Assert.True(Is(Shown(bob), s.probe.X, s.probe.Y, s.expect), s.pen);
            }
            // Allows fewer than 200 differing pixels in the 420x180 area holding all strokes.
            int differ = 0;
            for (int x = 0; x < 420; x++)
                for (int y = 0; y < 180; y++)
                    if (Shown(alice).GetPixel(x, y) != Shown(bob).GetPixel(x, y)) differ++;
            Assert.True(differ < 200, differ + " pixels differ");

            // The marker shows on bob while alice draws, and stays whole in the same see-through ink.
            Click(alice, "pen_marker"); Click(alice, "color_blue");
            Mouse(alice, "MouseDown", new Point(20, 250));
            Mouse(alice, "MouseMove", new Point(110, 250));
            // Pumped mid-stroke, so bob must show the marker before the button is released.
            Pump(() => !Is(Shown(bob), 60, 250, Color.White));
            Mouse(alice, "MouseMove", new Point(200, 250));
            Mouse(alice, "MouseUp", new Point(200, 280));
            // The release point (200, 280) differs from the last move, so the stroke has to reach
            // it.
            Pump(() => !Is(Shown(bob), 200, 270, Color.White));
            // Not pure blue at a point the marker covered, so the ink is blended with the white
            // beneath.
            Assert.False(Is(Shown(bob), 60, 250, Color.Blue));
            foreach (Point p in new[] { new Point(20, 250), new Point(60, 250), new Point(150, 250), new Point(200, 270) })
                Assert.Equal(Shown(alice).GetPixel(p.X, p.Y), Shown(bob).GetPixel(p.X, p.Y));
        }

        [Fact]
        public void TheTextStampAppearsOnBothSidesInTheChosenFontAndColour()
        {
            Call();
            Click(alice, "white_board");
            Pump(() => Docs(bob).Count == 1);
            Click(alice, "color_blue");
            onDialog = f =>
            {
                // The text holds a colon, the same character that separates fields in the text
                // packet.
                f.Controls["text"].Text = "W:W";
                f.Controls["size"].Text = "24";
                f.Location = Surface(alice).pictureBox1.PointToScreen(new Point(100, 100));
                f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            };
            Click(alice, "pen_stamp");
            // The stamp's stored point is in screen coordinates, so it is converted to the picture
            // box's.
            Point at = Surface(alice).pictureBox1.PointToClient(alice.m_text_input.m_point);
            Func<frmMain, int> blue = f => Enumerable.Range(at.X, 80).Sum(x => Enumerable.Range(at.Y, 40).Count(y => Is(Shown(f), x, y, Color.Blue)));
            Pump(() => blue(bob) > 0);
            Assert.True(blue(alice) > 40, "blue pixels " + blue(alice));
            // bob's count must be within 5 pixels of alice's.
            Assert.InRange(blue(bob), blue(alice) - 5, blue(alice) + 5);
        }

        [Fact]
        public void PagesAndDocumentsFollowThePeerAndKeepTheirStrokes()
        {
            Call();
            Drop(alice, TwoPages());
            Pump(() => Docs(bob).Count == 1);
            var pages = new[] { alice, bob }.Select(f => Get<ComboBox>(f, "comboBox1")).ToArray();
            // Setting SelectedIndex in code raises the change handler just as a user choice does.
            pages[0].SelectedIndex = 1;
            Pump(() => pages[1].SelectedIndex == 1);
            Assert.True(Is(Shown(bob), 10, 10, Color.LightGray));
            Click(alice, "pen_normal"); Click(alice, "color_red"); Click(alice, "pen_size_big");
            Drag(alice, 10, 45, 110, 45);
            Pump(() => Is(Shown(bob), 60, 45, Color.Red));

            pages[1].SelectedIndex = 0;
            Pump(() => pages[0].SelectedIndex == 0);
            Assert.True(Is(Shown(alice), 60, 45, Color.White) && Is(Shown(bob), 60, 45, Color.White));
            pages[0].SelectedIndex = 1;
            Pump(() => pages[1].SelectedIndex == 1);
            Assert.True(Is(Shown(alice), 60, 45, Color.Red) && Is(Shown(bob), 60, 45, Color.Red));
            // bob keeps a page image named by four-digit document and page numbers in his memo
            // folder.
            Assert.True(File.Exists(bob.GetCurrentMemoDir() + "0000_0000.jpg"));

            // Busy: the selection goes back.
            alice.SetBusy(true);
            pages[0].SelectedIndex = 0;
            // Checked without pumping: while busy, the change is undone at once.
            Assert.Equal(1, pages[0].SelectedIndex);
            alice.SetBusy(false);

            // A second document from bob, then alice goes back to the first.
            Click(bob, "white_board");
            Pump(() => Docs(alice).Count == 2);
            // The whiteboard is 540 high, and the first document's pages are 90 high.
            Assert.Equal(540, Shown(alice).Height);
            Get<ComboBox>(alice, "comboBox2").SelectedIndex = 0;
            Pump(() => Get<ComboBox>(bob, "comboBox2").SelectedIndex == 0);
            Assert.Equal(90, Shown(bob).Height);

            // From page 2 of the first document to the one-page whiteboard: both start on its page 1.
            pages[0].SelectedIndex = 1;
            Pump(() => pages[1].SelectedIndex == 1);
            Get<ComboBox>(alice, "comboBox2").SelectedIndex = 1;
            Pump(() => Get<ComboBox>(bob, "comboBox2").SelectedIndex == 1);
            // Both page lists hold the whiteboard's single page and select it.
            Assert.All(pages, p => Assert.Equal(new[] { 1, 0 }, new[] { p.Items.Count, p.SelectedIndex }));

            // A document added while an earlier one is selected leaves the others' strokes alone.
            Drag(alice, 10, 300, 300, 300);
            Pump(() => Is(Shown(bob), 150, 300, Color.Red));
            Get<ComboBox>(alice, "comboBox2").SelectedIndex = 0;
            Pump(() => Get<ComboBox>(bob, "comboBox2").SelectedIndex == 0);
            Click(alice, "white_board");
            Pump(() => Docs(bob).Count == 3);
            // A newly added document becomes the selection on both sides, here index 2.
            Assert.All(new[] { alice, bob }, f => Assert.Equal(2, Get<ComboBox>(f, "comboBox2").SelectedIndex));
            Get<ComboBox>(alice, "comboBox2").SelectedIndex = 1;
            Pump(() => Get<ComboBox>(bob, "comboBox2").SelectedIndex == 1);
            Assert.True(Is(Shown(alice), 150, 300, Color.Red) && Is(Shown(bob), 150, 300, Color.Red));
        }

        [Fact]
        public void TheRecordButtonRecordsNumberedWavFilesFromTheSavedMixerSource()
        {
            Call();
            var list = alice.m_mixer.GetControlList();
            // Picks a mixer control other than the saved one, so starting the recording must
            // switch back to it.
            alice.m_mixer.SelectControl(list.First(c => c.name != alice.m_mixer_control.name));
            Button rec = Get<Button>(alice, "rec_button");
            Click(alice, "rec_button");
            Assert.Equal("録音停止", rec.Text);
            Assert.Equal(alice.m_mixer_control.name, alice.m_mixer.GetCurrentControl().name);
            Wait(600);
            Click(alice, "rec_button");
            // Recordings are numbered with eight digits from 00000001.
            byte[] wav = File.ReadAllBytes(alice.GetCurrentConferenceDir() + "00000001.wav");
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            // In the 44-byte WAV header, offset 32 is the bytes per sample frame and offset 40 the
            // data size, which must equal the bytes after the header.
            Assert.Equal(4, BitConverter.ToInt16(wav, 32));
            Assert.True(BitConverter.ToInt32(wav, 40) > 0 && BitConverter.ToInt32(wav, 40) == wav.Length - 44);

            Click(alice, "rec_button");
            Assert.True(alice.m_sound.IsRecording());
            // Ending the call while recording must stop it and still write the next numbered file.
            servers[0].Execute("hangup 1");
            Pump(() => !alice.m_sound.IsRecording());
            Assert.Equal(("録音開始", Color.Black), (rec.Text, rec.ForeColor));
            Assert.True(File.Exists(alice.GetCurrentConferenceDir() + "00000002.wav"));
            // The call client's end of the application while recording stops it the same way.
            Click(alice, "rec_button");
            alice.frmMain_event_SystemDisconnect();
            Assert.Equal((false, "録音開始", Color.Black), (alice.m_sound.IsRecording(), rec.Text, rec.ForeColor));
        }

        [Fact]
        public void TheEndOfTheCallWritesEveryPageWithItsStrokesIntoOneLzwTiff()
        {
            Call();
            Drop(alice, TwoPages());
            Pump(() => Docs(bob).Count == 1);
            Click(alice, "pen_normal"); Click(alice, "color_red"); Click(alice, "pen_size_big");
            Drag(alice, 10, 45, 110, 45);
            Click(alice, "white_board");
            Pump(() => Docs(bob).Count == 2);
            servers[0].Execute("hangup 1");
            Pump(() => !Surface(alice).Visible && !Surface(bob).Visible);
            foreach (frmMain f in new[] { alice, bob })
            {
                string result = f.GetCurrentConferenceDir() + "会議結果資料.tiff";
                byte[] tiff = File.ReadAllBytes(result);
                // The TIFF header holds the first IFD offset at byte 4. That IFD has a two-byte
                // entry count followed by 12-byte entries, whose value sits at entry + 8. Tag 259
                // is Compression, and 5 means LZW. Only the first page's IFD is read.
                int ifd = BitConverter.ToInt32(tiff, 4), entries = BitConverter.ToInt16(tiff, ifd);
                int compression = Enumerable.Range(0, entries).Select(i => ifd + 2 + i * 12).Where(e => BitConverter.ToInt16(tiff, e) == 259).Select(e => BitConverter.ToInt16(tiff, e + 8)).Single();
                Assert.Equal(5, compression);
                using (var image = Image.FromStream(new MemoryStream(tiff)))
                {
                    // The two TIFF pages followed by the whiteboard.
                    Assert.Equal(3, image.GetFrameCount(FrameDimension.Page));
                    image.SelectActiveFrame(FrameDimension.Page, 0);
                    using (var page = new Bitmap(image)) Assert.True(Is(page, 60, 45, Color.Red) && Is(page, 60, 20, Color.White));
                    image.SelectActiveFrame(FrameDimension.Page, 1);
                    using (var page = new Bitmap(image)) Assert.True(Is(page, 60, 45, Color.LightGray));
                    image.SelectActiveFrame(FrameDimension.Page, 2);
                    using (var page = new Bitmap(image)) Assert.Equal(new Size(700, 540), page.Size);
                }
            }
        }

        [Fact]
        public void WithoutDurationTheUserIsToldAndResyncAttachesAgain()
        {
            Call();
            // The stand-in stops sending DURATION.
            ((System.Threading.Timer)typeof(Server).GetField("durationTimer", Any).GetValue(servers[0])).Change(Timeout.Infinite, Timeout.Infinite);
            // Either window may tell its user first; alice's resync button comes on with hers.
            Pump(() => messages.Any(m => m.Contains("緊急同期ボタン")) && Get<Button>(alice, "button2").Enabled, 12000);
            int attached = 0;
            alice.event_Connect += () => attached++;
            // Set back to alice, because the last window opened left it naming bob.
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_USER", "alice");
            Click(alice, "button2");
            Pump(() => attached == 1 && alice.IsConnect());
        }

        [Fact]
        public void AnErrorOtherThan541HangsUpDisconnectsAndReconnects()
        {
            Call();
            int attached = 0;
            alice.event_Connect += () => attached++;
            Assert.True(alice.SkypeSendCommand("ALTER APPLICATION other CONNECT bob"));
            // The status bar shows 541 for this command, yet the call stays up and no reattach
            // happens.
            Pump(() => Get<StatusBar>(alice, "status").Text.Contains("541"));
            Assert.True(alice.IsCall() && attached == 0);
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_USER", "alice");  // the user alice attaches again as
            // An unknown command brings some other error: the call ends, and alice disconnects and
            // attaches exactly once more.
            Assert.True(alice.SkypeSendCommand("NO SUCH COMMAND"));
            Pump(() => attached == 1 && alice.IsConnect() && !Surface(bob).Visible);
            Assert.False(alice.IsCall() || bob.IsCall());
            Assert.Equal("", servers[0].Execute("calls"));
        }

        /// <summary>The finder with the real pointer (XTest): pressed on its picture, moved over another program's window, released.</summary>
        [Fact]
        public void TheFinderCapturesTheWindowReleasedOverIntoADocumentOnBothSides_NothingOverItself()
        {
            Call();
            // The display connection is closed in finally, after the button is released, so a
            // failure leaves no button held.
            IntPtr x = XOpenDisplay(IntPtr.Zero);
            // Each fake event is flushed with XSync, then the loop is pumped for 300 ms so the
            // windows react.
            Action<Point> move = p => { XTestFakeMotionEvent(x, -1, p.X, p.Y, IntPtr.Zero); XSync(x, false); Wait(300); };
            Action<bool> button = down => { XTestFakeButtonEvent(x, 1, down, IntPtr.Zero); XSync(x, false); Wait(300); };
            // Red at (2, 2) of the captured window shows the finder has drawn its frame on it.
            Func<Tests.Capture.XLogo, bool> framed = l => { using (Bitmap b = FenvoBex.Capture.Capture.GetWindowCaptureAsBitmap(l.Id)) return Is(b, 2, 2, Color.Red); };
            try
            {
                using (var logo = new Tests.Capture.XLogo(300, 300))
                {
                    Point onFinder = Get<Control>(alice, "finder_pen").PointToScreen(new Point(16, 16)), onLogo = logo.Outer.Location + new Size(60, 45);
                    // Both windows are on screen; whichever one's finder sits under the pointer is
                    // the window driven.
                    frmMain user = new[] { alice, bob }.Single(f => FenvoBex.ResourceControl.CapsuleCClass.Platform_Win32.WindowFromPoint(onFinder) == Get<Control>(f, "finder_pen").Handle);
                    // Pressing and releasing over the finder itself adds no document.
                    move(onFinder); button(true); move(onFinder + new Size(2, 2)); button(false);
                    Assert.Empty(Docs(user));

                    move(onFinder); button(true); move(onLogo);
                    Assert.True(framed(logo));
                    // Moving off the window removes the frame, and moving back and releasing
                    // captures it.
                    move(new Point(logo.Outer.Right + 40, logo.Outer.Y));
                    Assert.False(framed(logo));
                    move(onLogo); button(false);
                    Pump(() => Docs(alice).Count == 1 && Docs(bob).Count == 1);
                    Assert.False(framed(logo));
                    foreach (frmMain f in new[] { alice, bob })
                    {
                        Assert.Equal("0000_画面キャプチャー.jpg", Docs(f).Single());
                        Assert.True(File.Exists(f.GetCurrentConferenceDir() + Docs(f)[0]));
                        Assert.Equal(logo.Outer.Size, Shown(f).Size);
                        // (4, 4) must be white, and row 45 must hold a dark pixel within its first
                        // 120 columns.
                        Assert.True(Is(Shown(f), 4, 4, Color.White) && Enumerable.Range(0, 120).Any(i => Shown(f).GetPixel(i, 45).GetBrightness() < 0.2));
                    }
                }
            }
            finally { XTestFakeButtonEvent(x, 1, false, IntPtr.Zero); XCloseDisplay(x); }
        }
    }
}
