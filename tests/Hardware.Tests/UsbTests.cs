/*
 * Runs the USB paths of DeviceManager against two Instrument.exe processes, a 38DL PLUS and an
 * MG2, each listening on its own loopback port. UsbGauges seeds each process's store, maps both
 * product ids to those ports through the WINUSB_DEVICES variable, writes a profile listing both on
 * USB and starts the manager. The fixture is built once for UsbTests and disposed after its last
 * test, so every test shares the same devices and stores. Tests that add files to the 38DL PLUS
 * store delete them again, keeping its listing at the two seeded surveys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Hardware;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// A 38DL PLUS (product id 133) and an MG2 (104) on USB: each an instrument stand-in on a
	/// loopback port that the WinUSB stand-in's setting names.
	/// </summary>
	public sealed class UsbGauges : IDisposable
	{
		/// <summary>
		/// Both stores are seeded from the same 37DLP data, so both devices start with the same
		/// survey files.
		/// </summary>
		public readonly string Folder, Store38, StoreMg2;
		readonly Process m_gauge38, m_mg2;
		public readonly DeviceManager Manager = new DeviceManager();
		public readonly List<string> Status;
		public readonly Device Gauge38, Mg2;

		public UsbGauges()
		{
			Folder = Stand.NewFolder();
			Store38 = Stand.Store(Path.Combine(Folder, "38"), "37DLP");
			StoreMg2 = Stand.Store(Path.Combine(Folder, "mg2"), "37DLP");
			int port38 = Stand.FreePort(), portMg2 = Stand.FreePort();
			// Instrument blocks until the process prints READY, so the port is listening before
			// the manager starts.
			m_gauge38 = Stand.Instrument("38DLP", "--tcp " + port38, Store38, Folder);
			m_mg2 = Stand.Instrument("MG2", "--tcp " + portMg2, StoreMg2, Folder);
			// Entries are separated by ';', and each one pairs an id pair with the loopback
			// address of one process. It is set before Start so device initialization can reach
			// both ports.
			Environment.SetEnvironmentVariable("WINUSB_DEVICES", "4677:133=127.0.0.1:" + port38 + ";4677:104=127.0.0.1:" + portMg2);
			Environment.CurrentDirectory = Folder;
			// These names must match the ones passed to FindDevice below.
			Stand.Profile("38DL PLUS", "USB", "MG2", "USB");
			// Start waits up to 120 seconds for OnDeviceInitDone and returns the trimmed status
			// lines.
			Status = Stand.Start(Manager);
			Gauge38 = Manager.FindDevice("38DL PLUS");
			Mg2 = Manager.FindDevice("MG2");
		}

		public void Dispose()
		{
			// Devices are closed before the processes stop. Stop closes standard input and kills a
			// process after 10 seconds.
			Manager.CloseDevices();
			Stand.Stop(m_gauge38);
			Stand.Stop(m_mg2);
		}
	}

	[Collection("Instruments")]
	public class UsbTests : IClassFixture<UsbGauges>
	{
		readonly UsbGauges m_usb;

		public UsbTests(UsbGauges usb)
		{
			m_usb = usb;
		}

		[Fact]
		public void StartAndIdentify()
		{
			// Each device reports its name and link, then "Done", in profile order.
			Assert.Equal(new[] { "38DL PLUS -> USB", "Done", "MG2 -> USB", "Done" }, m_usb.Status);
			foreach (Device device in new[] { m_usb.Gauge38, m_usb.Mg2 })
			{
				CGageVersionInfo version = device.ReadDeviceVersion();
				Assert.Equal(3, version.Major);
				Assert.Equal(21, version.Minor);
				// Both report version 3.21, which falls below a required 4.0.0.0.
				Assert.False(version.IsVersionAllowed(4, 0, 0, 0, ""));
			}
		}

		[Fact]
		public void DirectoryCreateWriteAndDelete()
		{
			Assert.Equal(new[] { "SURVEY1", "TANK7" }, m_usb.Gauge38.ReadDeviceDirectory());
			// Each JD directory entry is tab-separated, with the file name before the title.
			Assert.Contains("TANK7\tTANK 7 SHELL\t", m_usb.Mg2.ReadJDDeviceDirectory());

			string survey = Path.Combine(m_usb.Folder, "boiler.txt");
			Assert.True(m_usb.Gauge38.CreateSurveyBoilerFTPFile(survey, "boiler1", "T1", "T9", new[] { "P1", "P2" }, new[] { "E1" }, 0, 2, 0));
			// CreateFile uploads in the background. WaitUpload polls UploadCompleted for up to 60
			// seconds (600 × 100 ms), and only then is UploadRet meaningful.
			m_usb.Gauge38.CreateFile(survey);
			Stand.WaitUpload(m_usb.Gauge38);
			Assert.True(m_usb.Gauge38.UploadRet);
			Assert.Contains("CPOP2", File.ReadAllText(Path.Combine(m_usb.Store38, "BOILER1")));

			// The deletion restores the seeded listing that other tests assert on.
			Assert.True(m_usb.Gauge38.DeleteFile("BOILER1"));
			Assert.Equal(new[] { "SURVEY1", "TANK7" }, m_usb.Gauge38.ReadDeviceDirectory());
		}

		[Fact]
		public void WriteAFileToTheMg2()
		{
			// Survey writes blocks closed by real checksums, so the upload passes the device's
			// checks.
			m_usb.Mg2.WriteFile(Stand.Survey(m_usb.Folder, "SURVEY2"));
			Stand.WaitUpload(m_usb.Mg2);
			Assert.True(m_usb.Mg2.UploadRet);
			Assert.Contains("SURVEY2", m_usb.Mg2.ReadDeviceDirectory());
		}

		[Fact]
		public void ExportAFileLargerThanOnePipeRead()
		{
			// Three hundred extra 40-character records push the file past a single read.
			string[] records = File.ReadAllLines(Path.Combine(m_usb.Store38, "SURVEY1"))
				.Concat(Enumerable.Range(1, 300).Select(i => ("TH0" + i).PadRight(40))).ToArray();
			string path = Path.Combine(m_usb.Store38, "LONG1");
			File.WriteAllLines(path, records);
			try
			{
				m_usb.Gauge38.ExportThicknessGageFileToCsv("LONG1");
				List<string> lines = new List<string>();
				// Lines are read until the export completes. Every line ends in CR/LF, and lines
				// read after the records are ignored by Take.
				do
					lines.Add(m_usb.Gauge38.ReadFileLine());
				while (!m_usb.Gauge38.UploadCompleted);
				Assert.Equal(records.Select(r => r + "\r\n"), lines.Take(records.Length));
			}
			finally
			{
				// LONG1 is deleted even on failure so the shared store keeps its seeded files.
				File.Delete(path);
			}
		}

		[Fact]
		public void Setups()
		{
			string setup = Path.Combine(m_usb.Folder, "setup.txt");
			File.WriteAllText(setup, "FNAPIPE-S2\r\nXD0D790\r\n");
			m_usb.Gauge38.WriteAppSetup(setup);
			Stand.WaitUpload(m_usb.Gauge38);
			Assert.True(m_usb.Gauge38.UploadRet);
			// Names come back padded, hence Trim. The method and the property must both list the
			// new setup.
			Assert.Contains("PIPE-S2", m_usb.Gauge38.GetDeviceAppSetupDir().Cast<EP4FileInfo>().Select(i => i.FullName.Trim()));
			Assert.Contains("PIPE-S2", m_usb.Gauge38.DeviceAppSetupDir.Cast<EP4FileInfo>().Select(i => i.FullName.Trim()));
		}

		[Fact]
		public void CustomLanguages()
		{
			string language = Path.Combine(m_usb.Folder, "lang.txt");
			File.WriteAllText(language, "FNAGERMAN\r\nLANDEDE1\r\nTXT001MESSUNG\r\n");
			m_usb.Mg2.WriteLanguageFile(language);
			Stand.WaitUpload(m_usb.Mg2);
			Assert.True(m_usb.Mg2.UploadRet);
			// Single fails unless exactly one custom language is listed after the upload.
			CGageLanguageInfo info = m_usb.Mg2.DeviceCustomLangDir.Cast<CGageLanguageInfo>().Single();
			Assert.Equal("GERMAN", info.Name.Trim());
			Assert.Equal("DE", info.CharacterFontId);
			Assert.Contains("TXT001MESSUNG", m_usb.Mg2.ReadLanguageFile("LANGUAGEFILEREAD?GERMAN"));
			Assert.True(m_usb.Mg2.UploadRet);
		}

		[Fact]
		public void FirmwareImages()
		{
			// Byte i holds i * 7 truncated to 8 bits, so the first bytes are 00, 07, 0E and 15 in
			// hex.
			byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
			string path = Path.Combine(m_usb.Folder, "image.bin");
			File.WriteAllBytes(path, image);

			m_usb.Gauge38.Send38DLPFile(path, 2);
			Stand.WaitUpload(m_usb.Gauge38);
			Assert.True(m_usb.Gauge38.UploadRet);
			Assert.Equal(100.0, m_usb.Gauge38.UploadProgres);
			// The dump of 2 words returns the first four image bytes as 0007 0E15. The sleep gives
			// the reply time to reach the receive buffer.
			Assert.True(m_usb.Gauge38.SendMonitorCommands("DUMP 210000 2"));
			Thread.Sleep(200);
			Assert.Contains("DUMP 00210000 0007 0E15", m_usb.Gauge38.GetReceiveBuffer());

			m_usb.Mg2.SendMG2File(path, false);
			Stand.WaitUpload(m_usb.Mg2);
			Assert.True(m_usb.Mg2.UploadRet);
			// 28 words make a 64-byte packet, which goes out as two writes.
			string words = string.Join(" ", Enumerable.Range(1, 28).Select(i => (0xA100 + i).ToString("X4")));
			Assert.True(m_usb.Mg2.SendMonitorCommands("WRIT 210001 " + words));
			Thread.Sleep(200);
			// The buffer is cleared so the assert below sees only this dump's reply. The count 1C
			// is hex for the 28 words just written.
			m_usb.Mg2.Clear();
			Assert.True(m_usb.Mg2.SendMonitorCommands("DUMP 210001 1C"));
			Thread.Sleep(200);
			Assert.Contains("DUMP 00210001 " + words, m_usb.Mg2.GetReceiveBuffer());
		}

		[Fact]
		public void InactiveState()
		{
			// The device reports the accepted state in upper case, and an unknown value is
			// refused.
			Assert.True(m_usb.Mg2.SetDeviceInactiveState("on"));
			Assert.Equal("ON", m_usb.Mg2.GetDeviceInactiveState());
			Assert.False(m_usb.Mg2.SetDeviceInactiveState("sometimes"));
		}

		[Fact]
		public void ScreenCapture()
		{
			foreach (Device device in new[] { m_usb.Gauge38, m_usb.Mg2 })
			{
				// SnapShot only starts the capture, so the bitmap is read after WaitUpload.
				Assert.True(device.SnapShot());
				Stand.WaitUpload(device);
				Assert.NotNull(device.GetBmp());
			}
			// The 38DL PLUS and MG2 captures have different screen sizes.
			Assert.Equal(new System.Drawing.Size(640, 480), m_usb.Gauge38.GetBmp().Size);
			Assert.Equal(new System.Drawing.Size(96, 167), m_usb.Mg2.GetBmp().Size);
		}
	}
}
