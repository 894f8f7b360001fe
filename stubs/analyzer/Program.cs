// Stand-in for a laboratory analyzer (a device): sends one driver's message to the program over TCP or, for ASTM, over a pseudo-terminal.
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Analyzer
{
	/// <summary>
	/// analyzer hl7|stxetx|eot|huma|mek MESSAGE HOST PORT   (TCP client, the program listens)
	/// analyzer astm MESSAGE                                (creates a pseudo-terminal and prints its path)
	/// MESSAGE is a file or the text itself; its lines (a real new line or the two characters \n)
	/// are the records, sent separated by CR. For astm, "-" sends nothing and only answers the program.
	/// </summary>
	public static class Program
	{
		const char STX = '\x02', ETX = '\x03', EOT = '\x04', ENQ = '\x05', ACK = '\x06', VT = '\x0B', FS = '\x1C', CR = '\r', LF = '\n';
		static readonly Encoding Latin = Encoding.Latin1;
		static readonly AutoResetEvent acked = new AutoResetEvent(false);

		public static int Main(string[] args)
		{
			if (args.Length < 2 || (args[0] != "astm" && args.Length < 4))
			{
				Console.Error.WriteLine("usage: analyzer hl7|stxetx|eot|huma|mek MESSAGE HOST PORT | analyzer astm MESSAGE");
				return 2;
			}
			string text = args[1] == "-" ? "" : File.Exists(args[1]) ? File.ReadAllText(args[1]) : args[1];
			string[] records = text.Replace("\\n", "\n").Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
			string body = string.Join(CR, records) + CR;
			switch (args[0])
			{
				case "hl7": return SendTcp(VT + body + FS + CR, args[2], int.Parse(args[3]), true);
				case "stxetx": return SendTcp(STX + body + ETX, args[2], int.Parse(args[3]), false);
				case "mek": return SendTcp(STX.ToString() + ACK + body + ETX, args[2], int.Parse(args[3]), false);
				case "eot": return SendTcp(body + EOT, args[2], int.Parse(args[3]), false);
				case "huma": return SendTcp(body, args[2], int.Parse(args[3]), false);
				case "astm": return Astm(text.Length == 0 ? new string[0] : records);
			}
			Console.Error.WriteLine("unknown message family " + args[0]);
			return 2;
		}

		static int SendTcp(string message, string host, int port, bool waitReply)
		{
			using (var client = new TcpClient(host, port))
			{
				var stream = client.GetStream();
				var bytes = Latin.GetBytes(message);
				stream.Write(bytes, 0, bytes.Length);
				Console.WriteLine("sent " + Show(message));
				if (waitReply)
				{
					stream.ReadTimeout = 5000;
					var buffer = new byte[4096];
					int read = stream.Read(buffer, 0, buffer.Length);
					Console.WriteLine("reply " + Show(Latin.GetString(buffer, 0, read)));
				}
				Thread.Sleep(500);
			}
			return 0;
		}

		/// <summary>
		/// ASTM E1381 over a pseudo-terminal: sends the records as one session (ENQ, numbered frames
		/// with checksum, EOT), each step waiting for the program's ACK, then answers the program's own
		/// sessions (ACK to ENQ and to each frame) until Enter.
		/// </summary>
		static int Astm(string[] records)
		{
			if (openpty(out int master, out int slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
			{
				Console.Error.WriteLine("openpty failed");
				return 1;
			}
			var termios = new byte[256];
			tcgetattr(slave, termios);
			cfmakeraw(termios);
			tcsetattr(slave, 0, termios);
			Console.WriteLine(Marshal.PtrToStringAnsi(ptsname(master)));
			Console.WriteLine("Set the instrument's port to this path, enable it, then press Enter.");
			Console.ReadLine();
			new Thread(() => Answer(master)) { IsBackground = true }.Start();

			if (records.Length > 0)
			{
				Write(master, ENQ.ToString());
				for (int i = 0; i < records.Length && acked.WaitOne(15000); i++)
				{
					string frame = (i + 1) % 8 + records[i] + CR + ETX;
					int sum = 0;
					foreach (char c in frame) sum += (byte)c;
					Write(master, STX + frame + (sum & 0xFF).ToString("X2") + CR + LF);
				}
				if (acked.WaitOne(15000))
					Console.WriteLine("results sent");
				Write(master, EOT.ToString());
			}
			Console.WriteLine("Answering the program; press Enter to stop.");
			Console.ReadLine();
			return 0;
		}

		static void Answer(int master)
		{
			var buffer = new byte[4096];
			var frame = new StringBuilder();
			int read;
			while ((read = (int)libc_read(master, buffer, buffer.Length)) > 0)
			{
				foreach (char c in Latin.GetString(buffer, 0, read))
				{
					if (frame.Length == 0 && c == ACK) acked.Set();
					else if (frame.Length == 0 && c == ENQ) Write(master, ACK.ToString());
					else if (frame.Length == 0 && c == EOT) Console.WriteLine("received EOT");
					else if (frame.Length > 0 || c == STX)
					{
						frame.Append(c);
						if (c == LF)
						{
							Console.WriteLine("received " + Show(frame.ToString()));
							frame.Clear();
							Write(master, ACK.ToString());
						}
					}
				}
			}
		}

		static void Write(int fd, string s)
		{
			var bytes = Latin.GetBytes(s);
			libc_write(fd, bytes, bytes.Length);
		}

		static string Show(string s)
		{
			var sb = new StringBuilder();
			foreach (char c in s) sb.Append(c < ' ' ? "<" + (int)c + ">" : c.ToString());
			return sb.ToString();
		}

		[DllImport("libc")] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
		[DllImport("libc")] static extern IntPtr ptsname(int fd);
		[DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
		[DllImport("libc")] static extern void cfmakeraw(byte[] termios);
		[DllImport("libc", EntryPoint = "read")] static extern nint libc_read(int fd, byte[] buffer, nint count);
		[DllImport("libc", EntryPoint = "write")] static extern nint libc_write(int fd, byte[] buffer, nint count);
	}
}
