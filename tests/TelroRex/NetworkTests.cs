/*
 * Exercises the FTPControl download entry points and UDPControl multicast against throwaway local
 * servers on 127.0.0.1. Each FTPControlTests instance starts an HttpListener on a fresh port with
 * a background thread that answers requests, and counts them for retry checks. Dispose closes the
 * listener, which ends that thread, and deletes the temp directory. Raw TcpListener servers stand
 * in where a test needs a cut connection or a non-HTTP exchange.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using TelroRex.NetwotkControl;

namespace Tests.TelroRex
{
    // A small HTTP server on 127.0.0.1: /file serves Body (honouring "Range: bytes=N-" with a
    // 206 reply), anything else is 404. Requests and Range headers are recorded.
    public class FTPControlTests : IDisposable
    {
        /// <summary>
        /// Deterministic 5000-byte payload; i * 7 wraps modulo 256, so a misplaced offset in a
        /// resumed download shows up as a content mismatch.
        /// </summary>
        static readonly byte[] Body = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        readonly HttpListener http = new HttpListener();
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        readonly string url;
        int requests;
        string lastRange;

        static int FreePort()
        {
            // Binding to port 0 lets the OS choose an unused port, which is read back and released
            // for HttpListener to claim.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public FTPControlTests()
        {
            url = "http://127.0.0.1:" + FreePort() + "/";
            http.Prefixes.Add(url);
            http.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext c = http.GetContext();
                    // Interlocked because the test thread reads this count while this thread bumps
                    // it.
                    Interlocked.Increment(ref requests);
                    lastRange = c.Request.Headers["Range"];
                    int from = 0;
                    if (c.Request.Url.AbsolutePath != "/file") c.Response.StatusCode = 404;
                    else if (lastRange != null)
                    {
                        // Strips the "bytes=" prefix and the trailing dash, so "bytes=1000-" gives
                        // 1000.
                        from = int.Parse(lastRange.Substring(6).TrimEnd('-'));
                        c.Response.StatusCode = 206;
                        c.Response.AddHeader("Content-Range", "bytes " + from + "-" + (Body.Length - 1) + "/" + Body.Length);
                    }
                    // For from = 1000 this writes the last 4000 bytes, matching the advertised
                    // Content-Range.
                    if (c.Response.StatusCode != 404) c.Response.OutputStream.Write(Body, from, Body.Length - from);
                    c.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            http.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WebClientDownloadRetriesThenGivesUp()
        {
            string file = Path.Combine(dir, "a.bin");
            // With a retry count of 3, a good URL succeeds on the first request.
            Assert.True(FTPControl.Download(url + "file", file, 3));
            Assert.Equal(Body, File.ReadAllBytes(file));
            Assert.Equal(1, requests);
            // A 404 is tried three times, taking the count from 1 to 4.
            Assert.False(FTPControl.Download(url + "missing", Path.Combine(dir, "b.bin"), 3));
            Assert.Equal(4, requests);
            // A count of 0 makes no request at all and returns false.
            Assert.False(FTPControl.Download(url + "file", file, 0));
            Assert.Equal(4, requests);
        }

        [Fact]
        public void HttpDownloadResumesWithARangeRequest()
        {
            string file = Path.Combine(dir, "part.bin");
            // A 1000-byte partial file must make Download ask for the rest with a Range header.
            File.WriteAllBytes(file, Body.Take(1000).ToArray());
            Assert.True(FTPControl.Download(url + "file", file));
            Assert.Equal("bytes=1000-", lastRange);
            Assert.Equal(Body, File.ReadAllBytes(file));

            string fresh = Path.Combine(dir, "fresh.bin");
            Assert.True(FTPControl.Download(url + "file", fresh));
            // A fresh target path must produce a plain GET with no Range header.
            Assert.Null(lastRange);
            Assert.Equal(Body, File.ReadAllBytes(fresh));

            Assert.False(FTPControl.Download(url + "missing", Path.Combine(dir, "none.bin")));
            // A failed download must not leave an empty target file behind.
            Assert.False(File.Exists(Path.Combine(dir, "none.bin")));
        }

        [Fact]
        public void HttpDownloadCutByAResetFailsAndLeavesTheFileFree()
        {
            // A server that promises 5000 bytes, sends 1000 and resets the connection.
            TcpListener raw = new TcpListener(IPAddress.Loopback, 0);
            raw.Start();
            new Thread(() =>
            {
                using (Socket c = raw.AcceptSocket())
                {
                    // Reads the request before replying, so the client is not cut off while still
                    // sending.
                    c.Receive(new byte[4096]);
                    c.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5000\r\n\r\n" + new string('a', 1000)));
                    // Gives the client time to receive the partial body before the reset.
                    Thread.Sleep(200);
                    // Zero linger makes the socket's disposal send a reset instead of a normal
                    // close.
                    c.LingerState = new LingerOption(true, 0);
                }
            }) { IsBackground = true }.Start();
            string file = Path.Combine(dir, "cut.bin");
            // 1000 of the promised 5000 bytes followed by a reset must count as failure.
            Assert.False(FTPControl.Download("http://127.0.0.1:" + ((IPEndPoint)raw.LocalEndpoint).Port + "/file", file));
            raw.Stop();
            // Nothing holds the file open any more: it opens unshared.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void RawRequestReturnsTheWholeReplyOrNull()
        {
            TcpListener raw = new TcpListener(IPAddress.Loopback, 0);
            raw.Start();
            int port = ((IPEndPoint)raw.LocalEndpoint).Port;
            Thread t = new Thread(() =>
            {
                using (TcpClient c = raw.AcceptTcpClient())
                {
                    NetworkStream s = c.GetStream();
                    byte[] buf = new byte[64];
                    int n = s.Read(buf, 0, buf.Length);
                    // The reply echoes the request and adds 600 bytes, more than one small read,
                    // so it shows the whole reply is gathered.
                    byte[] reply = Encoding.ASCII.GetBytes("GOT " + Encoding.ASCII.GetString(buf, 0, n) + new string('x', 600));
                    s.Write(reply, 0, reply.Length);
                }
            }) { IsBackground = true };
            t.Start();
            byte[] got = FTPControl.Download("127.0.0.1", "/", "LIST\r\n", port);
            raw.Stop();
            Assert.Equal("GOT LIST\r\n" + new string('x', 600), Encoding.ASCII.GetString(got));
            // With the listener stopped the connection is refused, and Download returns null.
            Assert.Null(FTPControl.Download("127.0.0.1", "/", "LIST\r\n", port));
        }
    }

    public class UDPControlTests
    {
        [Fact]
        public void SendsAndReceivesOneMulticastDatagram()
        {
            // A random port in 40000 to 59999 inside the local-scope 239.255 multicast range keeps
            // parallel runs apart.
            UDPControl udp = new UDPControl("239.255.42.99", 40000 + new Random().Next(20000));
            byte[] got = null;
            Thread listener = new Thread(() => got = udp.UDPMulticastListen()) { IsBackground = true };
            listener.Start();
            // The listener joins the group on its own thread; send until it has one.
            for (int i = 0; i < 50 && got == null; i++)
            {
                Assert.True(udp.UDPMulticastSend(Encoding.ASCII.GetBytes("hello group")));
                // Waits up to 100 ms per send, so the loop gives up after about five seconds.
                listener.Join(100);
            }
            // Mapping a missing datagram to null makes a timeout fail as a mismatch instead of a
            // null reference.
            Assert.Equal("hello group", got == null ? null : Encoding.ASCII.GetString(got));
        }
    }
}
