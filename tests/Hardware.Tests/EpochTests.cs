/*
 * Tests two serial instruments started from one profile. The fixture gives each instrument a store
 * folder and a process on its own serial port. It also writes the USB-serial driver's registry key
 * so the profile entry "USB" resolves to COM3, and then lets DeviceManager start both devices. The
 * tests cover parameters, raw commands, the probe library, editable parameters, the splash screen,
 * slot-based files, PC-side saving through EP4File and screen capture. All tests share the
 * fixture's devices and stores, so tests that change a store put back what later tests look for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Hardware;
using Microsoft.Win32;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// An EPOCH 4 on COM1: and an EPOCH 600 on the port that the USB-serial driver's registry key
	/// names (COM3), each an instrument stand-in behind the null-modem stand-in.
	/// </summary>
	public sealed class Epochs : IDisposable
	{
		/// <summary>
		/// The key whose PortName the library reads to resolve the USB profile entry; COM3 matches
		/// the second instrument's --serial argument.
		/// </summary>
		public const string DriverKey = @"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_0077\Ver_1.00\Device Parameters";
		public readonly string Folder, Store4, Store600;
		readonly Process m_epoch4, m_epoch600;
		public readonly DeviceManager Manager = new DeviceManager();
		public readonly List<string> Status;
		public readonly Device Epoch4, Epoch600;

		public Epochs()
		{
			Folder = Stand.NewFolder();
			Store4 = Stand.Store(Path.Combine(Folder, "4"), "EPOCH4");
			Store600 = Stand.Store(Path.Combine(Folder, "600"), "37DLP");
			m_epoch4 = Stand.Instrument("EPOCH4", "--serial COM1", Store4, Folder);
			m_epoch600 = Stand.Instrument("EPOCH600", "--serial COM3", Store600, Folder);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(DriverKey))
				key.SetValue("PortName", "COM3");
			Environment.CurrentDirectory = Folder;
			// Each name is followed by its port. The registry key is written before Start because
			// the "USB" entry resolves through it.
			Stand.Profile("EPOCH 4", "COM1:", "EPOCH 600", "USB");
			// Start's report lines, checked in StartAndIdentify.
			Status = Stand.Start(Manager);
			Epoch4 = Manager.FindDevice("EPOCH 4");
			Epoch600 = Manager.FindDevice("EPOCH 600");
		}

		public void Dispose()
		{
			Manager.CloseDevices();
			// Deletes the whole tree above DriverKey; false means no exception if it is already
			// gone.
			Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Enum\USB\Vid_1245&Pid_0077", false);
			// Devices are closed before their instrument processes stop.
			Stand.Stop(m_epoch4);
			Stand.Stop(m_epoch600);
		}
	}

	[Collection("Instruments")]
	public class EpochTests : IClassFixture<Epochs>
	{
		readonly Epochs m_epochs;
		readonly Device m_epoch4, m_epoch600;

		public EpochTests(Epochs epochs)
		{
			m_epochs = epochs;
			m_epoch4 = epochs.Epoch4;
			m_epoch600 = epochs.Epoch600;
		}

		/// <summary>
		/// An EPOCH 4 file as the PC keeps it: 80-character lines.
		/// </summary>
		string Epoch4File(string name)
		{
			// Each line is padded to 80 characters and ended with CRLF, so the five lines make 410
			// characters.
			string path = Path.Combine(m_epochs.Folder, name + ".4CL");
			string[] lines = { "<?xml version=\"1.0\"?>", "<EPOCH4>", "<FILE_NAME>" + name + "</FILE_NAME>", "<GAIN>31.5</GAIN>", "</EPOCH4>" };
			File.WriteAllText(path, string.Concat(lines.Select(l => l.PadRight(80) + "\r\n")));
			return path;
		}

		[Fact]
		public void StartAndIdentify()
		{
			Assert.Equal(new[] { "EPOCH 4 -> COM1:", "Done", "EPOCH 600 -> COM3:", "Done" }, m_epochs.Status);
			Assert.True(m_epoch4.ValidateVersion("VER B"));
			Assert.False(m_epoch4.ValidateVersion("VER C"));
			Assert.NotNull(m_epoch600.ReadDeviceVersion());
			Assert.Equal("3.21", m_epoch600.GageVersion);
		}

		[Fact]
		public void Epoch4Parameters()
		{
			// Clear and then Init with the library path restart the device before the parameter
			// checks.
			m_epoch4.Clear();
			Assert.True(m_epoch4.Init(Path.Combine(Stand.Here, "Hardware.dll")));
			string value = "";
			Assert.True(m_epoch4.SetValue("param_Gain", "30.5"));
			Assert.True(m_epoch4.GetValue("param_Gain", ref value));
			Assert.Equal("30.5", value);
			Assert.Equal(new[] { "True", "30.5" }, m_epoch4.GetValue("param_Gain"));
			// 500 is out of range for Gain, so the set is refused.
			Assert.False(m_epoch4.SetValue("param_Gain", "500"));
			// Unlike the CE client, an unknown name makes GetValue return false here.
			Assert.False(m_epoch4.GetValue("param_NoSuch", ref value));

			string sent;
			Assert.True(m_epoch4.SendCommand("RG?", out sent, false, false));
			// GetResponce reads the reply to the RG? sent above up to "\r\n";
			// GetResponseFromCommand sends and reads in one call.
			Assert.Contains("RG2in", m_epoch4.GetResponce("\r\n"));
			Assert.Contains("VL0.2332in/us", m_epoch4.GetResponseFromCommand("VL?"));
			// This device returns false for UpdateValue and SendSoftKey.
			Assert.False(m_epoch4.UpdateValue("param_Gain", "20"));
			Assert.False(m_epoch4.SendSoftKey("", 3));
		}

		[Fact]
		public void Epoch600Parameters()
		{
			string value = "";
			Assert.True(m_epoch600.SetValue("param_Reject", "12"));
			Assert.True(m_epoch600.GetValue("param_Reject", ref value));
			Assert.Equal("12", value);
			// This device reports its status as lower-case "true", so status checks must match
			// each device's case.
			Assert.Equal(new[] { "true", "12" }, m_epoch600.GetValue("param_Reject"));
			Assert.False(m_epoch600.SetValue("param_Reject", "99"));
		}

		[Fact]
		public void DgsProbeLibrary()
		{
			string library = "PROBE1 DGS 5MHz\r\nPROBE2 DGS 2.25MHz\r\n";
			Assert.True(m_epoch4.WriteDGSProbeLibrary(library));
			// The read comes back as a Hashtable keyed "DGSPROBELIBRARY".
			Assert.Contains(library, (string)m_epoch4.ReadDGSProbeLibrary()["DGSPROBELIBRARY"]);
			// A probe named in the written library text is still not found by ReadDGSProbe or
			// ProbeNameExists.
			Assert.Empty(m_epoch4.ReadDGSProbe("PROBE1"));
			Assert.False(m_epoch4.ProbeNameExists("PROBE1"));
		}

		[Fact]
		public void EditableParametersAndOwnerInformation()
		{
			foreach (Device device in new[] { m_epoch4, m_epoch600 })
			{
				// The hash code makes each device's text different, so one device's data can't
				// satisfy the other's check.
				string data = "EDIT1 GAIN\r\nEDIT2 RANGE " + device.GetHashCode() + "\r\n";
				Assert.True(device.WriteEditableParameter(new Hashtable { { "EP", data } }));
				Assert.Contains(data, (string)device.ReadEditableParameter()["EP"]);
			}
			// The splash screen table is keyed by the device type's enum name.
			string type = MellaRa.DeviceType.device_epoch600.ToString();
			Assert.True(m_epoch600.WriteSplashScreen(new Hashtable { { type, "ACME NDT LAB 7" } }));
			Assert.Contains("ACME NDT LAB 7", (string)m_epoch600.ReadSplashScreen()[type]);
		}

		[Fact]
		public void Epoch4Files()
		{
			Assert.Contains("WELD1", m_epoch4.ReadDeviceDirectory());
			// Slots are 1-based: directory index 0 is slot 1.
			int slot = Array.IndexOf(m_epoch4.ReadDeviceDirectory(), "WELD1") + 1;
			Assert.Contains("<FILE_NAME>WELD1</FILE_NAME>", m_epoch4.ReadFile(slot));
			// The first element is the free amount, which must drop after the write.
			int free = m_epoch4.DeviceAvailableMem()[0];

			m_epoch4.WriteFile(Epoch4File("NEW4"));
			Assert.True(m_epoch4.UploadRet);
			Assert.Contains("<GAIN>31.5</GAIN>", File.ReadAllText(Path.Combine(m_epochs.Store4, "NEW4")));
			Assert.True(m_epoch4.DeviceAvailableMem()[0] < free);

			int newSlot = Array.IndexOf(m_epoch4.ReadDeviceDirectory(), "NEW4") + 1;
			// Writing with a slot overwrites that slot, so NEW5 replaces NEW4.
			m_epoch4.WriteFile(Epoch4File("NEW5"), newSlot);
			Assert.True(m_epoch4.UploadRet);
			Assert.DoesNotContain("NEW4", m_epoch4.ReadDeviceDirectory());

			newSlot = Array.IndexOf(m_epoch4.ReadDeviceDirectory(), "NEW5") + 1;
			Assert.True(m_epoch4.DeleteFile(newSlot));
			Assert.DoesNotContain("NEW5", m_epoch4.ReadDeviceDirectory());
		}

		[Fact]
		public void Epoch4FileSavedOnThePC()
		{
			int slot = Array.IndexOf(m_epoch4.ReadDeviceDirectory(), "WELD1") + 1;
			// An empty language gives a windows-1251 declaration; "JAPANESE" gives shift-jis.
			EP4File saver = new EP4File { strDevLanguage = "" };
			string folder = Directory.CreateDirectory(Path.Combine(m_epochs.Folder, "john.doe")).FullName;
			// The saved name comes from the file part of the device path with its extension
			// replaced by .4CL, and the device's trailing "OK\r\n" is dropped.
			string text = saver.WritetoPC(@"DIR\WELD1.X", "", folder, m_epoch4.ReadFile(slot));
			Assert.Equal(Path.Combine(folder, "WELD1.4CL"), text);
			Assert.Contains("<FILE_NAME>WELD1</FILE_NAME>", File.ReadAllText(text));
			Assert.DoesNotContain("OK\r\n", File.ReadAllText(text));

			folder = Directory.CreateDirectory(Path.Combine(m_epochs.Folder, "saved-WELD1.v1")).FullName;
			byte[] download = m_epoch4.ReadFileByte(slot);
			// The byte form pads the name with underscores to eight characters, so "WELD1___.4CL"
			// sits at offset 174, and the saved text keeps the device's space-padded last line.
			string bytes = saver.WritetoPCByte("WELD1", "", folder, ref download);
			Assert.Equal(Path.Combine(folder, "WELD1.4CL"), bytes);
			string saved = File.ReadAllText(bytes);
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"windows-1251\"?>", saved);
			Assert.Equal("WELD1___.4CL", saved.Substring(174, 12));
			Assert.EndsWith("</EPOCH4>" + new string(' ', 50) + "\r\n", saved);

			saver.strDevLanguage = "JAPANESE";
			folder = Directory.CreateDirectory(Path.Combine(m_epochs.Folder, "japanese")).FullName;
			bytes = saver.WritetoPCByte("WELD1", "", folder, ref download);
			Assert.StartsWith("<?xml version=\"1.0\" encoding=\"shift-jis\"?>", File.ReadAllText(bytes));
		}

		[Fact]
		public void Epoch600WritesAFile()
		{
			m_epoch600.WriteFile(Stand.Survey(m_epochs.Folder, "E600"));
			// Uploads finish in the background, so UploadRet is read only after WaitUpload.
			Stand.WaitUpload(m_epoch600);
			Assert.True(m_epoch600.UploadRet);
			Assert.True(File.Exists(Path.Combine(m_epochs.Store600, "E600")));
		}

		[Fact]
		public void ScreenCapture()
		{
			foreach (Device device in new[] { m_epoch4, m_epoch600 })
			{
				Assert.True(device.SnapShot());
				Stand.WaitUpload(device);
				Assert.NotNull(device.GetBmp());
			}
			Assert.Equal(new System.Drawing.Size(320, 240), m_epoch4.GetBmp().Size);
			// The two devices return screens of different sizes.
			Assert.Equal(new System.Drawing.Size(640, 480), m_epoch600.GetBmp().Size);
		}

		[Fact]
		public void ClearDatabase()
		{
			// After clearing, the store's data set is copied back so tests that run later still
			// find WELD1.
			m_epoch4.ClearDatabase();
			Assert.Empty(Directory.GetFiles(m_epochs.Store4));
			Assert.Empty(m_epoch4.ReadDeviceDirectory());
			foreach (string file in Directory.GetFiles(Path.Combine(Stand.Here, "data", "EPOCH4")))
				File.Copy(file, Path.Combine(m_epochs.Store4, Path.GetFileName(file)));
		}
	}
}
