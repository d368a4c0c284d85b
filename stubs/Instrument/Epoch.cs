// Part of the instrument stand-in (stubs/Instrument): the flaw detector personalities, EPOCH 4
// (its own command set) and EPOCH 600 (the gauges' text protocol plus NAME?/NAME=VALUE
// parameters). Parameters, the DGS probe library, the editable parameters and the owner
// information are kept in the store's Library subfolder; files in the store itself.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Instrument
{
	/// <summary>
	/// A parameter: its EPOCH 4 code, unit and the range the unit accepts.
	/// </summary>
	class Parameter
	{
		public string Name, Code, Unit;
		public double Min, Max, Value;

		public static List<Parameter> Table()
		{
			return new List<Parameter>
			{
				new Parameter { Name = "param_Gain", Code = "GN", Unit = "dB", Min = 0, Max = 110, Value = 24 },
				new Parameter { Name = "param_Range", Code = "RG", Unit = "in", Min = 0.1, Max = 1000, Value = 2 },
				new Parameter { Name = "param_Velocity", Code = "VL", Unit = "in/us", Min = 0.03, Max = 0.6, Value = 0.2332 },
				new Parameter { Name = "param_Reject", Code = "RJ", Unit = "%", Min = 0, Max = 80, Value = 0 },
			};
		}

		public string Text
		{
			get { return Value.ToString(CultureInfo.InvariantCulture); }
		}

		/// <summary>
		/// Takes the value when it is a number in range.
		/// </summary>
		public bool Set(string text)
		{
			double value;
			if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value) || value < Min || value > Max)
				return false;
			Value = value;
			return true;
		}
	}

	class Epoch600 : Gauge
	{
		protected readonly List<Parameter> m_parameters = Parameter.Table();

		public Epoch600(string store) : base(store, "EPOCH 600")
		{
			ScreenSize(640, 480, 8);
			Directory.CreateDirectory(LibraryFolder);
		}

		protected string LibraryFolder
		{
			get { return Path.Combine(m_store, "Library"); }
		}

		protected string Library(string name)
		{
			string path = Path.Combine(LibraryFolder, name);
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}

		protected void SetLibrary(string name, string text)
		{
			File.WriteAllText(Path.Combine(LibraryFolder, name), text);
		}

		/// <summary>
		/// EDITPARWRITE= and OWNERINFOWRITE= carry their data, line ends and all, with no
		/// terminator: the command ends at a pause.
		/// </summary>
		public override bool IsBulkCommand(string text)
		{
			return text.StartsWith("EDITPARWRITE=") || text.StartsWith("OWNERINFOWRITE=");
		}

		public override void Command(string command, Link link)
		{
			Parameter parameter = m_parameters.FirstOrDefault(p => command.StartsWith(p.Name + "?") || command.StartsWith(p.Name + "="));
			if (parameter != null)
			{
				if (command[parameter.Name.Length] == '?')
					link.Send(parameter.Text + CRLF + OK);
				else
					link.Send(parameter.Set(command.Substring(parameter.Name.Length + 1)) ? OK : "ER" + CRLF);
			}
			else if (command == "param_OptionsKey?")
				link.Send("OPTIONS=" + Library("Options") + CRLF + OK);
			else if (command == "EDITPARREAD?")
				link.Send(Library("EditableParameters") + CRLF + "OK".PadRight(45) + CRLF);
			else if (command.StartsWith("EDITPARWRITE="))
			{
				SetLibrary("EditableParameters", command.Substring("EDITPARWRITE=".Length));
				link.Send(OK);
			}
			else if (command == "OWNERINFOREAD?")
				link.Send(Library("OwnerInformation") + CRLF + OK);
			else if (command.StartsWith("OWNERINFOWRITE="))
			{
				SetLibrary("OwnerInformation", command.Substring("OWNERINFOWRITE=".Length));
				link.Send(OK);
			}
			else if (command == "OK")
			{
				// The host sends back the reply it read after an owner information write.
			}
			else
				base.Command(command, link);
		}
	}

	class Epoch4 : Epoch600
	{
		const int MemoryCapacity = 0x100000;
		string m_units = "mm";
		string m_upload;
		int m_slot;
		StringBuilder m_lines;

		public Epoch4(string store) : base(store)
		{
			ScreenSize(320, 240, 1);
		}

		/// <summary>
		/// The files, in slot order (1, 2, ...) as the directory numbers them.
		/// </summary>
		string[] Slots()
		{
			return Directory.GetFiles(m_store).OrderBy(File.GetCreationTimeUtc).ThenBy(f => f, StringComparer.Ordinal).ToArray();
		}

		string Slot(string number)
		{
			int n;
			string[] slots = Slots();
			return int.TryParse(number.Trim(), out n) && n >= 1 && n <= slots.Length ? slots[n - 1] : null;
		}

		public override bool IsBareCommand(string text)
		{
			return false;
		}

		public override bool IsBulkCommand(string text)
		{
			return false;
		}

		public override bool Uploading
		{
			get { return m_upload != null; }
		}

		public override int UploadLines
		{
			get { return m_lines.Length; }
		}

		public override void UploadLine(string line, Link link)
		{
			// The library uploads end with a line holding only OK.
			if ((m_upload == "PE" || m_upload == "EP") && line.Trim() == "OK")
			{
				SetLibrary(m_upload == "PE" ? "Probes" : "EditableParameters", m_lines.ToString());
				m_upload = null;
				link.Send(OK);
				return;
			}
			m_lines.Append(line + CRLF);
		}

		public override void EndUpload(Link link)
		{
			string upload = m_upload, text = m_lines.ToString();
			m_upload = null;
			if (upload != "FWE" && upload != "FILEOVERWRITE")
				return;
			Match name = Regex.Match(text, "<FILE_NAME>(.*?)</FILE_NAME>");
			if (text.IndexOf("</EPOCH4>") < 0 || !name.Success)
			{
				link.Send("ER:BAD FILE" + CRLF);
				return;
			}
			string old = upload == "FILEOVERWRITE" ? Slot(m_slot.ToString()) : null;
			if (upload == "FILEOVERWRITE" && old == null)
			{
				link.Send("ER:NO FILE " + m_slot + CRLF);
				return;
			}
			if (old != null)
				File.Delete(old);
			File.WriteAllText(Path.Combine(m_store, name.Groups[1].Value.Trim()), text);
			link.Send(OK);
		}

		public override void Command(string command, Link link)
		{
			string[] words = command.Split(new[] { ' ' }, 2);
			string code = command.Length >= 2 ? command.Substring(0, 2) : command;
			Parameter parameter = m_parameters.FirstOrDefault(p => p.Code == code);
			if (parameter != null && (command == code + "?" || command.StartsWith(code + " ")))
			{
				if (command.EndsWith("?"))
					link.Send(code + parameter.Text + parameter.Unit + CRLF + OK);
				else
					link.Send(parameter.Set(command.Substring(3)) ? OK : "ER" + CRLF);
				return;
			}
			switch (words[0])
			{
				case "ML?":
					link.Send("EPOCH 4" + CRLF + OK);
					break;
				case "VN?":
					link.Send("VER B1.12" + CRLF + OK);
					break;
				case "OK":
				case "DY=SPLIT":
				case "DY=MEM":
					link.Send(OK);
					break;
				case "MR=DATABASE":
					foreach (string file in Slots())
						File.Delete(file);
					link.Send(OK);
					break;
				case "UT?":
					link.Send(m_units + CRLF + OK);
					break;
				case "ER?":
					StringBuilder dir = new StringBuilder("DIR_BEGIN" + CRLF);
					string[] slots = Slots();
					for (int i = 0; i < slots.Length; i++)
						dir.Append((i + 1) + " " + Path.GetFileName(slots[i]) + " " + File.GetLastWriteTime(slots[i]).ToString("yyyy/MM/dd HH:mm:ss") + " "
							+ new FileInfo(slots[i]).Length + " FILE" + CRLF);
					link.Send(dir + OK);
					break;
				case "EF":
					string sized = words.Length > 1 ? Slot(words[1]) : null;
					link.Send(sized == null ? "ER" + CRLF : "FILESIZE=" + new FileInfo(sized).Length.ToString("X8") + CRLF);
					break;
				case "FRD":
					string read = words.Length > 1 ? Slot(words[1]) : null;
					link.Send(read == null ? "ER" + CRLF : File.ReadAllText(read).TrimEnd() + new string(' ', 50) + CRLF + OK);
					break;
				case "FILEDELETE":
					string deleted = words.Length > 1 ? Slot(words[1]) : null;
					if (deleted != null)
						File.Delete(deleted);
					link.Send(deleted == null ? "ER" + CRLF : OK);
					break;
				case "MEMAVAILABLE?":
					long used = Slots().Sum(f => new FileInfo(f).Length);
					link.Send("MEMAVAILABLE=" + (MemoryCapacity - used).ToString("X8") + CRLF + OK);
					break;
				case "PE?":
					link.Send(Library("Probes") + CRLF + "OK".PadRight(87) + CRLF);
					break;
				case "EP?":
					link.Send(Library("EditableParameters") + CRLF + "OK".PadRight(45) + CRLF);
					break;
				case "SNAPSHOT?":
					link.Send(Screen());
					break;
				case "PE":
				case "EP":
				case "FWE":
				case "FILEOVERWRITE":
					m_upload = words[0];
					m_slot = words.Length > 1 ? int.Parse(words[1]) : 0;
					m_lines = new StringBuilder();
					break;
				default:
					link.Send("ER" + CRLF);
					break;
			}
		}
	}
}
