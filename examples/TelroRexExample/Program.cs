// Example for the TelroRex library: draws a picture and saves it as JPEG, writes a rotated log,
// downloads from a server it starts on 127.0.0.1 (then resumes a cut file), sends itself a
// multicast datagram and encrypts a string. Run with MONO_IOMAP=all (the log joins names with '\').
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using TelroRex.GraphicsControl;
using TelroRex.LogControl;
using TelroRex.NetwotkControl;
using SC = TelroRex.StringControl.StringControl;

namespace TelroRexExample
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			string dir = Directory.CreateDirectory(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "TelroRexExample")).FullName;

			// A picture scaled onto a canvas, saved as BMP, then re-encoded as JPEG at quality 60.
			string bmp = Path.Combine(dir, "picture.bmp");
			using (Bitmap src = new Bitmap(40, 20))
			using (Bitmap canvas = new Bitmap(160, 80))
			using (Graphics g = Graphics.FromImage(canvas))
			{
				using (Graphics s = Graphics.FromImage(src)) { s.Clear(Color.Orange); s.FillEllipse(Brushes.Navy, 10, 2, 20, 16); }
				GraphicControl.DrawZoomingImage(g, src, 4f, 4f, System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor);
				canvas.Save(bmp, System.Drawing.Imaging.ImageFormat.Bmp);
			}
			GraphicControl.SaveImage(bmp, 60);
			Console.WriteLine("90 degrees = " + GraphicControl.GetRadian(90) + " rad; JPEG: " + new FileInfo(Path.ChangeExtension(bmp, ".jpg")).Length + " bytes");

			// A log that rotates into example01.log and example02.log at 200 bytes.
			LogControl log = new LogControl(dir, "example", 200, 2);
			for (int i = 1; i <= 12; i++) log.write(i % 3, "line " + i);
			Console.WriteLine("logs: " + string.Join(", ", Array.ConvertAll(Directory.GetFiles(dir, "example*.log"), Path.GetFileName)));

			// Downloads from a tiny server on 127.0.0.1; the second resumes a cut copy with Range.
			byte[] body = Encoding.ASCII.GetBytes(new string('*', 3000));
			HttpListener http = new HttpListener();
			http.Prefixes.Add("http://127.0.0.1:18089/");
			http.Start();
			new Thread(() => { while (http.IsListening) try {
				HttpListenerContext c = http.GetContext();
				string range = c.Request.Headers["Range"];
				int from = range == null ? 0 : int.Parse(range.Substring(6).TrimEnd('-'));
				if (range != null) { c.Response.StatusCode = 206; c.Response.AddHeader("Content-Range", "bytes " + from + "-" + (body.Length - 1) + "/" + body.Length); }
				c.Response.OutputStream.Write(body, from, body.Length - from);
				c.Response.Close();
			} catch (Exception) { } }) { IsBackground = true }.Start();
			string got = Path.Combine(dir, "download.bin"), cut = Path.Combine(dir, "resumed.bin");
			File.WriteAllBytes(cut, Encoding.ASCII.GetBytes(new string('*', 1000)));
			Console.WriteLine("download: " + FTPControl.Download("http://127.0.0.1:18089/file", got, 3) + ", " + new FileInfo(got).Length + " bytes");
			Console.WriteLine("resume from 1000: " + FTPControl.Download("http://127.0.0.1:18089/file", cut) + ", same as the server's: " + (File.ReadAllText(cut) == Encoding.ASCII.GetString(body)));
			http.Close();

			// One multicast datagram to this machine's own listener.
			UDPControl udp = new UDPControl("239.255.42.98", 18090);
			byte[] heard = null;
			Thread listen = new Thread(() => heard = udp.UDPMulticastListen()) { IsBackground = true };
			listen.Start();
			for (int i = 0; i < 20 && heard == null; i++) { udp.UDPMulticastSend(Encoding.ASCII.GetBytes("hello meeting")); listen.Join(100); }
			Console.WriteLine("multicast heard: " + (heard == null ? "(nothing)" : Encoding.ASCII.GetString(heard)));

			string sealedText = SC.EncryptString("議事録", "key");
			Console.WriteLine("DES: " + sealedText + " -> " + SC.DecryptString(sealedText, "key"));
		}
	}
}
