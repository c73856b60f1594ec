// The call-client stand-in: stands in for the desktop call client of every user on this machine.
// Each running program attaches to it through the user32 stand-in (stubs/win32/user32.c) over TCP
// on 127.0.0.1 as one user, sends the client's text commands and receives its notifications.
// Calls between attached users are placed and ended from outside ("call alice bob", "hangup 1")
// on standard input or on a TCP connection whose first line is not HELLO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CallClientStub {
	public class Server {
		/// <summary>
		/// Every GET of a name ending in VERSION answers with this fixed string, whatever version a
		/// real call client would report.
		/// </summary>
		public const string Version = "1.0.0.0";

		/// <summary>One attached program: the connection of a user.</summary>
		class Client {
			public string User;
			public TcpClient Tcp;
			public Stream Net;
			public bool Replaced;
			public HashSet<string> Apps = new HashSet<string>();

			public void Send(string line) {
				byte[] data = Encoding.UTF8.GetBytes(Escape(line) + "\n");
				try {
					lock(this) { Net.Write(data, 0, data.Length); }
				} catch(Exception) {
				}
			}
		}

		class Call {
			public int Id;
			public string A, B;
			public bool Finished;
			public DateTime Started = DateTime.Now;
			public string Partner(string user) { return user == A ? B : A; }
		}

		/// <summary>An application stream between two users, numbered the same on both sides.</summary>
		class AppStream {
			public int Id;
			public string App, A, B;
			public Queue<string> ToA = new Queue<string>(), ToB = new Queue<string>();
			public string Peer(string user) { return user == A ? B : A; }
			public Queue<string> Inbox(string user) { return user == A ? ToA : ToB; }
		}

		readonly object sync = new object();
		readonly Dictionary<string, Client> users = new Dictionary<string, Client>();
		readonly Dictionary<string, string> settings = new Dictionary<string, string>();
		readonly Dictionary<string, string> windowState = new Dictionary<string, string>();
		readonly List<Call> calls = new List<Call>();
		readonly List<AppStream> streams = new List<AppStream>();
		int nextCall = 1, nextStream = 1;
		TcpListener listener;
		Timer durationTimer;

		public TextWriter Log = Console.Out;
		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		/// <summary>Listens on 127.0.0.1:port (0 picks a free port, see Port).</summary>
		public void Start(int port) {
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
			durationTimer = new Timer(_ => Tick(), null, 1000, 1000);
		}

		public void Stop() {
			durationTimer.Dispose();
			listener.Stop();
			lock(sync) {
				foreach(Client c in users.Values.ToList()) c.Tcp.Close();
			}
		}

		void AcceptLoop() {
			try {
				while(true) {
					TcpClient tcp = listener.AcceptTcpClient();
					new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
				}
			} catch(Exception) {
			}
		}

		void Serve(TcpClient tcp) {
			Client me = null;
			try {
				Stream net = tcp.GetStream(), input = new BufferedStream(net);
				net.WriteTimeout = 5000;
				string line;
				while((line = ReadLine(input)) != null) {
					if(me == null && line.StartsWith("HELLO ")) {
						me = Attach(line.Substring(6).Trim(), tcp, net);
						if(me == null) break;
					} else if(me != null) {
						lock(sync) { Command(me, line.Trim()); }
					} else {
						byte[] answer = Encoding.UTF8.GetBytes(Execute(line) + "\n");
						net.Write(answer, 0, answer.Length);
					}
				}
			} catch(Exception) {
			}
			tcp.Close();
			if(me != null) Detach(me);
		}

		Client Attach(string user, TcpClient tcp, Stream net) {
			Client me = new Client { User = user, Tcp = tcp, Net = net };
			if(user.Length == 0 || user.Contains(" ") || user.Contains(":")) {
				me.Send("ATTACH 2");
				return null;
			}
			lock(sync) {
				Client old;
				if(users.TryGetValue(user, out old)) {
					// The same user attaching again (a reconnect) keeps its calls.
					old.Replaced = true;
					DropStreams(old);
					old.Tcp.Close();
				}
				users[user] = me;
				me.Send("ATTACH 0");
			}
			Log.WriteLine("{0} attached", user);
			return me;
		}

		void Detach(Client me) {
			lock(sync) {
				if(me.Replaced) return;
				users.Remove(me.User);
				DropStreams(me);
				foreach(Call call in calls.Where(c => !c.Finished && (c.A == me.User || c.B == me.User)).ToList()) {
					EndCall(call);
				}
			}
			Log.WriteLine("{0} left", me.User);
		}

		void DropStreams(Client me) {
			foreach(AppStream s in streams.Where(s => s.A == me.User || s.B == me.User).ToList()) {
				streams.Remove(s);
				SendStreams(s.Peer(me.User), s.App);
			}
		}

		void Notify(string user, string line) {
			Client c;
			if(users.TryGetValue(user, out c)) c.Send(line);
		}

		void Tick() {
			lock(sync) {
				foreach(Call call in calls.Where(c => !c.Finished)) {
					string line = "CALL " + call.Id + " DURATION " + (int)(DateTime.Now - call.Started).TotalSeconds;
					Notify(call.A, line);
					Notify(call.B, line);
				}
			}
		}

		void EndCall(Call call) {
			call.Finished = true;
			Notify(call.A, "CALL " + call.Id + " STATUS FINISHED");
			Notify(call.B, "CALL " + call.Id + " STATUS FINISHED");
			Log.WriteLine("call {0} between {1} and {2} finished", call.Id, call.A, call.B);
		}

		void SendStreams(string user, string app) {
			Client c;
			if(!users.TryGetValue(user, out c) || !c.Apps.Contains(app)) return;
			StringBuilder sb = new StringBuilder("APPLICATION " + app + " STREAMS");
			foreach(AppStream s in streams.Where(s => s.App == app && (s.A == user || s.B == user))) {
				sb.Append(" " + s.Peer(user) + ":" + s.Id);
			}
			c.Send(sb.ToString());
		}

		/// <summary>A control line: call, hangup, users, calls.</summary>
		public string Execute(string line) {
			string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if(w.Length == 0) return "";
			lock(sync) {
				switch(w[0].ToLowerInvariant()) {
					case "call": {
						if(w.Length != 3 || w[1] == w[2]) return "usage: call USER1 USER2";
						foreach(string u in new[] { w[1], w[2] }) {
							if(!users.ContainsKey(u)) return "error: " + u + " is not attached";
						}
						Call call = new Call { Id = nextCall++, A = w[1], B = w[2] };
						calls.Add(call);
						Notify(call.A, "CALL " + call.Id + " STATUS INPROGRESS");
						Notify(call.B, "CALL " + call.Id + " STATUS INPROGRESS");
						return "call " + call.Id + " in progress between " + call.A + " and " + call.B;
					}
					case "hangup": {
						Call call = w.Length == 2 ? calls.FirstOrDefault(c => c.Id.ToString() == w[1] && !c.Finished) : null;
						if(call == null) return "usage: hangup CALL (a call in progress)";
						EndCall(call);
						return "call " + call.Id + " finished";
					}
					case "users":
						return string.Join(Environment.NewLine, users.Values.Select(c => (c.User + " " + State(c.User) + " " + string.Join(",", c.Apps)).Trim())) + Environment.NewLine;
					case "calls":
						return string.Join(Environment.NewLine, calls.Where(c => !c.Finished).Select(c => c.Id + " " + c.A + " " + c.B));
					default:
						return "commands: call USER1 USER2 | hangup CALL | users | calls";
				}
			}
		}

		string State(string user) {
			string s;
			return windowState.TryGetValue(user, out s) ? s : "NORMAL";
		}

		/// <summary>One command text of the client API from user me; the answer goes back to me.</summary>
		void Command(Client me, string text) {
			string[] w = text.Split(' ');
			string verb = w[0] + (w.Length > 1 ? " " + w[1] : "");
			string user = me.User;

			if(text == "FOCUS" || text == "MINIMIZE") {
				windowState[user] = text == "FOCUS" ? "FOCUSED" : "MINIMIZED";
				Log.WriteLine("{0}: call client window {1}", user, windowState[user].ToLowerInvariant());
				me.Send(text);
			} else if(verb == "SEARCH ACTIVECALLS") {
				me.Send(("CALLS " + string.Join(", ", calls.Where(c => !c.Finished && (c.A == user || c.B == user)).Select(c => c.Id))).Trim());
			} else if(verb == "GET CURRENTUSERHANDLE") {
				// The handle returned is only the name this connection gave in its HELLO line, not
				// an account signed in to a call client.
				me.Send("CURRENTUSERHANDLE " + user);
			} else if(w[0] == "GET" && w.Length == 2 && w[1].EndsWith("VERSION")) {
				me.Send(w[1] + " " + Version);
			} else if(w[0] == "GET" && w.Length == 2 && (w[1] == "AUDIO_IN" || w[1] == "AUDIO_OUT")) {
				string value;
				settings.TryGetValue(user + "/" + w[1], out value);
				me.Send((w[1] + " " + value).Trim());
			} else if(w[0] == "SET" && w.Length >= 2 && (w[1] == "AUDIO_IN" || w[1] == "AUDIO_OUT")) {
				settings[user + "/" + w[1]] = string.Join(" ", w.Skip(2)).Trim();
				me.Send((w[1] + " " + settings[user + "/" + w[1]]).Trim());
			} else if(verb == "GET CALL" && w.Length == 4) {
				Call call = calls.FirstOrDefault(c => c.Id.ToString() == w[2] && (c.A == user || c.B == user));
				if(call == null) {
					me.Send("ERROR 11 Invalid call id");
				} else if(w[3] == "PARTNER_HANDLE") {
					me.Send("CALL " + call.Id + " PARTNER_HANDLE " + call.Partner(user));
				} else if(w[3] == "STATUS") {
					me.Send("CALL " + call.Id + " STATUS " + (call.Finished ? "FINISHED" : "INPROGRESS"));
				} else {
					me.Send("ERROR 7 Invalid property " + w[3]);
				}
			} else if(verb == "ALTER CALL" && w.Length == 4 && w[3] == "HANGUP") {
				Call call = calls.FirstOrDefault(c => c.Id.ToString() == w[2] && (c.A == user || c.B == user));
				if(call == null) {
					me.Send("ERROR 11 Invalid call id");
				} else {
					me.Send(text);
					if(call.Finished) me.Send("CALL " + call.Id + " STATUS FINISHED");
					else EndCall(call);
				}
			} else if((verb == "CREATE APPLICATION" || verb == "DELETE APPLICATION") && w.Length == 3) {
				if(w[0] == "CREATE") {
					me.Apps.Add(w[2]);
				} else if(me.Apps.Remove(w[2])) {
					foreach(AppStream s in streams.Where(s => s.App == w[2] && (s.A == user || s.B == user)).ToList()) {
						streams.Remove(s);
						SendStreams(s.Peer(user), s.App);
					}
				} else {
					me.Send("ERROR 541 Unknown application " + w[2]);
					return;
				}
				me.Send(text);
			} else if(verb == "GET APPLICATION" && w.Length == 4 && w[3] == "STREAMS" && me.Apps.Contains(w[2])) {
				SendStreams(user, w[2]);
			} else if(verb == "ALTER APPLICATION" && w.Length >= 5 && me.Apps.Contains(w[2])) {
				Application(me, w, text);
			} else if(verb == "ALTER APPLICATION" || verb == "GET APPLICATION") {
				me.Send("ERROR 541 Unknown application " + (w.Length > 2 ? w[2] : ""));
			} else {
				me.Send("ERROR 2 Unknown command");
			}
		}

		/// <summary>ALTER APPLICATION app CONNECT user | DATAGRAM / WRITE / READ / DISCONNECT user:stream</summary>
		void Application(Client me, string[] w, string text) {
			string app = w[2], op = w[3], user = me.User;
			if(op == "CONNECT") {
				Client peer;
				if(!users.TryGetValue(w[4], out peer) || !peer.Apps.Contains(app) || w[4] == user) {
					me.Send("ERROR 541 CONNECT: " + w[4] + " has no application " + app);
					return;
				}
				if(!streams.Any(s => s.App == app && ((s.A == user && s.B == w[4]) || (s.A == w[4] && s.B == user)))) {
					streams.Add(new AppStream { Id = nextStream++, App = app, A = user, B = w[4] });
				}
				SendStreams(user, app);
				SendStreams(w[4], app);
				return;
			}
			string[] target = w[4].Split(':', '=');
			AppStream stream = streams.FirstOrDefault(s => s.App == app && s.Id.ToString() == (target.Length > 1 ? target[1] : "")
														&& (s.A == user || s.B == user) && s.Peer(user) == target[0]);
			string payload = w.Length > 5 ? text.Substring(string.Join(" ", w.Take(5)).Length + 1) : "";
			if(op == "DISCONNECT") {
				me.Send(text);
				if(stream != null) {
					streams.Remove(stream);
					SendStreams(user, app);
					SendStreams(stream.Peer(user), app);
				}
			} else if(stream == null) {
				me.Send("ERROR 541 " + op + ": no stream " + w[4]);
			} else if(op == "DATAGRAM" && payload.Length > 0) {
				me.Send("ALTER APPLICATION " + app + " DATAGRAM " + w[4]);
				Notify(stream.Peer(user), "APPLICATION " + app + " DATAGRAM " + user + ":" + stream.Id + " " + payload);
			} else if(op == "WRITE" && payload.Length > 0) {
				me.Send("ALTER APPLICATION " + app + " WRITE " + w[4]);
				stream.Inbox(stream.Peer(user)).Enqueue(payload);
				Notify(stream.Peer(user), "APPLICATION " + app + " RECEIVED " + user + ":" + stream.Id + "=" + Encoding.UTF8.GetByteCount(payload));
			} else if(op == "READ" && stream.Inbox(user).Count > 0) {
				me.Send("ALTER APPLICATION " + app + " READ " + w[4] + " " + stream.Inbox(user).Dequeue());
			} else {
				me.Send("ERROR 541 " + op + ": nothing to do on " + w[4]);
			}
		}

		public static string Escape(string s) {
			return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		/// <summary>One line (UTF-8, escapes undone), null at the end of the stream.</summary>
		public static string ReadLine(Stream net) {
			List<byte> bytes = new List<byte>();
			bool esc = false;
			int b;
			while((b = net.ReadByte()) >= 0) {
				if(b == '\n' && !esc) return Encoding.UTF8.GetString(bytes.ToArray());
				if(esc) {
					bytes.Add((byte)(b == 'n' ? '\n' : b == 'r' ? '\r' : b));
					esc = false;
				} else if(b == '\\') {
					esc = true;
				} else {
					bytes.Add((byte)b);
				}
			}
			return null;
		}
	}
}
