// Stand-in for the meeting program's update server and for the updater it publishes.
//   mono UpdateStub.exe serve <version> [url]
// serves, on url (default: the update.url setting, on 127.0.0.1), <url>version.txt holding
// <version> and <url><update.file> holding this program itself, as common.UpdateSystem fetches
// them; each request is logged on standard output. Started any other way (as the downloaded
// updater is: no arguments) it installs nothing: it appends one line, its path and arguments
// separated by tabs, to the file UPDATE_STUB_RECORD (default $TMPDIR/update-stub-record.txt)
// and exits 0.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UpdateStub {
	public class Server {
		readonly HttpListener listener = new HttpListener();
		readonly string version, file;
		public readonly string Url;
		readonly byte[] updater;

		public Server(string version, string url) {
			this.version = version;
			file = ConfigurationManager.AppSettings["update.file"] ?? "InsideMeetingUpdate.exe";
			updater = File.ReadAllBytes(typeof(Server).Assembly.Location);
			Url = url ?? ConfigurationManager.AppSettings["update.url"];
			listener.Prefixes.Add(Url);
		}

		public void Start() {
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop() {
			listener.Close();
		}

		void Serve() {
			try {
				while(true) {
					HttpListenerContext context = listener.GetContext();
					string name = Path.GetFileName(context.Request.Url.AbsolutePath);
					byte[] body = name == "version.txt" ? Encoding.ASCII.GetBytes(version + "\r\n") : name == file ? updater : null;
					Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, body == null ? 404 : 200);
					if(body == null) {
						context.Response.StatusCode = 404;
					} else {
						context.Response.ContentLength64 = body.Length;
						context.Response.OutputStream.Write(body, 0, body.Length);
					}
					context.Response.Close();
				}
			} catch(Exception) {
				// The listener was closed.
			}
		}

		static int Main(string[] args) {
			if(args.Length >= 2 && args[0] == "serve") {
				new Version(args[1]); // a version UpdateSystem can compare, else it stops here
				Server server = new Server(args[1], args.Length > 2 ? args[2] : null);
				server.Start();
				Console.WriteLine("update server stand-in publishing version {0} at {1}", args[1], server.Url);
				Thread.Sleep(Timeout.Infinite);
			}
			string record = Environment.GetEnvironmentVariable("UPDATE_STUB_RECORD");
			if(string.IsNullOrEmpty(record)) {
				record = Path.Combine(Path.GetTempPath(), "update-stub-record.txt");
			}
			File.AppendAllText(record, typeof(Server).Assembly.Location + (args.Length > 0 ? "\t" + string.Join("\t", args) : "") + "\n");
			return 0;
		}
	}
}
