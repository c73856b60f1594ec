using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CallClientStub;
using Norlalio.Network.IPVoice;
using Xunit;

namespace Tests.IPVoice
{
    /// <summary>
    /// Each test starts the call-client stand-in on a free port and attaches Skype windows to it,
    /// one user each (the user32 stand-in reads CALLCLIENT_STUB_USER when Connect broadcasts).
    /// </summary>
    public class SkypeTests : IDisposable
    {
        /// <summary>
        /// Setting Log to TextWriter.Null keeps the server's traffic out of the test output.
        /// </summary>
        readonly Server server = new Server { Log = TextWriter.Null };
        readonly List<Skype> windows = new List<Skype>();
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public SkypeTests()
        {
            server.Start(0);
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_PORT", server.Port.ToString());
        }

        public void Dispose()
        {
            server.Stop();
            foreach (Skype s in windows) s.Dispose();
            Directory.Delete(dir, true);
        }

        static void Pump(Func<bool> done)
        {
            // A ten-second deadline; the assert fails the test with "timed out" instead of letting
            // it hang.
            int stop = Environment.TickCount + 10000;
            while (!done())
            {
                Assert.True(Environment.TickCount < stop, "timed out");
                Application.DoEvents();
                // A short sleep, so the loop does not spin at full speed between message pumps.
                Thread.Sleep(2);
            }
        }

        Skype Window(string user)
        {
            // The variable must hold this user when Connect runs, so it is set before every new
            // window; a later Window call changes it for all windows.
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_USER", user);
            Skype s = new Skype();
            // Each window gets the same timeout of 5000; the timeout test below lowers it.
            s.SetTimeout(5000);
            windows.Add(s);
            return s;
        }

        Skype Attach(string user)
        {
            Skype s = Window(user);
            // After Connect returns true, the pump still waits for IsConnect, and only then is the
            // attached ID checked.
            Assert.True(s.Connect(), s.GetLastError());
            Pump(s.IsConnect);
            Assert.Equal(user, s.GetCurrentID());
            return s;
        }

        static Skype.MemberRec Member(Skype s, string partner)
        {
            // A partner counts only once its record has a non-empty stream number, so records
            // without a stream are passed over.
            return s.GetMemberList().Cast<Skype.MemberRec>().FirstOrDefault(m => m.partner_handle == partner && m.stream_number != "");
        }

        void Call(Skype a, Skype b)
        {
            // The server joins the two users by their current IDs. The pump then waits until both
            // member lists hold the other user with a stream.
            server.Execute("call " + a.m_current_id + " " + b.m_current_id);
            Pump(() => Member(a, b.m_current_id) != null && Member(b, a.m_current_id) != null);
        }

        [Fact]
        public void ConnectAttachesAndCreatesTheApplication()
        {
            Skype s = Window("alice");
            List<string> commands = new List<string>();
            bool connected = false;
            // Every command line goes through here, outgoing ones prefixed "-> " and replies "<-
            // ".
            s.event_CommandProc += c => { commands.Add(c); return false; };
            s.event_Connect += () => connected = true;
            Assert.True(s.Connect());
            // By the time the reply has arrived the request has been logged, so the request is
            // asserted after the pump.
            Pump(() => connected && commands.Contains("<- CREATE APPLICATION inside_meeting"));
            Assert.True(s.IsConnect());
            Assert.Contains("-> CREATE APPLICATION inside_meeting", commands);
        }

        [Fact]
        public void ConnectFailsWhenNoCallClientRuns()
        {
            // With the server stopped before Connect, the attach fails at once and the last error
            // carries ErrorCode=0.
            server.Stop();
            Skype s = Window("alice");
            Assert.False(s.Connect());
            Assert.Contains("ErrorCode=0", s.GetLastError());
        }

        [Fact]
        public void CloseDisposesTheWindow()
        {
            Skype s = Window("alice");
            bool disposed = false;
            s.Disposed += delegate { disposed = true; };
            // A shown form disposes itself on Close, so both IsDisposed and the Disposed event are
            // expected right after it.
            s.Show();
            s.Close();
            Assert.True(s.IsDisposed);
            Assert.True(disposed);
        }

