// Stand-in for OpenNETCF.Desktop.Communication's RAPI class, which reaches a Windows CE unit's
// file system through ActiveSync. ActiveSync cannot be had here: the unit's file system is the
// folder named by the environment variable CE_DEVICE_ROOT, and the unit is present when that
// folder exists. The file calls act on that folder for real.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
	public class RAPIException : Exception
	{
		public RAPIException(string message) : base(message) { }
	}

	public class RAPI
	{
		private bool m_connected;

		private static string Root
		{
			get { return Environment.GetEnvironmentVariable("CE_DEVICE_ROOT"); }
		}

		public bool DevicePresent
		{
			get { return !string.IsNullOrEmpty(Root) && Directory.Exists(Root); }
		}

		public bool Connected
		{
			get { return m_connected; }
		}

		public void Connect(bool waitForInit)
		{
			if (!DevicePresent) throw new RAPIException("No device is present.");
			m_connected = true;
		}

		public void Disconnect()
		{
			m_connected = false;
		}

		// A unit path such as "\Windows\a.dll" names Root/Windows/a.dll; its parts match
		// case-insensitively, as on the unit.
		public static string LocalPath(string devicePath)
		{
			string path = Root;
			foreach (string part in devicePath.Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string next = Path.Combine(path, part);
				if (Directory.Exists(path) && !File.Exists(next) && !Directory.Exists(next))
					foreach (string entry in Directory.GetFileSystemEntries(path))
						if (string.Equals(Path.GetFileName(entry), part, StringComparison.OrdinalIgnoreCase))
							next = entry;
				path = next;
			}
			return path;
		}

		private void Require()
		{
			if (!m_connected) throw new RAPIException("Not connected to the device.");
		}

		public bool DeviceFileExists(string remoteFileName)
		{
			Require();
			return File.Exists(LocalPath(remoteFileName));
		}

		public void CopyFileToDevice(string localFileName, string remoteFileName)
		{
			Require();
			File.Copy(localFileName, LocalPath(remoteFileName), true);
		}
	}
}
