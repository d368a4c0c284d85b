// Part of the instrument stand-in (stubs/Instrument): the thickness gauge personalities and the
// text protocol they answer. State is real: the files are those in the store folder, setups in
// its Setups subfolder; what is uploaded is stored, what is deleted is gone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Instrument
{
	class Gauge
	{
		public const string STX = "\x02", ETX = "\x03", CRLF = "\r\n", OK = "OK\r\n";
		const int SingleScreenSize = 76800;
		const int RecordCapacity = 20000, FileCapacity = 100;

		protected readonly string m_store;
		protected string m_model, m_version = "3.21", m_monitor = "1.05";
		protected string[] m_transducers = { "D790", "D791", "D797", "D798" };
		string m_inactive = "OFF";
		bool m_single;
		string m_upload;
		List<string> m_lines;

		public static readonly string[] MonitorWords = { "LOAD", "READ", "DUMP", "WRIT" };
		// The monitor's memory, by byte address (word address * 2).
		readonly Dictionary<long, byte> m_memory = new Dictionary<long, byte>();
		int m_screenWidth, m_screenHeight, m_screenBits;

		protected Gauge(string store, string model)
		{
			m_store = store;
			m_model = model;
			Directory.CreateDirectory(SetupFolder);
			Directory.CreateDirectory(LanguageFolder);
		}

		public static Gauge Create(string model, string store)
		{
			switch (model)
			{
				case "37DLP": return new Gauge(store, "37DL PLUS");
				case "38DLP": return new Gauge(store, "38DLP").ScreenSize(640, 480, 8);
				case "MG2": return new Gauge(store, "MG2").ScreenSize(96, 167, 1);
				case "EPOCH4": return new Epoch4(store);
				case "EPOCH600": return new Epoch600(store);
			}
			throw new ArgumentException("unknown model " + model);
		}

		string SetupFolder
		{
			get { return Path.Combine(m_store, "Setups"); }
		}

		string LanguageFolder
		{
			get { return Path.Combine(m_store, "Languages"); }
		}

		protected Gauge ScreenSize(int width, int height, int bits)
		{
			m_screenWidth = width;
			m_screenHeight = height;
			m_screenBits = bits;
			return this;
		}

		public virtual bool Uploading
		{
			get { return m_upload != null; }
		}

		/// <summary>
		/// A command that carries data with line ends in it and no terminator: it ends at a pause.
		/// </summary>
		public virtual bool IsBulkCommand(string text)
		{
			return false;
		}

		public virtual bool IsBareCommand(string text)
		{
			return text.EndsWith("WRITE=") || text.EndsWith("CREATE=") || (m_single && (text == "T" || text == "+"));
		}

		public static string Record(string text)
		{
			return text.PadRight(40) + CRLF;
		}

		/// <summary>
		/// The block check the instruments use: the sum of the first 40 characters of each record,
		/// kept to its low 13 bits.
		/// </summary>
		public static long Checksum(IEnumerable<string> records)
		{
			long sum = 0;
			foreach (string record in records)
				foreach (char c in record.PadRight(40).Substring(0, 40))
					sum += c;
			return sum & 0x1FFF;
		}

		/// <summary>
		/// A block: STX, a SOB record, the records, an EOB record with their checksum, ETX.
		/// </summary>
		public static string Block(string name, IEnumerable<string> records)
		{
			List<string> all = new List<string> { ("SOB" + name).PadRight(40) };
			all.AddRange(records.Select(r => r.PadRight(40)));
			StringBuilder sb = new StringBuilder(STX + CRLF);
			foreach (string record in all)
				sb.Append(record + CRLF);
			sb.Append(Record("EOB" + Checksum(all).ToString("0000")));
			return sb.Append(ETX + CRLF).ToString();
		}

		/// <summary>
		/// "" when every SOB..EOB block's checksum holds, else the first bad EOB record.
		/// </summary>
		public static string BadChecksum(IList<string> records)
		{
			List<string> block = null;
			foreach (string record in records)
			{
				if (record.StartsWith("SOB"))
					block = new List<string>();
				if (record.StartsWith("EOB") && block != null)
				{
					if (record.Substring(3).Trim() != Checksum(block).ToString("0000"))
						return record.Trim();
					block = null;
				}
				else if (block != null)
					block.Add(record);
			}
			return "";
		}

		static string FileName(IEnumerable<string> records)
		{
			string fna = records.FirstOrDefault(r => r.StartsWith("FNA"));
			return fna == null ? "" : fna.Substring(3).Trim().ToUpper();
		}

		string FilePath(string name)
		{
			return Path.Combine(m_store, name);
		}

		protected IEnumerable<string> Files()
		{
			return Directory.GetFiles(m_store).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal);
		}

		protected string[] ReadRecords(string name)
		{
			return File.ReadAllLines(FilePath(name)).Where(l => l != "").ToArray();
		}

		public virtual void Command(string command, Link link)
		{
			if (m_single)
			{
				if (command == "T")
				{
					byte[] screen = new byte[SingleScreenSize];
					for (int i = 0; i < screen.Length; i++)
						screen[i] = (byte)(i % 251);
					link.Send(screen);
				}
				else if (command == "+")
				{
					m_single = false;
					link.Send(OK);
				}
				return;
			}
			string name = command.Split('?', '=')[0];
			string key = command.Contains("?") ? name + "?" : command.StartsWith("INACTTIME=") ? "INACTTIME=" : command;
			switch (key)
			{
				case "GAGEINFO?":
				case "TYPE":
					link.Send(Block("GAGEINFO", new[] {
						("GI0" + m_model.PadRight(12) + m_version.PadRight(6) + m_monitor.PadRight(6)).PadRight(38) + "E" }) + OK);
					break;
				case "FTPINFO?":
					link.Send(Block("FTPINFO", FtpCapabilities().Select(c => ("FTP" + c).PadRight(35) + "01")) + OK);
					break;
				case "FILEDIR?":
					link.Send(Block("DIR", Files().Select(f => "FNA" + f)) + OK);
					break;
				case "FILEDIRFULL?":
					StringBuilder full = new StringBuilder();
					foreach (string f in Files())
					{
						string[] file = ReadRecords(f);
						full.Append("FNA" + f + CRLF);
						foreach (string tag in new[] { "FDE", "FLO" })
							full.Append(tag + (file.FirstOrDefault(r => r.StartsWith(tag)) ?? tag).Substring(3).Trim() + CRLF);
					}
					link.Send(full + OK);
					break;
				case "LANGUAGEFILEDIR?":
					link.Send(Block("LANGUAGE_DIR", Directory.GetFiles(LanguageFolder).OrderBy(n => n).Select(LanguageEntry)) + OK);
					break;
				case "LANGUAGEFILEREAD?":
					string language = Path.Combine(LanguageFolder, command.Substring(command.IndexOf('?') + 1).Trim().ToUpper());
					if (File.Exists(language))
						link.Send(string.Concat(File.ReadAllLines(language).Select(Record)) + OK);
					else
						link.Send("ER:FILE NOT FOUND" + CRLF);
					break;
				case "PRINTSCREEN=BMP":
					link.Send(Screen());
					break;
				case "MEMORY?":
					string[] files = Files().ToArray();
					int records = files.Sum(f => ReadRecords(f).Length);
					link.Send((RecordCapacity - records) + " " + (FileCapacity - files.Length) + " " + files.Length + CRLF + OK);
					break;
				case "VER?":
					link.Send(m_version + CRLF + OK);
					break;
				case "INACTTIME?":
					link.Send(m_inactive + CRLF + OK);
					break;
				case "INACTTIME=":
					m_inactive = command.Substring(command.IndexOf('=') + 1);
					link.Send(OK);
					break;
				case "XDCRLIST?":
					link.Send(Block("XDCR_LIST", m_transducers.Select(t => "XD0" + t)) + OK);
					break;
				case "APPSUDIR?":
				case "APPSULIST?":
					string[] setups = Directory.GetFiles(SetupFolder).Select(Path.GetFileName).OrderBy(n => n).ToArray();
					link.Send(Block("APP_DIR", setups.Select((s, i) => "AS0" + (i + 1).ToString("00") + s.PadRight(16))) + OK);
					break;
				case "PROTO=SINGLE":
					m_single = true;
					link.Send(OK);
					break;
				case "FILEWRITE=":
				case "FILECREATE=":
				case "APPSUWRITE=":
				case "LANGUAGEFILEWRITE=":
					m_upload = command;
					m_lines = new List<string>();
					break;
				default:
					link.Send("ER:UNKNOWN COMMAND" + CRLF);
					break;
			}
		}

		/// <summary>
		/// A language directory record: LFD, name (16), gauge series (6), then font (2), table
		/// version (2) and write flag (1) from the file's LAN record.
		/// </summary>
		string LanguageEntry(string path)
		{
			string lan = File.ReadAllLines(path).FirstOrDefault(r => r.StartsWith("LAN")) ?? "LAN";
			return "LFD" + Path.GetFileName(path).PadRight(16) + m_model.PadRight(6).Substring(0, 6) + lan.Substring(3).PadRight(5).Substring(0, 5);
		}

		/// <summary>
		/// The screen as a BMP file: the files' names written into it as bytes, so it follows the
		/// store.
		/// </summary>
		protected byte[] Screen()
		{
			int stride = (m_screenWidth * m_screenBits / 8 + 3) / 4 * 4;
			int colours = m_screenBits == 1 ? 2 : 256;
			int offset = 14 + 40 + colours * 4 + (m_screenBits == 8 ? 4 : 0);
			byte[] bmp = new byte[offset + stride * m_screenHeight];
			BinaryWriter w = new BinaryWriter(new MemoryStream(bmp));
			w.Write((byte)'B'); w.Write((byte)'M'); w.Write(bmp.Length); w.Write(0); w.Write(offset);
			w.Write(40); w.Write(m_screenWidth); w.Write(m_screenHeight); w.Write((short)1); w.Write((short)m_screenBits);
			w.Write(0); w.Write(stride * m_screenHeight); w.Write(2835); w.Write(2835); w.Write(colours); w.Write(0);
			for (int i = 0; i < colours; i++)
				w.Write(i * 255 / (colours - 1) * 0x010101);
			byte[] text = Encoding.ASCII.GetBytes(string.Join(" ", Files()));
			Array.Copy(text, 0, bmp, offset, Math.Min(text.Length, bmp.Length - offset));
			// Links with XON/XOFF flow control would take these bytes as XON and XOFF.
			for (int i = 0; i < bmp.Length; i++)
				if (bmp[i] == 0x11 || bmp[i] == 0x13)
					bmp[i]--;
			return bmp;
		}

		/// <summary>
		/// A monitor frame: the word, a 4-byte big-endian word address, then for LOAD and WRIT the
		/// data and for DUMP a 2-byte word count. Each is answered with a line naming its word.
		/// </summary>
		public void Monitor(byte[] frame, Link link)
		{
			string word = Encoding.ASCII.GetString(frame, 0, 4);
			long address = ((long)frame[4] << 24 | (long)frame[5] << 16 | (long)frame[6] << 8 | frame[7]) * 2;
			switch (word)
			{
				case "LOAD":
				case "WRIT":
					for (int i = 8; i < frame.Length; i++)
						m_memory[address + i - 8] = frame[i];
					link.Send(word + (frame.Length == 8 ? " END" : " OK") + CRLF);
					break;
				case "READ":
				case "DUMP":
					int words = word == "READ" ? 1 : frame.Length >= 10 ? frame[8] << 8 | frame[9] : 0;
					StringBuilder sb = new StringBuilder(word + " " + (address / 2).ToString("X8"));
					for (int i = 0; i < words; i++)
					{
						byte hi, lo;
						m_memory.TryGetValue(address + 2 * i, out hi);
						m_memory.TryGetValue(address + 2 * i + 1, out lo);
						sb.Append(" " + (hi << 8 | lo).ToString("X4"));
					}
					link.Send(sb + CRLF);
					break;
			}
		}

		protected virtual IEnumerable<string> FtpCapabilities()
		{
			return new[] { "FILEDIR", "FREAD", "FWRITE", "FCREATE", "FDELETE", "GAGEINFO", "MEMORY", "VER",
				"XDCRLIST", "APPSUDIR", "APPSULIST", "APPSUWRITE", "INACTTIME", "PROTO", "FILEDIRFULL",
				"LANGUAGEFILEDIR", "LANGUAGEFILEREAD", "LANGUAGEFILEWRITE", "PRINTSCREEN", "FNA", "FTY", "FDE",
				"FIN", "FLO", "FDP", "CO1", "CO2", "RO1", "RO2", "PO1", "PO2", "ID0", "TH0" };
		}

		/// <summary>
		/// A request framed by STX and ETX: its records are the lines between them.
		/// </summary>
		public virtual void Framed(string command, string body, Link link)
		{
			string[] records = body.Split(new[] { CRLF }, StringSplitOptions.RemoveEmptyEntries);
			string name = FileName(records);
			switch (command)
			{
				case "FILEREAD?":
					if (name == "" || !File.Exists(FilePath(name)))
						link.Send("ER:FILE NOT FOUND" + CRLF);
					else
					{
						StringBuilder sb = new StringBuilder(STX + CRLF);
						foreach (string record in ReadRecords(name))
							sb.Append(Record(record));
						link.Send(sb.Append(ETX + CRLF + OK).ToString());
					}
					break;
				case "FILEDELETE":
					if (name == "" && records.Length > 0)
						name = records[0].Trim().ToUpper();
					if (BadChecksum(records) != "")
						link.Send("ER:CHECKSUM" + CRLF);
					else if (!File.Exists(FilePath(name)))
						link.Send("ER:FILE NOT FOUND" + CRLF);
					else
					{
						File.Delete(FilePath(name));
						link.Send(OK);
					}
					break;
				default:
					link.Send("ER:UNKNOWN COMMAND" + CRLF);
					break;
			}
		}

		public virtual int UploadLines
		{
			get { return m_lines.Count; }
		}

		public virtual void UploadLine(string line, Link link)
		{
			if (line != "" && line != STX && line != ETX)
				m_lines.Add(line);
		}

		/// <summary>
		/// An upload ends when its lines stop: it is checked, stored under the name in its FNA
		/// record and answered.
		/// </summary>
		public virtual void EndUpload(Link link)
		{
			string command = m_upload;
			List<string> lines = m_lines;
			m_upload = null;
			if (lines.Count == 0)
			{
				link.Send("ER:NO DATA" + CRLF);
				return;
			}
			string name = FileName(lines);
			string folder = command == "APPSUWRITE=" ? SetupFolder : command == "LANGUAGEFILEWRITE=" ? LanguageFolder : m_store;
			if (name == "")
				link.Send("ER:NO FILE NAME" + CRLF);
			else if (BadChecksum(lines) != "")
				link.Send("ER:CHECKSUM" + CRLF);
			else if (command == "FILECREATE=" && File.Exists(Path.Combine(folder, name)))
				link.Send("ER:FILE EXISTS" + CRLF);
			else
			{
				File.WriteAllLines(Path.Combine(folder, name), lines);
				link.Send(OK);
			}
		}
	}
}