        [Fact]
        public void CallInProgressAddsThePartnerAndItsEndRemovesIt()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            int connecting = 0, ended = 0;
            a.event_SystemConnecting += () => connecting++;
            a.event_SystemDisconnect += () => ended++;
            Call(a, b);
            Skype.MemberRec m = Member(a, "bob");
            // The first call the server places is number 1, which the hangup below names.
            Assert.Equal("1", m.call_number);
            // Both ends of one call share one stream number.
            Assert.Equal(Member(b, "alice").stream_number, m.stream_number);
            Assert.Equal(1, connecting);
            // m is the record held in a's member list, so each pump round reads its connected_time
            // again until it reaches 1.
            Pump(() => m.connected_time >= 1);
            server.Execute("hangup 1");
            // Ending the call raises a's SystemDisconnect exactly once and clears the call on both
            // sides.
            Pump(() => ended == 1 && !b.IsCall());
            Assert.False(a.IsCall());
        }

        [Fact]
        public void CustomCommandWaitsForTheAckAndNoWaitDoesNot()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            Call(a, b);
            List<string> received = new List<string>();
            b.event_ReceiveUserCommand += d => received.Add(d);
            // This send returns only after the ack, so bob's handler has already run and no pump
            // is needed.
            Assert.True(a.SkypeSendCustomCommand("PAGE_CHANGE,2"), a.GetLastError());
            Assert.Equal(new[] { "PAGE_CHANGE,2" }, received);
            // The no-wait send returns before delivery. Bob's record still shows status 0, and the
            // pump waits for the second command.
            Assert.True(a.SkypeSendCustomCommandNoWait("DRAW_PEN,1"));
            Assert.Equal(0, Member(a, "bob").status);
            Pump(() => received.Count == 2);
            Assert.Equal("DRAW_PEN,1", received[1]);
            // Non-ASCII text with spaces arrives unchanged.
            Assert.True(a.SkypeSendCustomCommand("SUBJECT_CHANGE 会議 資料"), a.GetLastError());
            Assert.Equal("SUBJECT_CHANGE 会議 資料", received[2]);
        }

        [Fact]
        public void CustomCommandTimesOutWhenAMemberNeverAnswers()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            Call(a, b);
            // A made-up member whose stream number the server never answers, so the acks can never
            // all arrive.
            a.GetMemberList().Add(new Skype.MemberRec { partner_handle = "carol", stream_number = "99" });
            // Lowered so that the failed wait ends well within the test.
            a.SetTimeout(1000);
            Assert.False(a.SkypeSendCustomCommand("PAGE_CHANGE,2"));
            Assert.Contains("タイムアウト", a.GetLastError());
        }

        [Fact]
        public void SendFileArrivesInChunksUnderTheReceiversName()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            Call(a, b);
            // 1000 bytes in 300-byte packets arrive as 300, 300, 300 and 100, hence 4 chunks.
            a.SetPacketSize(300);
            byte[] data = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            string source = Path.Combine(dir, "資料 1.tif"), offered = null, stopped = null;
            File.WriteAllBytes(source, data);
            int chunks = 0;
            // The receiver sees the sender's bare file name and redirects the save by writing a
            // new path into the ref argument; returning true accepts the file.
            b.event_StartReceiveData += (ref string name) => { offered = name; name = Path.Combine(dir, "received.tif"); return true; };
            b.event_ReceiveData += d => ++chunks > 0;
            b.event_StopReceiveData += n => (stopped = n) != null;
            Assert.True(a.SkypeSendFile(source, true), a.GetLastError());
            Pump(() => stopped != null);
            Assert.Equal("資料 1.tif", offered);
            Assert.Equal(4, chunks);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "received.tif")));
        }

        [Fact]
        public void RefusedFileKeepsEarlierFilesAndCancelRemovesThePartialOne()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            Call(a, b);
            // 450 bytes in 100-byte packets make five chunks, so the third progress callback comes
            // before the transfer ends.
            a.SetPacketSize(100);
            string source = Path.Combine(dir, "doc.tif"), first = Path.Combine(dir, "first.tif"), target = first;
            File.WriteAllBytes(source, new byte[450]);
            bool accept = true, stopped = false, sawPartial = false;
            int cancelled = 0, progress = 0;
            b.event_StartReceiveData += (ref string name) => { name = target; return accept; };
            b.event_ReceiveData += d => true;
            b.event_StopReceiveData += n => stopped = true;
            b.event_CancelReceiveData += () => ++cancelled > 0;
            Assert.True(a.SkypeSendFile(source, true));
            Pump(() => stopped);

            accept = false;
            // The receiver declines: the send fails, bob gets one cancel, and the file written by
            // the first transfer stays.
            Assert.False(a.SkypeSendFile(source, true));
            Pump(() => cancelled == 1);
            Assert.True(File.Exists(first));

            accept = true;
            target = Path.Combine(dir, "second.tif");
            // Returning false on the third progress callback stops the send. sawPartial holds what
            // the last callback saw, so it proves the partial file existed mid-transfer, before
            // the cancel deleted it.
            a.event_SendDataProgress += () => { sawPartial = File.Exists(target); return ++progress < 3; };
            Assert.False(a.SkypeSendFile(source, true));
            Pump(() => cancelled == 2);
            Assert.True(sawPartial);
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void HostsConnectListReachesTheOtherMembers()
        {
            Skype a = Attach("alice"), b = Attach("bob"), c = Attach("carol");
            // Alice calls both users. Bob and carol never call each other, yet the pump waits
            // until each lists the other.
            server.Execute("call alice bob");
            server.Execute("call alice carol");
            Pump(() => Member(b, "carol") != null && Member(c, "bob") != null);
            // The two guests share one stream, and alice's list holds exactly her two partners.
            Assert.Equal(Member(b, "carol").stream_number, Member(c, "bob").stream_number);
            Assert.Equal(2, a.GetMemberList().Count);
        }

        [Fact]
        public void SkypeDisconnectDeletesTheApplicationOnlyOutsideACall()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            Call(a, b);
            // Refused while a call is open; the error text names the ongoing call.
            Assert.False(a.SkypeDisconnect());
            Assert.Contains("通話中", a.GetLastError());
            server.Execute("hangup 1");
            Pump(() => !a.IsCall() && !b.IsCall());
            bool disconnected = false;
            a.event_Disconnect += () => disconnected = true;
            Assert.True(a.SkypeDisconnect(), a.GetLastError());
            Assert.True(disconnected);
            Assert.False(a.IsConnect());
            // The trailing newline makes the match end at the status word, so only a line reading
            // exactly "alice NORMAL" counts.
            Pump(() => server.Execute("users").Contains("alice NORMAL" + Environment.NewLine));
        }

        [Fact]
        public void QueriesAndCallControl()
        {
            Skype a = Attach("alice"), b = Attach("bob");
            Assert.Equal("1.0.0.0", a.GetSkypeVersion());
            Assert.True(a.SetFocus() && a.SetMinimize());
            // Minimizing shows up in the server's user listing.
            Pump(() => server.Execute("users").Contains("alice MINIMIZED"));
            Call(a, b);
            // With the list emptied, SearchCallNumber has to find the open call again and re-add
            // bob.
            a.ClearMemberList();
            Assert.True(a.SearchCallNumber(false));
            Pump(() => Member(a, "bob") != null);
            Assert.True(a.IsCall());

            bool ended = false;
            b.event_SystemDisconnect += () => ended = true;
            // Hanging up from alice's side raises SystemDisconnect on bob's window.
            Assert.True(a.SkypeDisconnectCall());
            Pump(() => ended);
            Assert.True(a.Disconnect());
            Assert.False(a.IsConnect());
            // Attach("bob") left the variable at bob, so it is set back before this window
            // reconnects as alice.
            Environment.SetEnvironmentVariable("CALLCLIENT_STUB_USER", "alice");
            Assert.True(a.SkypeConnect(), a.GetLastError());
            Assert.Equal("alice", a.GetCurrentID());
        }

        [Fact]
        public void ErrorNotificationReachesEventError()
        {
            Skype a = Attach("alice");
            string error = null;
            a.event_Error += e => error = e;
            // The send itself succeeds; the server's error reply arrives later through
            // event_Error.
            Assert.True(a.SkypeSendCommand("NO SUCH COMMAND"));
            Pump(() => error != null);
            Assert.StartsWith("<- ERROR 2 ", error);
        }
    }
}
