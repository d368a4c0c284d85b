// Stand-in for Jungo's driver registration tool (wdreg_x64.exe / wdreg_x32.exe), which exists
// only for Windows. The installer finds it as Drivers/WinUsb/wdreg_x64.exe (or _x32) beside the
// library; copied there, it appends each call's arguments to wdreg.calls.txt in its own folder and
// exits 0. Like the tool, it fails (exit 1) when the .inf file it is given is not in the working
// folder.
using System;
using System.IO;

class Program
{
	static int Main(string[] args)
	{
		string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
		File.AppendAllText(Path.Combine(folder, "wdreg.calls.txt"), string.Join(" ", args) + Environment.NewLine);
		int inf = Array.IndexOf(args, "-inf");
		if (inf < 0 || inf + 1 >= args.Length || !File.Exists(Path.Combine(Environment.CurrentDirectory, args[inf + 1])))
		{
			Console.Error.WriteLine("wdreg: cannot find the INF file");
			return 1;
		}
		return 0;
	}
}
