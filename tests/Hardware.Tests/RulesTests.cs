/*
 * Checks the Hardware library's fixed rules without any instrument: device names and families,
 * device-list files, name validation, packet and number parsing, conversions, checksums,
 * application-data files, the registry port lookup, the explorer delegate and the progress forms.
 * Each test calls static helpers or small objects directly and asserts on concrete values. The
 * shared "Instruments" collection keeps xUnit from running these tests alongside UsbTests. Both
 * touch process-wide state such as the common application-data folder that the USB fixture writes
 * its profile into.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Hardware;
using MellaRa;
using Microsoft.Win32;
using ObtaLio;
using Xunit;

namespace Hardware.Tests
{
	[Collection("Instruments")]
	public class RulesTests
	{
		[Fact]
		public void EveryDeviceNameMapsBackToItsType()
		{
			foreach (DeviceType type in Enum.GetValues(typeof(DeviceType)))
			{
				string name = DeviceProperty.GetDeviceName(type);
				if (name != "" && type != DeviceType.device_35dl_rs232 && type != DeviceType.device_35dlhp_rs232)
					Assert.Equal(type, DeviceProperty.GetDeviceType(name));
			}
			Assert.Equal(DeviceType.device_38dlp_rs232, DeviceProperty.GetDeviceType("38DL PLUS (RS232)"));
		}

		[Fact]
		public void CatalogueFamiliesLinksAndFileTransfer()
		{
			Assert.True(DeviceProperty.IsWindowsCeFlawDetector(DeviceType.device_epochxt));
			Assert.True(DeviceProperty.IsCompactFlawDetector(DeviceType.device_epoch600));
			Assert.False(DeviceProperty.IsFlawDetector(DeviceType.device_38dlp));
			Assert.Equal(DeviceCommType.ASYNC, DeviceProperty.CommType(DeviceType.device_epochxt));
			Assert.Equal(DeviceCommType.USB, DeviceProperty.CommType(DeviceType.device_mg2));
			Assert.Equal(DeviceCommType.RS232, DeviceProperty.CommType(DeviceType.device_37dlp));
			Assert.True(DeviceProperty.DeviceHasCustomLanguage(DeviceType.device_mg2));
			Assert.False(DeviceProperty.DeviceHasCustomLanguage(DeviceType.device_37dlp));
			Assert.Equal(GageFtpClassTypes.tgt37DLPlus, DeviceProperty.FTPTarget(DeviceType.device_37dlp));
			// FTPClass returns device types, and the first one it lists for the 35DL RS232 must
			// share that model's FTP target.
			Assert.Equal(DeviceProperty.FTPTarget(DeviceType.device_35dl_rs232), DeviceProperty.FTPTarget(DeviceProperty.FTPClass(DeviceType.device_35dl_rs232)[0]));
		}

		[Fact]
		public void DeviceListFile()
		{
			string folder = Stand.NewFolder();
			string path = Path.Combine(folder, "devicelist.xml");
			// The 37DL PLUS entry has both extensions. The EPOCH 4 entry leaves its alternate seed
			// and alternate extension empty, so the extension list below holds three items and not
			// four.
			File.WriteAllText(path, "<devicelist>"
				+ "<device><name>37DL PLUS</name><type>THK</type><dbextension>37d</dbextension><seed>seed37</seed><altseed>alt37</altseed><number>device_37dlp</number><altdbextension>37x</altdbextension></device>"
				+ "<device><name>EPOCH 4</name><type>FD</type><dbextension>4cl</dbextension><seed>seed4</seed><altseed></altseed><number>device_epoch4</number><altdbextension></altdbextension></device>"
				+ "</devicelist>");
			CDeviceList list = new CDeviceList(path);
			Assert.Equal(new[] { "37d", "37x", "4cl" }, list.GetExtensions().Cast<string>());
			// Only THK devices are listed, and the prefix is put before each extension, so "37d"
			// becomes "*.37d".
			Assert.Equal(new[] { "*.37d", "*.37x" }, list.GetExtensionsByType("THK", "*.").Cast<string>());
			Assert.Equal(DeviceType.device_epoch4, list.GetDeviceType("EPOCH 4"));
			Assert.Equal("4cl", list.GetDatabaseExtension(DeviceType.device_epoch4));
			Assert.Equal("seed37", list.GetDatabaseSeedName(DeviceType.device_37dlp));
			Assert.True(list.Contains("37DL PLUS"));
			Assert.False(list.Contains(DeviceType.device_mg2));

			// The added MG2 has an empty alternate extension, so the list grows by one, from 3 to
			// 4 extensions.
			list.Add("MG2", "THK", "mg2", "seedmg2", "", "device_mg2");
			Assert.Equal(new[] { "mg2" }, list.GetExtensionsByType("THK").Cast<string>().Where(e => e.StartsWith("mg")));
			Assert.Equal(4, list.GetExtensions().Count);
			// A file that does not exist gives an empty list instead of an exception.
			Assert.Empty(new CDeviceList(Path.Combine(folder, "missing.xml")).GetNames());
		}

		[Fact]
		public void NameRules()
		{
			// Probe names accept underscore and hyphen but not a space. Survey names accept '#'
			// and hyphen but not underscore, and fail past the given length: 11 characters against
			// a limit of 8.
			Assert.True(ValidNames.IsValidProbeName("DUAL_10-A"));
			Assert.False(ValidNames.IsValidProbeName("DUAL 10"));
			Assert.True(ValidNames.IsValidSurveyName("tank#7-a", 8));
			Assert.False(ValidNames.IsValidSurveyName("tank_7", 8));
			Assert.False(ValidNames.IsValidSurveyName("TOOLONGNAME", 8));
			Assert.False(ValidNames.IsValidID("A B", 10));
			// LastError keeps the reason for the most recent failed check, so it is read right
			// after the call it explains.
			Assert.Contains("Illegal Characters", ValidNames.LastError);
			Assert.False(ValidNames.IsValidSetupName("ABCDEFGHIJKLM", 12));
			Assert.Equal("msg_NameExeeds12Chars", ValidNames.LastError);
		}

		[Fact]
		public void NumberChecksAndPackets()
		{
			Assert.True(StringUtility.IsHexNumber("1F0a"));
			Assert.False(StringUtility.IsHexNumber("1G"));
			Assert.True(StringUtility.IsInteger("-42"));
			Assert.False(StringUtility.IsPositiveWholeNumber("-42"));
			Assert.True(StringUtility.IsNumber("3.5"));
			string[] packets = { "SOBFILE", "FNAA1", "EOB1234", "SOBTHK", "TH00.250", "TH00.251", "EOB0001" };
			// A block runs from the named SOB packet through the next EOB packet. The earlier FILE
			// block is skipped.
			Assert.Equal(new[] { "SOBTHK", "TH00.250", "TH00.251", "EOB0001" }, StringUtility.GetFTPBlock(packets, "SOBTHK"));
			Assert.Null(StringUtility.GetFTPBlock(packets, "SOBNONE"));
			// An SOB with no closing EOB gives null, the same result as an SOB that is missing.
			Assert.Null(StringUtility.GetFTPBlock(new[] { "FNAA1", "SOBTHK", "TH00.250" }, "SOBTHK"));
			// The name is padded to 16 characters so the fields after it sit in fixed columns. One
			// LFD record yields one language entry.
			string languages = "SOBLANGUAGE_DIR\r\nLFD" + "GERMAN".PadRight(16) + "MG2   0102Y\r\nEOB0000";
			Assert.Equal(1, new CThkLangInfoCollection(languages).Count);
			// GetPacket returns the first packet starting with the prefix, and GetPackets returns
			// every match in order.
			Assert.Equal("FNAA1", StringUtility.GetPacket(packets, "FNA"));
			Assert.Equal(new[] { "TH00.250", "TH00.251" }, StringUtility.GetPackets(packets, "TH0"));
		}

		[Fact]
		public void ConversionsAndWaveforms()
		{
			// An empty string converts to 0 rather than throwing.
			Assert.Equal(0, PanConvert.ToInt32(""));
			Assert.Equal(42, PanConvert.ToInt32("42"));
			Assert.True(PanConvert.ToBoolean("True"));
			Assert.Equal(16u, PanConvert.Epoch4CharToUint32("BA"));
			Assert.Equal(0x12u, PanConvert.Epoch3CharToUint32("12"));
			Assert.Equal(5916, PanConvert.ASCIIStringToInteger("AB"));
			float[] scan = PanConvert.Epoch4StringToAScan("BC\r\nAP");
			// Two input lines still give a 275-sample scan; only the first two samples come from
			// the input.
			Assert.Equal(275, scan.Length);
			Assert.Equal(new[] { 18f, 15f }, scan.Take(2));
			Assert.Single(PanConvert.EpochStringToAScan("AAAAAA", 2, 65));
		}

		[Fact]
		public void PacketChecksum()
		{
			// PadRight widens a record to 40 characters, the width that the checksum expects.
			string record = CPacketCheckSum.PadRight("FNASURVEY1");
			Assert.Equal(40, record.Length);
			// The checksum is the sum of the character codes in the 40-character record, so the
			// trailing CR/LF adds nothing.
			Assert.Equal(record.Sum(c => (long)c), CPacketCheckSum.CalcPacketCheckSum(record + "\r\n"));
			// Input shorter than a record gives -1 instead of a sum.
			Assert.Equal(-1, CPacketCheckSum.CalcPacketCheckSum("SHORT"));
			Assert.Equal(CPacketCheckSum.CalcPacketCheckSum(record), CPacketCheckSum.CalcPacketCheckSum(System.Text.Encoding.ASCII.GetBytes(record)));
		}

		[Fact]
		public void ApplicationDataFolderFiles()
		{
			FileUtility.SaveData("rules-test.txt", "one");
			// Passing true appends, so the second write yields "one two".
			FileUtility.SaveData("rules-test.txt", " two", true);
			string path = Path.Combine(FileUtility.GetCommonApplicationDataFolder(), "rules-test.txt");
			Assert.Equal("one two", File.ReadAllText(path));
			FileUtility.FileCopy("rules-test.txt", "rules-copy.txt", true);
			Assert.True(File.Exists(Path.Combine(FileUtility.GetCommonApplicationDataFolder(), "rules-copy.txt")));
			// Both files are deleted so that repeated runs start from an empty name.
			FileUtility.DeleteApplicationDataFile("rules-test.txt");
			FileUtility.DeleteApplicationDataFile("rules-copy.txt");
			Assert.False(File.Exists(path));
			// The temporary database is named after the model, with a .tmp extension, in the same
			// application-data folder.
			Assert.Equal(Path.Combine(FileUtility.GetCommonApplicationDataFolder(), "37dlp.tmp"), FileUtility.GetTemporaryDatabaseName(DeviceType.device_37dlp));
		}

		[Fact]
		public void RegistryPortLookup()
		{
			// The final false makes a missing key a no-op. Clearing it first makes the lookup see
			// no driver, which returns an empty string.
			Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_0077", false);
			Assert.Equal("", CRegistry.GetEpoch600CommPort(true));
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Epochs.DriverKey))
				key.SetValue("PortName", "COM7");
			// The stored PortName comes back with a colon appended.
			Assert.Equal("COM7:", CRegistry.GetEpoch600CommPort(true));
			// The key is removed again so the machine registry is left without it.
			Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_0077", false);
		}

		[Fact]
		public void DelegatesReachWhatACallerRegistered()
		{
			string text = null;
			int value = 0;
			DelegateManager.m_delegateExplorer = (t, v, m) => { text = t; value = v; };
			DelegateManager.InvokeExplorer("uploading", 7, 10);
			DelegateManager.m_delegateExplorer = null;
			// With the delegate cleared, InvokeExplorer does nothing and does not throw, so text
			// and value keep the first call's values.
			DelegateManager.InvokeExplorer("ignored", 9, 10);
			Assert.Equal("uploading", text);
			Assert.Equal(7, value);
		}

		[Fact]
		public void ProgressDialogs()
		{
			using (CEAdapter.frmProgress progress = new CEAdapter.frmProgress(50))
			{
				progress.Show();
				System.Threading.Thread.Sleep(300);
				progress.ProgressText = "Reading surveys";
				progress.ProgressBarValue = 30;
				Assert.Equal(30, progress.ProgressBarValue);
				progress.ProgressBarValue = 80;
				// Setting a value above the maximum of 50 raised the maximum to 80.
				Assert.Equal(80, progress.ProgressBarMaximum);
			}
			using (frmProgres progres = new frmProgres())
			{
				progres.Show();
				progres.Message = "   37DL PLUS -> COM1:  Done\r\nnext";
				// Line breaks in the message are replaced by one space, while the leading spaces
				// stay.
				Assert.Equal("   37DL PLUS -> COM1:  Done next", progres.Message);
				progres.Message = "";
				Assert.Equal("", progres.Message);
			}
		}
	}
}
