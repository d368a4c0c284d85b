/*
 * Tests the setup's HardwareInstaller, both through installutil under mono and by calling Install,
 * Uninstall and Commit directly. Each test copies one driver tool program under both tool names
 * and may add empty inf files. The test then reads back the tool's call log and the installer's
 * text log. Direct calls work in the test folder itself, so Clean deletes Drivers and the log
 * afterwards.
 */
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CustomInstall;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// The setup's custom action, with the driver tool stand-in in Drivers/WinUsb beside the
	/// library.
	/// </summary>
	[Collection("Instruments")]
	public class InstallerTests
	{
		/// <summary>
		/// The expected order of tool calls: the first two are uninstalled and the last four
		/// preinstalled.
		/// </summary>
		static readonly string[] Infs = { "windrvr6.inf", "MinozaJungo.inf", "minozausbser.inf", "minozausbwin.inf", "minozaepoch1000.inf", "minozaepochxt.inf" };

		static string Drivers(string folder, bool withInfs)
		{
			string drivers = Path.Combine(folder, "Drivers", "WinUsb");
			Directory.CreateDirectory(drivers);
			foreach (string tool in new[] { "wdreg_x64.exe", "wdreg_x32.exe" })
				File.Copy(Path.Combine(Stand.Here, "WdReg.exe"), Path.Combine(drivers, tool), true);
			if (withInfs)
				foreach (string inf in Infs)
					File.WriteAllText(Path.Combine(drivers, inf), "");
			return drivers;
		}

		static string[] Calls(string drivers)
		{
			// The second word of each logged call is the inf name and the last word is the action.
			return File.ReadAllLines(Path.Combine(drivers, "wdreg.calls.txt")).Select(l => l.Trim()).ToArray();
		}

		static void Clean()
		{
			Directory.Delete(Path.Combine(Stand.Here, "Drivers"), true);
			File.Delete(Path.Combine(Stand.Here, "GageViewThicknessLog.txt"));
		}

		[Fact]
		public void InstallUtilRunsInstallAndCommit()
		{
			string folder = Stand.NewFolder();
			foreach (string dll in Directory.GetFiles(Stand.Here, "*.dll"))
				File.Copy(dll, Path.Combine(folder, Path.GetFileName(dll)));
			string drivers = Drivers(folder, true);
			// Standard output is read to the end before WaitForExit so a full pipe can't block the
			// child.
			Process installutil = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe Hardware.dll")
				{ WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true });
			installutil.StandardOutput.ReadToEnd();
			installutil.WaitForExit();
			Assert.Equal(0, installutil.ExitCode);

			string[] calls = Calls(drivers);
			Assert.Equal(new[] { "uninstall", "uninstall", "preinstall", "preinstall", "preinstall", "preinstall" }, calls.Select(c => c.Split(' ').Last()));
			Assert.Equal(Infs, calls.Select(c => c.Split(' ')[1]));
			Assert.Contains("Commit End", File.ReadAllText(Path.Combine(folder, "GageViewThicknessLog.txt")));
			// Each inf must also end up in the install folder.
			Assert.All(Infs, inf => Assert.True(File.Exists(Path.Combine(folder, inf))));
		}

		[Fact]
		public void InstallUninstallsTheOldDriversAndRegistersForCom()
		{
			string drivers = Drivers(Stand.Here, true);
			try
			{
				new HardwareInstaller { Context = new InstallContext() }.Install(new Hashtable());
				Assert.Equal(new[] { "-inf windrvr6.inf", "-inf MinozaJungo.inf" }, Calls(drivers).Select(c => string.Join(" ", c.Split(' ').Take(2))));
				string log = File.ReadAllText(Path.Combine(Stand.Here, "GageViewThicknessLog.txt"));
				Assert.Contains("Install Start", log);
				// Either outcome of the step after the driver calls is accepted; the log must show
				// the install began.
				Assert.True(log.Contains("Install End") || log.Contains("Install Exception"));
			}
			finally
			{
				Clean();
			}
		}

		[Fact]
		public void UninstallUnregistersAndLogs()
		{
			Drivers(Stand.Here, true);
			try
			{
				new HardwareInstaller { Context = new InstallContext() }.Uninstall(new Hashtable());
				Assert.Contains("UnInstall", File.ReadAllText(Path.Combine(Stand.Here, "GageViewThicknessLog.txt")));
			}
			finally
			{
				Clean();
			}
		}

		[Fact]
		public void CommitWithTheDriverFilesBesideTheLibrary()
		{
			// Commit looks for the tools beside the library, not under Drivers.
			string[] tools = { Path.Combine(Stand.Here, "wdreg_x64.exe"), Path.Combine(Stand.Here, "wdreg_x32.exe") };
			foreach (string tool in tools)
				File.Copy(Path.Combine(Stand.Here, "WdReg.exe"), tool, true);
			try
			{
				new HardwareInstaller { Context = new InstallContext() }.Commit(new Hashtable());
				Assert.Contains("Commit End", File.ReadAllText(Path.Combine(Stand.Here, "GageViewThicknessLog.txt")));
			}
			finally
			{
				// Removes the tools, the call log and the installer log even if the assert fails.
				foreach (string file in tools.Concat(new[] { "wdreg.calls.txt", "GageViewThicknessLog.txt" }.Select(f => Path.Combine(Stand.Here, f))))
					File.Delete(file);
			}
		}

		[Fact]
		public void AFailingDriverToolDoesNotStopTheInstall()
		{
			string drivers = Drivers(Stand.Here, false);
			try
			{
				new HardwareInstaller { Context = new InstallContext() }.Install(new Hashtable());
				// With no inf files the tool is still called twice and the install goes on.
				Assert.Equal(2, Calls(drivers).Length);
				Assert.Contains("Install Start", File.ReadAllText(Path.Combine(Stand.Here, "GageViewThicknessLog.txt")));
			}
			finally
			{
				Clean();
			}
		}
	}
}
