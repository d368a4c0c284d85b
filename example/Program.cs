using System;
using System.IO;
using System.Threading;
using Hardware;

// Names one instrument in the default profile, starts the devices the profile lists and, when
// the instrument answers, reads its version and file directory.
// Usage: Example.exe "<device name>" "<port>", e.g. Example.exe "37DL PLUS" COM1:
class Program
{
	static int Main(string[] args)
	{
		string strName = args.Length > 0 ? args[0] : "37DL PLUS";
		string strComm = args.Length > 1 ? args[1] : "COM1:";
		File.WriteAllText(ObtaLio.FileUtility.GetCommonApplicationDataFile(),
			"<Profile><Devices><Device><Name>" + strName + "</Name><Communication>" + strComm
			+ "</Communication></Device></Devices></Profile>");

		DeviceManager manager = new DeviceManager();
		ManualResetEvent done = new ManualResetEvent(false);
		manager.OnDeviceInitHandler += (source, strStatus) => Console.Write(strStatus);
		manager.OnDeviceInitDone += source => done.Set();
		manager.InitializeDevices();
		done.WaitOne();

		Device device = manager.FindDevice(strName);
		if (device == null)
		{
			Console.WriteLine("No " + strName + " answered on " + strComm + ".");
			return 1;
		}
		Console.WriteLine("Version: " + device.GageVersion);
		foreach (string strFile in device.ReadDeviceDirectory() ?? new string[0])
			Console.WriteLine("File: " + strFile);
		manager.CloseDevices();
		return 0;
	}
}
