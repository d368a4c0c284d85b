using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Hardware;
using ObtaLio;

namespace Hardware.Tests
{
	/// <summary>
	/// Test helpers: the instrument stand-in as a process, the default profile, a started
	/// DeviceManager.
	/// </summary>
	public static class Stand
	{
		public static string Here
		{
			get { return Path.GetDirectoryName(typeof(Stand).Assembly.Location); }
		}

		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "hw-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// A store folder seeded with the files of data/&lt;name&gt;.
		/// </summary>
		public static string Store(string folder, string data)
		{
			string store = Path.Combine(folder, "store");
			Directory.CreateDirectory(store);
			foreach (string file in Directory.GetFiles(Path.Combine(Here, "data", data)))
				File.Copy(file, Path.Combine(store, Path.GetFileName(file)));
			return store;
		}

		/// <summary>
		/// Starts the instrument stand-in in folder and waits until it is ready. It ends when the
		/// returned process's standard input is closed.
		/// </summary>
		public static Process Instrument(string model, string link, string store, string folder)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono",
				"\"" + Path.Combine(Here, "Instrument.exe") + "\" " + model + " " + link + " --store \"" + store + "\" --watch-stdin 1")
			{ UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder };
			Process process = Process.Start(info);
			string line = process.StandardOutput.ReadLine();
			if (line != "READY")
				throw new InvalidOperationException("the instrument stand-in did not start: " + line);
			return process;
		}

		public static void Stop(Process process)
		{
			process.StandardInput.Close();
			if (!process.WaitForExit(10000))
				process.Kill();
		}

		/// <summary>
		/// Writes the default profile with these (name, communication) devices.
		/// </summary>
		public static void Profile(params string[] nameAndComm)
		{
			string xml = "<Profile><Devices>";
			for (int i = 0; i + 1 < nameAndComm.Length; i += 2)
				xml += "<Device><Name>" + nameAndComm[i] + "</Name><Communication>" + nameAndComm[i + 1] + "</Communication></Device>";
			File.WriteAllText(ObtaLio.FileUtility.GetCommonApplicationDataFile(), xml + "</Devices></Profile>");
		}

		/// <summary>
		/// Starts the profile's devices as a caller does and returns the status lines reported.
		/// </summary>
		public static List<string> Start(DeviceManager manager)
		{
			List<string> status = new List<string>();
			ManualResetEvent done = new ManualResetEvent(false);
			manager.OnDeviceInitHandler += (source, text) => status.Add(text.Trim());
			manager.OnDeviceInitDone += source => done.Set();
			manager.InitializeDevices();
			if (!done.WaitOne(120000))
				throw new TimeoutException("the devices did not start");
			return status;
		}

		/// <summary>
		/// A loopback port that nothing listens on.
		/// </summary>
		public static int FreePort()
		{
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// A file of blocks in the instruments' format, each closed by its real checksum.
		/// </summary>
		public static string FtpFile(string folder, string name, params string[][] blocks)
		{
			List<string> lines = new List<string> { CPacketCheckSum.STX.ToString() };
			foreach (string[] block in blocks)
			{
				long sum = 0;
				foreach (string record in block)
				{
					sum += CPacketCheckSum.CalcPacketCheckSum(CPacketCheckSum.PadRight(record));
					lines.Add(CPacketCheckSum.PadRight(record));
				}
				lines.Add(CPacketCheckSum.PadRight("EOB" + (sum & CPacketCheckSum.LOW_13_BIT).ToString("0000")));
			}
			lines.Add(CPacketCheckSum.ETX.ToString());
			string path = Path.Combine(folder, name + ".txt");
			File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
			return path;
		}

		public static string Survey(string folder, string name)
		{
			return FtpFile(folder, name,
				new[] { "SOBFILE_HEADER", "FNA" + name, "FTYINCREMENTAL        THK37DLP 0" },
				new[] { "SOBTHK", "TH00.312 IN", "TH00.309 IN" });
		}

		public static void WaitUpload(Device device)
		{
			for (int i = 0; i < 600 && !device.UploadCompleted; i++)
				Thread.Sleep(100);
		}
	}
}
