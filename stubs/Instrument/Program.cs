// Instrument stand-in: a console program that plays one instrument on the far end of a link, for
// the library's tests and example. No instrument can be had here.
//
//   Instrument.exe <model> --serial <NAME> --store <folder>
//       starts a socat pseudo-terminal pair in the working folder: NAME is the end the library
//       opens (Mono opens "COM1" relative to the working folder), NAME.instrument the end served
//       here. The process that opens NAME needs stubs/NullModem/bin/libptyioctl.so preloaded.
//   Instrument.exe <model> --tcp <port> --store <folder>
//       listens on 127.0.0.1:<port>, the endpoint the WinUSB stand-in connects to. Each write
//       of the library arrives there as one transfer, its length first.
//
// <model> is one of the personalities in Gauge.cs. The store folder holds the instrument's files,
// one file each, as its records. "READY" is printed once the link is up. With --watch-stdin 1 the
// program ends when its standard input closes (a test's handle on it).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instrument
{
	class Program
	{
		static int Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			for (int i = 1; i + 1 < args.Length; i += 2)
				options[args[i]] = args[i + 1];
			if (args.Length == 0 || !options.ContainsKey("--store"))
			{
				Console.Error.WriteLine("usage: Instrument.exe <model> (--serial NAME | --tcp PORT) --store FOLDER");
				return 2;
			}
			Gauge gauge = Gauge.Create(args[0], options["--store"]);
			if (options.ContainsKey("--watch-stdin"))
				new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
			if (options.ContainsKey("--serial"))
				ServeSerial(gauge, options["--serial"]);
			else
				ServeTcp(gauge, int.Parse(options["--tcp"]));
			return 0;
		}

		static void ServeSerial(Gauge gauge, string name)
		{
			string far = name + ".instrument";
			File.Delete(name);
			File.Delete(far);
			Process socat = Process.Start(new ProcessStartInfo("socat",
				"pty,raw,echo=0,link=" + name + " pty,raw,echo=0,link=" + far) { UseShellExecute = false });
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { socat.Kill(); } catch { } };
			// Ended by a signal, the pair goes with it.
			new Thread(() =>
			{
				Mono.Unix.UnixSignal.WaitAny(new[] { new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM), new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGINT) });
				Environment.Exit(0);
			}) { IsBackground = true }.Start();
			for (int i = 0; i < 100 && !(File.Exists(name) && File.Exists(far)); i++)
				Thread.Sleep(50);
			using (FileStream stream = new FileStream(far, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
			{
				Console.WriteLine("READY");
				new Link(stream).Serve(gauge);
			}
		}

		static void ServeTcp(Gauge gauge, int port)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("READY");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				client.NoDelay = true;
				new Thread(() => { using (client) new Link(client.GetStream(), true).Serve(gauge); }) { IsBackground = true }.Start();
			}
		}
	}

	/// <summary>
	/// Cuts what arrives into commands: a line ended by CR LF; a framed request, from its name to
	/// the ETX after its STX; or, for commands sent with no terminator, whatever came before a
	/// pause. While the gauge collects an upload, lines go to it, and the upload ends at a pause.
	/// A binary monitor frame (LOAD, READ, DUMP, WRIT and a 4-byte address) ends with its USB
	/// transfer, or on a serial link at a pause.
	/// </summary>
	class Link
	{
		const int BareCommandPause = 200, FramePause = 30;
		const int UploadEndPause = 1000, UploadStartPause = 30000;

		readonly Stream m_stream;
		readonly bool m_transfers;
		readonly Queue<byte> m_input = new Queue<byte>();
		readonly List<byte> m_pending = new List<byte>();
		// Where each transfer ends, and how many bytes have come in and gone to m_pending, all
		// counted from the start of the link.
		readonly Queue<long> m_transferEnds = new Queue<long>();
		long m_received, m_moved;
		bool m_open = true;

		public Link(Stream stream, bool transfers = false)
		{
			m_stream = stream;
			m_transfers = transfers;
		}

		public void Send(byte[] data)
		{
			lock (m_stream)
			{
				m_stream.Write(data, 0, data.Length);
				m_stream.Flush();
			}
		}

		public void Send(string text)
		{
			Send(Encoding.GetEncoding(28591).GetBytes(text));
		}

		/// <summary>
		/// The next transfer, or what has arrived on a link without transfers; null at the end.
		/// </summary>
		byte[] Next()
		{
			if (!m_transfers)
			{
				byte[] buffer = new byte[65536];
				int n = m_stream.Read(buffer, 0, buffer.Length);
				Array.Resize(ref buffer, n);
				return n > 0 ? buffer : null;
			}
			byte[] length = Exactly(4);
			return length == null ? null : Exactly(length[0] << 24 | length[1] << 16 | length[2] << 8 | length[3]);
		}

		byte[] Exactly(int count)
		{
			byte[] data = new byte[count];
			for (int n = 0, read; n < count; n += read)
				if ((read = m_stream.Read(data, n, count - n)) == 0)
					return null;
			return data;
		}

		void Read()
		{
			try
			{
				byte[] data;
				while ((data = Next()) != null)
					lock (m_input)
					{
						foreach (byte b in data)
							m_input.Enqueue(b);
						m_received += data.Length;
						if (m_transfers)
							m_transferEnds.Enqueue(m_received);
						Monitor.Pulse(m_input);
					}
			}
			catch (IOException) { }
			lock (m_input)
			{
				m_open = false;
				Monitor.Pulse(m_input);
			}
		}

		public void Serve(Gauge gauge)
		{
			Thread reader = new Thread(Read) { IsBackground = true };
			reader.Start();
			DateTime lastByte = DateTime.Now;
			while (true)
			{
				lock (m_input)
				{
					if (m_input.Count == 0 && m_open)
						Monitor.Wait(m_input, 50);
					if (m_input.Count == 0 && !m_open)
						return;
					if (m_input.Count > 0)
						lastByte = DateTime.Now;
					m_moved += m_input.Count;
					while (m_input.Count > 0)
						m_pending.Add(m_input.Dequeue());
				}
				double idle = (DateTime.Now - lastByte).TotalMilliseconds;
				lock (gauge)
				{
					while (TakeCommand(gauge, idle))
					{
					}
					if (gauge.Uploading && m_pending.Count == 0 && (gauge.UploadLines > 0 ? idle > UploadEndPause : idle > UploadStartPause))
						gauge.EndUpload(this);
				}
			}
		}

		/// <summary>
		/// How many of the pending bytes belong to the transfer they start with; 0 while it has not
		/// all arrived.
		/// </summary>
		int TransferLength()
		{
			long start = m_moved - m_pending.Count;
			lock (m_input)
			{
				while (m_transferEnds.Count > 0 && m_transferEnds.Peek() <= start)
					m_transferEnds.Dequeue();
				long end = m_transferEnds.Count > 0 ? m_transferEnds.Peek() : start;
				return end <= m_moved ? (int)(end - start) : 0;
			}
		}

		bool TakeCommand(Gauge gauge, double idle)
		{
			string text = Encoding.GetEncoding(28591).GetString(m_pending.ToArray());
			int lineEnd = text.IndexOf("\r\n");
			if (gauge.Uploading)
			{
				if (lineEnd < 0)
					return false;
				gauge.UploadLine(text.Substring(0, lineEnd), this);
				m_pending.RemoveRange(0, lineEnd + 2);
				return true;
			}
			int skip = 0;
			while (skip < text.Length && (text[skip] == '\r' || text[skip] == '\n' || text[skip] == '\0'))
				skip++;
			if (skip > 0)
			{
				m_pending.RemoveRange(0, skip);
				return true;
			}
			if (text.Length == 0)
				return false;
			if (text.Length >= 8 && Gauge.MonitorWords.Contains(text.Substring(0, 4)))
			{
				int length = m_transfers ? TransferLength() : idle > FramePause ? m_pending.Count : 0;
				if (length == 0)
					return false;
				byte[] frame = m_pending.GetRange(0, length).ToArray();
				m_pending.RemoveRange(0, length);
				gauge.Monitor(frame, this);
				return true;
			}
			if (gauge.IsBulkCommand(text))
			{
				if (idle <= BareCommandPause)
					return false;
				m_pending.Clear();
				gauge.Command(text.TrimEnd('\r', '\n'), this);
				return true;
			}
			int stx = text.IndexOf('\x02');
			if (stx >= 0 && (lineEnd < 0 || stx < lineEnd))
			{
				int etx = text.IndexOf('\x03', stx);
				if (etx < 0)
					return false;
				m_pending.RemoveRange(0, etx + 1);
				gauge.Framed(text.Substring(0, stx).Trim(), text.Substring(stx + 1, etx - stx - 1), this);
				return true;
			}
			if (lineEnd >= 0)
			{
				m_pending.RemoveRange(0, lineEnd + 2);
				gauge.Command(text.Substring(0, lineEnd).Trim(), this);
				return true;
			}
			if (idle > BareCommandPause || gauge.IsBareCommand(text))
			{
				m_pending.Clear();
				gauge.Command(text.Trim(), this);
				return true;
			}
			return false;
		}
	}
}
