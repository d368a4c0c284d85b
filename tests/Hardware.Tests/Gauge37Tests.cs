/*
 * Tests a thickness gauge started from a two-device profile in which only the first port has an
 * instrument process behind it. Start's report must show the second device failing, and FindDevice
 * must leave it out. The working device is checked for version, memory, directory listing, file
 * reading, saving and export, uploads, deletion, setups, screen capture, interface members and
 * link settings. Uploads run in the background, so each is followed by Stand.WaitUpload before
 * UploadRet is read. Tests share one device and store and may add files, so expected values are
 * computed from the store at run time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Hardware;
using MellaRa;
using ObtaLio;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// A 37DL PLUS on COM1: through the null-modem and instrument stand-ins, and a 36DL PLUS on a
	/// port with nothing behind it, started from the profile as a caller starts them.
	/// </summary>
	public sealed class Gauge37 : IDisposable
	{
		public readonly string Folder, Store;
		public readonly Process Instrument;
		public readonly DeviceManager Manager = new DeviceManager();
		public readonly List<string> Status;
		public readonly Device Device;

		public Gauge37()
		{
			Folder = Stand.NewFolder();
			Store = Stand.Store(Folder, "37DLP");
			Instrument = Stand.Instrument("37DLP", "--serial COM1", Store, Folder);
			Environment.CurrentDirectory = Folder;
			// Nothing listens on COM2, so that device fails to start.
			Stand.Profile("37DL PLUS", "COM1:", "36DL PLUS", "COM2:");
			Status = Stand.Start(Manager);
			Device = Manager.FindDevice("37DL PLUS");
		}

		public void Dispose()
		{
			Manager.CloseDevices();
			Stand.Stop(Instrument);
		}
	}

	[Collection("Instruments")]
	public class Gauge37Tests : IClassFixture<Gauge37>
	{
		readonly Gauge37 m_gauge;
		readonly Device m_device;

		public Gauge37Tests(Gauge37 gauge)
		{
			m_gauge = gauge;
			m_device = gauge.Device;
		}

		[Fact]
		public void StartReportsEachDevice()
		{
			// The failure text varies, so only its "Failed" prefix is checked; the failed device
			// isn't registered.
			Assert.Equal(new[] { "37DL PLUS -> COM1:", "Done", "36DL PLUS -> COM2:" }, m_gauge.Status.Take(3));
			Assert.StartsWith("Failed", m_gauge.Status[3]);
			Assert.NotNull(m_device);
			Assert.Null(m_gauge.Manager.FindDevice("36DL PLUS"));
		}

		[Fact]
		public void VersionAndState()
		{
			Assert.NotNull(m_device.ReadDeviceVersion());
			Assert.Equal("3.21", m_device.GageVersion);
			int files = Directory.GetFiles(m_gauge.Store).Length;
			int[] memory = m_device.DeviceAvailableMem();
			// The capacity is 100: with 5 files in the store, memory[1] is 95 and memory[2] is 5.
			Assert.Equal(100 - files, memory[1]);
			Assert.Equal(files, memory[2]);
			Assert.False(m_device.ValidateVersion("3.21"));
			Assert.True(m_device.DeviceToolCapable(DeviceTools.DevTools_ScreenCapture));
			Assert.False(m_device.DeviceToolCapable(DeviceTools.DevTools_DGSProbeLibrary));
		}

		[Fact]
		public void DirectoryListsTheStore()
		{
			// Ordinal sorting of the store's names gives the order the device lists.
			string[] expected = Directory.GetFiles(m_gauge.Store).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
			Assert.Equal(expected, m_device.ReadDeviceDirectory());
			Assert.Equal(string.Join(",", expected), m_device.ReadDeviceDirectory_CommaSep());
			Assert.Equal(string.Join(";", expected), m_device.ReadDeviceDirectory_CharSep(';'));
			Assert.Equal(expected.Length, m_device.DeviceDirectory.Count);
		}

		[Fact]
		public void ReadSaveAndExportAFile()
		{
			string[] records = File.ReadAllLines(Path.Combine(m_gauge.Store, "SURVEY1"));
			string data = m_device.ReadThicknessGageFile("SURVEY1");
			// The read joins the records with CRLF and ends with the device's "OK\r\n".
			Assert.Contains(string.Join("\r\n", records) + "\r\n", data);
			Assert.EndsWith("OK\r\n", data);

			string saved = Path.Combine(m_gauge.Folder, "SURVEY1.saved");
			Assert.True(m_device.SaveThicknessGageFile("SURVEY1", saved));
			// The saved file is the exact read text, "OK" line included.
			Assert.Equal(data, File.ReadAllText(saved));

			m_device.ExportThicknessGageFileToCsv("SURVEY1");
			List<string> lines = new List<string>();
			// Each call returns one CRLF-ended line until UploadCompleted; the do-while reads at
			// least one.
			do
				lines.Add(m_device.ReadFileLine());
			while (!m_device.UploadCompleted);
			Assert.Equal(records.Select(r => r + "\r\n"), lines.Take(records.Length));
		}

		[Fact]
		public void ReadingAMissingFileIsAnError()
		{
			Assert.DoesNotContain("OK", m_device.ReadThicknessGageFile("NOSUCH"));
			Assert.Equal(Device.DeviceErrorFlag.ERROR_OPEN_FILE, m_device.LastError);
		}

		[Fact]
		public void WriteAndCreateFiles()
		{
			m_device.WriteFile(Stand.Survey(m_gauge.Folder, "NEWONE"));
			Stand.WaitUpload(m_device);
			Assert.True(m_device.UploadRet);
			Assert.Contains("TH00.312 IN", File.ReadAllText(Path.Combine(m_gauge.Store, "NEWONE")));

			m_device.CreateFile(Stand.Survey(m_gauge.Folder, "NEWTWO"));
			Stand.WaitUpload(m_device);
			Assert.True(m_device.UploadRet);
			Assert.Contains("NEWTWO", m_device.ReadDeviceDirectory());
		}

		[Fact]
		public void AnUploadTheInstrumentRefusesFails()
		{
			string path = Stand.Survey(m_gauge.Folder, "BROKEN");
			// Changing one reading to TH00.900 makes the instrument refuse the file, so UploadRet
			// is false and nothing is stored.
			File.WriteAllText(path, File.ReadAllText(path).Replace("TH00.309", "TH00.900"));
			m_device.WriteFile(path);
			Stand.WaitUpload(m_device);
			Assert.False(m_device.UploadRet);
			Assert.False(File.Exists(Path.Combine(m_gauge.Store, "BROKEN")));
		}

		[Fact]
		public void DeleteAFile()
		{
			File.Copy(Path.Combine(m_gauge.Store, "TANK7"), Path.Combine(m_gauge.Store, "SPARE"));
			Assert.True(m_device.DeleteFile("SPARE"));
			Assert.False(File.Exists(Path.Combine(m_gauge.Store, "SPARE")));

			// A name not in the store fails and sets LastError.
			Assert.False(m_device.DeleteFile("NONNAME00"));
			Assert.Equal(Device.DeviceErrorFlag.ERROR_DELETE_FILE, m_device.LastError);
		}

		[Fact]
		public void Setups()
		{
			// The setup named PIPE-S1 is listed as AS001PIPE-S1 by the setup directory read.
			string setup = Stand.FtpFile(m_gauge.Folder, "S1", new[] { "SOBAPP_SETUP", "FNAPIPE-S1", "XD0D790" });
			m_device.WriteAppSetup(setup);
			Stand.WaitUpload(m_device);
			Assert.True(m_device.UploadRet);
			Assert.Contains("AS001PIPE-S1", m_device.ReadAppSetup("APPSUDIR?"));
			Assert.Empty(m_device.DeviceAppSetupDir);
			Assert.Contains("XD0D790", m_device.ReadTransducerList());
		}

		[Fact]
		public void ScreenCapture()
		{
			Assert.True(m_device.SnapShot());
			Stand.WaitUpload(m_device);
			byte[] screen = m_device.GetRawData();
			// 76800 bytes, each compared with i % 251 so a dropped or shifted byte is caught.
			Assert.Equal(76800, screen.Length);
			Assert.Equal(Enumerable.Range(0, 76800).Select(i => (byte)(i % 251)), screen);
			// The directory still reads normally after a capture.
			Assert.Equal(new[] { "SURVEY1", "TANK7" }, m_device.ReadDeviceDirectory().Where(n => n == "SURVEY1" || n == "TANK7"));
		}

		[Fact]
		public void InterfaceMembers()
		{
			Device_Interface device = m_device;
			Assert.Equal("COM1:", device.DeviceSetupValues()["Port"]);
			Assert.Equal(m_device.PortSettings, device.DeviceSetupValues()["Settings"]);
			Assert.Contains("3.21", device.SendRS232Request("VER?"));

			// While disconnected the directory is empty; Connect(false) returns 1 and restores it.
			device.Disconnect();
			Assert.False(m_device.ReadDeviceDirectory().Any());
			Assert.Equal(1, device.Connect(false));
			Assert.Contains("SURVEY1", m_device.ReadDeviceDirectory());

			Assert.True(device.DeviceConnect("COM1:", 19200));
			// DeviceConnect's baud rate shows up in PortSettings.
			Assert.Equal("19200:N:8:1", m_device.PortSettings);
			Assert.Contains("SURVEY1", m_device.ReadDeviceDirectory());
		}

		[Fact]
		public void LinkSettings()
		{
			string old = m_device.PortSettings;
			// The setter takes comma-separated fields and the getter returns
			// "baud:parity:data:stop"; a fourth field of 1 reads back as O and 0 as N.
			m_device.PortSettings = "COM1:,9600,8,1,0";
			Assert.Equal("9600:O:8:1", m_device.PortSettings);
			m_device.PortSettings = "COM1:,19200,8,0,0";
			Assert.Equal("19200:N:8:1", m_device.PortSettings);
			Assert.Contains("SURVEY1", m_device.ReadDeviceDirectory());

			// ConfigComm shows the modal Settings form, so a helper thread polls for up to 20 s
			// and closes it with OK through BeginInvoke on the form's own thread.
			Thread closer = new Thread(() =>
			{
				for (int i = 0; i < 200; i++)
				{
					Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is SerialPorts.Settings);
					if (form != null)
					{
						form.BeginInvoke(new Action(() => form.DialogResult = DialogResult.OK));
						return;
					}
					Thread.Sleep(100);
				}
			});
			closer.Start();
			Assert.True(m_device.ConfigComm());
			closer.Join();
		}
	}
}
