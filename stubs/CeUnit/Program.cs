// Stand-in for the Windows CE flaw detector's remoting client, which runs on the unit. The rapi
// stand-in (stubs/Rapi) starts it as the unit would: with no arguments it connects to the PC's
// port 20248 on this machine, answers cmd_Discover and each Remoting.cMethod request from a
// parameter table kept in the unit's folder (CE_DEVICE_ROOT), and writes requested files into
// that folder, reporting their path through param_RawDataFileReady. "--scanning" and
// "--process NAME ARGS" record that the scanning client or a program was started.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Remoting;

class Program
{
	const string End = "<data_end>";
	static string Root = Environment.GetEnvironmentVariable("CE_DEVICE_ROOT");
	static Dictionary<string, string> Parameters = new Dictionary<string, string>();
	static string ReadyFile, Pending;

	static string Unit(string path)
	{
		return Path.Combine(Root, path.Replace('\\', '/').TrimStart('/'));
	}

	static string TableFile
	{
		get { return Unit(@"Windows\parameters.txt"); }
	}

	static void Record(string file, string line)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Unit(file)));
		File.AppendAllText(Unit(file), line + "\n");
	}

	static int Main(string[] args)
	{
		if (args.Length > 0 && args[0] == "--scanning")
		{
			Record(@"Temp\scanning.txt", "started");
			return 0;
		}
		if (args.Length > 1 && args[0] == "--process")
		{
			if (!File.Exists(Unit(args[1])))
				return 1;
			Record(@"Temp\processes.txt", (args[1] + " " + (args.Length > 2 ? args[2] : "")).Trim());
			return 0;
		}
		foreach (string line in File.Exists(TableFile) ? File.ReadAllLines(TableFile) : new string[0])
			if (line.Contains("="))
				Parameters[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
		TcpClient client = null;
		for (int i = 0; i < 100 && client == null; i++)
		{
			try { client = new TcpClient("127.0.0.1", 20248); }
			catch (SocketException) { Thread.Sleep(100); }
		}
		if (client == null)
			return 1;
		NetworkStream stream = client.GetStream();
		StringBuilder text = new StringBuilder();
		byte[] buffer = new byte[65536];
		int n;
		while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
		{
			text.Append(Encoding.UTF8.GetString(buffer, 0, n));
			int end;
			while ((end = text.ToString().IndexOf(End)) >= 0)
			{
				string message = text.ToString(0, end).Trim('\uFEFF', ' ', '\r', '\n', '\0');
				text.Remove(0, end + End.Length);
				cMethod reply;
				try
				{
					reply = Answer((cMethod)new XmlSerializer(typeof(cMethod)).Deserialize(new StringReader(message)));
				}
				catch (InvalidOperationException)
				{
					continue; // not a request this unit can read
				}
				if (reply != null)
				{
					MemoryStream ms = new MemoryStream();
					using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
						new XmlSerializer(typeof(cMethod)).Serialize(writer, reply);
					byte[] bytes = ms.ToArray().Concat(Encoding.UTF8.GetBytes(End)).ToArray();
					stream.Write(bytes, 0, bytes.Length);
				}
			}
		}
		return 0;
	}

	static void Save()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(TableFile));
		File.WriteAllLines(TableFile, Parameters.Select(p => p.Key + "=" + p.Value).ToArray());
	}

	static cMethod Answer(cMethod request)
	{
		cMethod reply = new cMethod { strParamType = request.strParamType, eReomtingCMD = request.eReomtingCMD };
		string value = request.oValue == null ? "" : request.oValue.ToString();
		string name = request.strParamType;
		switch (request.eReomtingCMD)
		{
			case RemotingCMD.cmd_Discover:
				reply.oValue = "EPOCH XT";
				break;
			case RemotingCMD.cmd_GetValue:
				reply.oValue = Get(request, value);
				reply.bIsRapiCommand = request.bIsRapiCommand;
				break;
			case RemotingCMD.cmd_SetValue:
			case RemotingCMD.cmd_Update:
				bool known = Parameters.ContainsKey(name);
				if (known)
				{
					Parameters[name] = value;
					Save();
				}
				reply.oValue = known.ToString();
				break;
			case RemotingCMD.cmd_SendSoftKey:
				Parameters["param_LastKey"] = value;
				Save();
				reply.oValue = bool.TrueString;
				break;
			case RemotingCMD.cmd_AutoXX:
				bool auto = name == "param_AutoCal" || name == "param_AutoPeak";
				if (auto)
				{
					Parameters[name] = "Done";
					Save();
				}
				reply.oValue = auto.ToString();
				break;
			case RemotingCMD.cmd_TestDPRam:
				reply.oValue = "DPRAM OK 4096";
				break;
			default:
				return null;
		}
		return reply;
	}

	/// <summary>
	/// A parameter's value; file requests ("index,PC path") answer True, write the file into
	/// the unit's folder and report it ready at the next readiness poll.
	/// </summary>
	static string Get(cMethod request, string value)
	{
		string name = request.strParamType;
		if (name == "param_RawDataFileReady")
		{
			if (Pending != null)
			{
				ReadyFile = Pending;
				Pending = null;
				return "Processing";
			}
			return ReadyFile ?? "Error";
		}
		if (name == "param_FileMeas" || name == "param_FileRead")
		{
			string index = value.Split(',')[0];
			string source = Unit(@"Storage Card\Files\" + index);
			if (!File.Exists(source))
				return bool.FalseString;
			File.Copy(source, Unit(@"Temp\meas.dat"), true);
			Pending = @"\Temp\meas.dat";
			request.bIsRapiCommand = true;
			return bool.TrueString;
		}
		if (name == "param_FileExport")
		{
			using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
			{
				zip.AddDirectory(Unit(@"Storage Card\Files"));
				zip.Save(Unit(@"Temp\export.zip"));
			}
			Pending = @"\Temp\export.zip";
			request.bIsRapiCommand = true;
			return bool.TrueString;
		}
		string stored;
		return Parameters.TryGetValue(name, out stored) ? stored : "Error: unknown parameter";
	}
}
