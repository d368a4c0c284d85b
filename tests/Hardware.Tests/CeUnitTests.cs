/*
 * Exercises the remoting client library against a Windows CE unit simulated in a temporary folder.
 * The fixture builds the unit's folders, parameter file and measurement files, then sets two
 * environment variables: one points the library's device access at that folder, the other gives
 * the command that Init runs under mono to launch the unit's client. The tests drive the client
 * directly, through a Device built by DeviceManager, and through the static file helpers. Other
 * tests drive the Server class and the raw wire protocol, where XML-serialized cMethod messages
 * end with "<data_end>". The client is shared per process through Comm.PanCom, so each test whose
 * Init succeeds stops it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Hardware;
using LormeFen;
using Remoting;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// A Windows CE flaw detector's file system in a folder, reached through the rapi stand-in,
	/// and its remoting client played by the unit stand-in.
	/// </summary>
	public sealed class CeUnitFolder : IDisposable
	{
		/// <summary>
		/// Root plays the unit's file system root; Pc is a sibling folder that receives files
		/// copied off the unit.
		/// </summary>
		public readonly string Root, Pc;

		public CeUnitFolder()
		{
			string folder = Stand.NewFolder();
			Root = Path.Combine(folder, "unit");
			Pc = Path.Combine(folder, "pc");
			Directory.CreateDirectory(Pc);
			// The nested path leaves Storage Card/Files holding one file, "1", and one folder,
			// "Sub", which the GetFiles and folder-copy tests expect exactly.
			foreach (string dir in new[] { "Windows", "Temp", @"Storage Card/Files/Sub" })
				Directory.CreateDirectory(Path.Combine(Root, dir));
			// An empty file at the path that FilesAndProgramsOfTheUnit later starts with
			// CreateProcess.
			File.WriteAllText(Path.Combine(Root, "Windows", "EpochLT.exe"), "");
			// Each line is name=value. Gain 24 and Range 2 are read before the first test changes
			// them, and LastKey and AutoCal are rewritten by the soft key and auto calls.
			File.WriteAllText(Path.Combine(Root, "Windows", "parameters.txt"),
				"param_VER=1.2.3.4|EPOCH XT\nparam_Gain=24\nparam_Range=2\nparam_LastKey=0\nparam_AutoCal=Idle\nparam_Velocity=0.2332\n");
			// Measurement files at two depths; their texts are what the copy tests compare
			// against.
			File.WriteAllText(Path.Combine(Root, "Storage Card", "Files", "1"), "MEAS 1 0.250");
			File.WriteAllText(Path.Combine(Root, "Storage Card", "Files", "Sub", "2"), "MEAS 2 0.300");
			// InitWithNoUnitAttached repoints this variable at a folder that doesn't exist to
			// simulate a detached unit, then restores Root.
			Environment.SetEnvironmentVariable("CE_DEVICE_ROOT", Root);
			// The path is quoted so a folder with spaces still forms one argument to mono.
			Environment.SetEnvironmentVariable("CE_UNIT_CLIENT", "mono '" + Path.Combine(Stand.Here, "CeUnit.exe") + "'");
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("CE_DEVICE_ROOT", null);
		}
	}

	[Collection("Instruments")]
	public class CeUnitTests : IClassFixture<CeUnitFolder>
	{
		readonly CeUnitFolder m_unit;

		public CeUnitTests(CeUnitFolder unit)
		{
			m_unit = unit;
		}

		/// <summary>
		/// The unit's client connects back a moment after Init returns.
		/// </summary>
		public static void WaitForUnit(LormeFen.LormeFen client)
		{
			// Polls up to 30 times at 100 ms (about 3 s) until the first element, the status, is
			// "True". It returns quietly on timeout, so the asserts that follow report the
			// failure.
			for (int i = 0; i < 30 && client.GetValue("param_VER")[0] != "True"; i++)
				Thread.Sleep(100);
		}

		[Fact]
		public void LormeFenTalksToTheUnit()
		{
			// One client a process, as the library keeps it: its server holds port 20248.
			LormeFen.LormeFen client = Comm.PanCom ?? (Comm.PanCom = new LormeFen.LormeFen());
			// Init must succeed before waiting, because the unit connects back asynchronously.
			Assert.True(client.Init());
			WaitForUnit(client);
			try
			{
				string value = "";
				// The ref overload returns success and writes the value into value; the array
				// overload returns {status, value}.
				Assert.True(client.GetValue("param_Gain", ref value));
				Assert.Equal("24", value);
				Assert.True(client.SetValue("param_Gain", "31"));
				Assert.Equal(new[] { "True", "31" }, client.GetValue("param_Gain"));
				Assert.Equal(new[] { "True", "31" }, client.GetKeyValue("param_Gain"));
				Assert.True(client.GetValue("param_Range", ref value, true));
				Assert.Equal("2", value);
				Assert.True(client.UpdateValue("param_Range", "4"));
				// An unknown name makes SetValue fail, yet the ref GetValue still returns true and
				// puts an "Error" text in value, so callers have to inspect value and not only the
				// result.
				Assert.False(client.SetValue("param_NoSuch", "1"));
				Assert.True(client.GetValue("param_NoSuch", ref value));
				Assert.StartsWith("Error", value);

				Assert.True(client.SendSoftKey("127.0.0.1", 5));
				// LastKey reads one less than the key sent: key 5 gives "4".
				Assert.Equal("4", client.GetValue("param_LastKey")[1]);
				Assert.True(client.SendAutoXX("param_AutoCal"));
				Assert.Equal("Done", client.GetValue("param_AutoCal")[1]);
				string dpram = "";
				Assert.True(client.TestDPRam(ref dpram));
				Assert.Contains("DPRAM OK", dpram);

				string meas = Path.Combine(m_unit.Pc, "meas.dat");
				// For param_FileMeas the incoming value is "index,local path"; index 1 names
				// Storage Card/Files/1, which is copied to that path.
				value = "1," + meas;
				Assert.True(client.GetValue("param_FileMeas", ref value));
				Assert.Equal("MEAS 1 0.250", File.ReadAllText(meas));
				File.Delete(meas);
				// The parameterless CopyFromDevice brings the deleted file back, so the instance
				// remembers the last copy request.
				Assert.True(client.CopyFromDevice());
				Assert.True(File.Exists(meas));

				string export = Path.Combine(m_unit.Pc, "export");
				// "all," copies the whole Files tree, keeping the Sub folder.
				value = "all," + export;
				Assert.True(client.GetValue("param_FileExport", ref value));
				Assert.Equal("MEAS 2 0.300", File.ReadAllText(Path.Combine(export, "Sub", "2")));

				// Stopping and starting again shows that the Gain of 31 set above outlasts a
				// restart of the client.
				Assert.True(client.Stop());
				Assert.True(client.Init());
				WaitForUnit(client);
				Assert.Equal(new[] { "True", "31" }, client.GetValue("param_Gain"));
			}
			finally
			{
				// Runs even on failure, so the shared client is left stopped for the next test.
				client.Stop();
			}
		}

		[Fact]
		public void EpochXtThroughDevice()
		{
			// A fresh current directory holds the profile written by Stand.Profile and used by
			// Start.
			Environment.CurrentDirectory = Stand.NewFolder();
			File.WriteAllText(Path.Combine(m_unit.Root, "Windows", "Datalogger.sdf"), "");
			Stand.Profile("EPOCH XT", "ASYNC");
			DeviceManager manager = new DeviceManager();
			// Start reports one "name -> port" line and then "Done" for each device it brings up.
			Assert.Equal(new[] { "EPOCH XT -> ASYNC", "Done" }, Stand.Start(manager));
			Device xt = manager.FindDevice("EPOCH XT");
			try
			{
				// The Device wraps its own client, which needs the same wait for the unit to
				// connect back.
				WaitForUnit(xt.GetLormeFen());
				string value = "";
				Assert.True(xt.SetValue("param_Velocity", "0.25"), "set");
				Assert.True(xt.GetValue("param_Velocity", ref value), "get");
				Assert.Equal("0.25", value);
				Assert.Equal(new[] { "True", "0.25" }, xt.GetKeyValue("param_Velocity"));
				Assert.True(xt.UpdateValue("param_Velocity", "0.26"), "update");
				Assert.True(xt.SendSoftKey("127.0.0.1", 3), "key");
				Device_Interface device = xt;
				// After soft key 3 and macro key 7, LastKey reads 6, so the macro's key is the
				// last one recorded.
				Assert.True(device.SendMacro(1, 7), "macro");
				Assert.Equal("6", xt.GetKeyValue("param_LastKey")[1]);
				Assert.True(device.SendRequest("FILEDIR?"), "request");
				// SendRequest returns true, while the adapter's LastError carries a license
				// message; the test checks both.
				Assert.Contains("license", xt.GetCEAdapter().LastError, StringComparison.OrdinalIgnoreCase);
				string dpram = "";
				Assert.True(xt.TestDPRam(ref dpram), "dpram");

				string sent;
				// A raw "name value" line; GetResponce then returns the unit's "OK".
				Assert.True(xt.SendCommand("param_Velocity 0.3", out sent, false, false), "command");
				Assert.Equal("OK", xt.GetResponce(""));

				string meas = Path.Combine(m_unit.Pc, "xt.dat");
				// GetAllFilesMeas takes the same "index,local path" form as param_FileMeas.
				Assert.True(xt.GetAllFilesMeas("1," + meas), "meas");
				Assert.Equal("MEAS 1 0.250", File.ReadAllText(meas));
				Assert.True(xt.Stop());
			}
			finally
			{
				// CloseDevices in finally stops the device and its client even if an assert fails.
				manager.CloseDevices();
			}
		}

		[Fact]
		public void FilesAndProgramsOfTheUnit()
		{
			string local = Path.Combine(m_unit.Pc, "copy1");
			// The static helpers take CE-style backslash paths; "files" in lower case still finds
			// "Files".
			Assert.True(LormeFen.LormeFen.CopyFromDevice(@"\Storage Card\files\1", local));
			Assert.Equal("MEAS 1 0.250", File.ReadAllText(local));
			// A missing file gives false rather than an exception.
			Assert.False(LormeFen.LormeFen.CopyFromDevice(@"\Storage Card\files\9", local + "x"));

			string[] dirs = null;
			// File names come back as the result, and subfolder names through the ref argument.
			Assert.Equal(new[] { "1" }, LormeFen.LormeFen.GetFiles(@"\Storage Card\Files", ref dirs));
			Assert.Equal(new[] { "Sub" }, dirs);

			string tree = Path.Combine(m_unit.Pc, "tree");
			LormeFen.LormeFen.CopyFolderFromDevice(@"\Storage Card\Files", tree);
			Assert.Equal("MEAS 2 0.300", File.ReadAllText(Path.Combine(tree, "Sub", "2")));

			LormeFen.LormeFen.CreateProcess(@"\Windows\EpochLT.exe", "-remote");
			Assert.True(new LormeFen.LormeFen().StartScanning());
			string processes = Path.Combine(m_unit.Root, "Temp", "processes.txt");
			string scanning = Path.Combine(m_unit.Root, "Temp", "scanning.txt");
			// Waits up to 10 s (100 × 100 ms) for both files that the unit writes under Temp when
			// it starts a program and starts scanning.
			for (int i = 0; i < 100 && !(File.Exists(processes) && File.Exists(scanning)); i++)
				Thread.Sleep(100);
			Assert.Equal(@"\Windows\EpochLT.exe -remote", File.ReadAllText(processes).Trim());
			Assert.True(File.Exists(scanning));
		}

		/// <summary>
		/// Passes a fixed name and attribute to the base and exposes the protected sockCount so
		/// tests can watch connections open and close.
		/// </summary>
		sealed class CountedServer : Server
		{
			public CountedServer(int port) : base(port, "test", "attr")
			{
			}

			public int Sockets
			{
				get { return sockCount; }
			}
		}

		static void WaitFor(Func<bool> condition)
		{
			// Polls up to 50 times at 100 ms (5 s) and returns without failing; the caller's
			// assert decides.
			for (int i = 0; i < 50 && !condition(); i++)
				Thread.Sleep(100);
		}

		static void Write(NetworkStream stream, string text)
		{
			// Sends the text as UTF-8 and adds no terminator; callers include "<data_end>"
			// themselves.
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}

		[Fact]
		public void ServerTakesEachClientAndEachMessage()
		{
			// Binding port 0 gets a free port, and holding it makes the first Start fail. This
			// shows Start returns false on a busy port, and the same port works once holder stops.
			TcpListener holder = new TcpListener(IPAddress.Any, 0);
			holder.Start();
			int port = ((IPEndPoint)holder.LocalEndpoint).Port;
			CountedServer server = new CountedServer(port);
			Assert.False(server.Start());
			holder.Stop();
			Assert.True(server.Start());

			List<string> messages = new List<string>();
			// The handler runs on the server's threads, so messages is locked on each add.
			server.Notify += (command, data) =>
			{
				if (command == NotifyCommand.ReceivedData)
					lock (messages) messages.Add(((StateObject)data).sb.ToString());
			};
			using (TcpClient first = new TcpClient("127.0.0.1", port))
			{
				// Kept outside using so it can be closed midway to check that the count drops.
				TcpClient second = new TcpClient("127.0.0.1", port);
				WaitFor(() => server.Sockets == 2);
				Assert.Equal(2, server.Sockets);

				// "tw" and "o" arrive in separate writes and must be joined into "two", while the
				// second write carries two messages that must be split: the result is one, two,
				// three.
				Write(second.GetStream(), "one<data_end>tw");
				WaitFor(() => messages.Count == 1);
				Write(second.GetStream(), "o<data_end>three<data_end>");
				WaitFor(() => messages.Count == 3);
				Assert.Equal(new[] { "one", "two", "three" }, messages);

				second.Close();
				WaitFor(() => server.Sockets == 1);
				Assert.Equal(1, server.Sockets);
			}
		}

		[Fact]
		public void ARequestTakesOnlyItsOwnReply()
		{
			LormeFen.LormeFen client = Comm.PanCom ?? (Comm.PanCom = new LormeFen.LormeFen());
			// Saved so the finally block can restore the launch command for later tests.
			string unitClient = Environment.GetEnvironmentVariable("CE_UNIT_CLIENT");
			// The test plays the unit's remoting client itself.
			Environment.SetEnvironmentVariable("CE_UNIT_CLIENT", "true");
			try
			{
				Assert.True(client.Init());
				using (TcpClient unit = new TcpClient("127.0.0.1", 20248))
				{
					NetworkStream stream = unit.GetStream();
					// A 5 s read timeout makes a missing message fail the test rather than hang
					// it.
					stream.ReadTimeout = 5000;
					StringBuilder received = new StringBuilder();
					// Reads until the buffer holds a terminator, returns the text before it, and
					// keeps any leftover bytes in received for the next call.
					Func<string> next = () =>
					{
						byte[] buffer = new byte[4096];
						while (received.ToString().IndexOf("<data_end>") < 0)
							received.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
						string message = received.ToString().Substring(0, received.ToString().IndexOf("<data_end>"));
						received.Remove(0, message.Length + "<data_end>".Length);
						return message;
					};
					// Serializes a cMethod as XML without a declaration and appends the
					// terminator, the form the client reads.
					Func<cMethod, string> reply = method =>
					{
						StringWriter text = new StringWriter();
						using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
							new XmlSerializer(typeof(cMethod)).Serialize(writer, method);
						return text + "<data_end>";
					};
					// The client's first message after Init is a discover. Answering with the unit
					// type completes the handshake, and the sleep gives the client time to handle
					// it.
					Assert.Contains("cmd_Discover", next());
					Write(stream, reply(new cMethod { eReomtingCMD = RemotingCMD.cmd_Discover, oValue = "EPOCH XT" }));
					Thread.Sleep(500);

					// SetValue blocks until a reply arrives, so it runs on another task. The reply
					// names param_Range, not param_Gain, so SetValue must not take it and returns
					// false even though oValue is "True".
					Task<bool> set = Task.Run(() => client.SetValue("param_Gain", "5"));
					Assert.Contains("param_Gain", next());
					Write(stream, reply(new cMethod { strParamType = "param_Range", eReomtingCMD = RemotingCMD.cmd_SetValue, oValue = "True" }));
					Assert.False(set.Result);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("CE_UNIT_CLIENT", unitClient);
				client.Stop();
			}
		}

		[Fact]
		public void InitWithNoUnitAttached()
		{
			LormeFen.LormeFen client = Comm.PanCom ?? (Comm.PanCom = new LormeFen.LormeFen());
			// The folder is never created, so Init finds no unit and returns false.
			Environment.SetEnvironmentVariable("CE_DEVICE_ROOT", Path.Combine(m_unit.Pc, "no-unit"));
			try
			{
				Assert.False(client.Init());
			}
			finally
			{
				Environment.SetEnvironmentVariable("CE_DEVICE_ROOT", m_unit.Root);
			}
		}
	}
}
