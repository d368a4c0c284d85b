/*
 * Runs as a .NET installer class during setup and drives an external driver-registration
 * executable once per INF argument string. Install first runs that tool with an uninstall option
 * for the first INF list, then registers this assembly for COM. Commit runs the tool with a
 * preinstall option for the device INF list and then copies the driver folder's files into the
 * application folder. Uninstall unregisters the assembly from COM. Each phase opens its own log
 * writer, which WriteToLogFile uses, and closes it at the end; Commit overwrites the log, while
 * Install and Uninstall append to it.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.ComponentModel;
using ObtaLio;
using System.Collections.Generic;


namespace CustomInstall
{
	[RunInstaller(true)]
	public class HardwareInstaller : System.Configuration.Install.Installer
	{
        /// <summary>
        /// Folder that holds both the INF files and the registration executable;
        /// SetApplicationInfPath sets it, and it is also the working directory for every tool run.
        /// </summary>
        private String infFileLocation;
        private String assemblyLocation;
        private string applicationLocation;
        private string logFilename;
        private string wdRegistrationExe;
        /// <summary>
        /// Stays null until a phase opens it; WriteToLogFile skips writing while it is null.
        /// </summary>
        private StreamWriter streamWriter = null;
        private List<string> jungoInfFileList = new List<string>();
        private List<string> deviceInfFileList = new List<string>();

        public HardwareInstaller()
        {
            // Each entry is the full argument text for one tool run; RunCommand appends a space
            // and the option, e.g. " -inf windrvr6.inf -silent -log
            // HardwareLibraryInstallDriverLog.txt " + " " + " uninstall".
            jungoInfFileList.Add(" -inf windrvr6.inf -silent -log HardwareLibraryInstallDriverLog.txt ");
            jungoInfFileList.Add(" -inf MinozaJungo.inf -silent -log HardwareLibraryInstallDriverLog.txt ");
            deviceInfFileList.Add(" -inf minozausbser.inf -silent -log HardwareLibraryInstallDriverLog.txt ");
            deviceInfFileList.Add(" -inf minozausbwin.inf -silent -log HardwareLibraryInstallDriverLog.txt ");
            deviceInfFileList.Add(" -inf minozaepoch1000.inf -silent -log HardwareLibraryInstallDriverLog.txt ");
            deviceInfFileList.Add(" -inf minozaepochxt.inf -silent -log HardwareLibraryInstallDriverLog.txt ");
        }
        /*-------------------------------------------------------------------------------------
         Function:		Commit
         Description:	Override for Installer.Commit
         Parameters:	IDictionary 

         Returns:		Void 
        -------------------------------------------------------------------------------------*/
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            // The log path is computed here because the writer is opened before InstallDevices
            // calls SetApplicationInfPath.
            assemblyLocation = this.GetType().Assembly.Location;
            applicationLocation = Path.GetDirectoryName(assemblyLocation);
            logFilename = Path.Combine(applicationLocation, "GageViewThicknessLog.txt");
            // The false argument truncates any log left by an earlier Install phase.
            streamWriter = new System.IO.StreamWriter(logFilename, false);
            WriteToLogFile("OnAfterInstall Start: ");
            // InstallDevices also sets infFileLocation, which
            // CopyDriverFilesToApplicationDirectory below depends on, so these two calls must stay
            // in this order.
            InstallDevices(true);
            WriteToLogFile("OnAfterInstall End:   ");
            CopyDriverFilesToApplicationDirectory(true);
            WriteToLogFile("Commit End:   ");
            streamWriter.Close();
            
        }


        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            // Must run first: it sets logFilename for the writer and the tool path and working
            // folder used by UninstallJungo.
            SetApplicationInfPath();
            streamWriter = new System.IO.StreamWriter(logFilename, true);
            // This runs before the try block, so any exception it raises is not caught or logged
            // here.
            UninstallJungo();

            try
            {
                WriteToLogFile("Install Start: ");
                RegistrationServices regAssembly =  new RegistrationServices();
                // SetCodeBase records the assembly's file location in the registration;
                // RegisterAssembly returns false when it registered no types.
                if (!regAssembly.RegisterAssembly(this.GetType().Assembly, AssemblyRegistrationFlags.SetCodeBase))
                {
                    WriteToLogFile("Failed To Register for COM");
                }
                WriteToLogFile("Install End:   " + DateTime.Now.ToLongDateString());
            }
            catch (Exception err)
            {
                // The exception is only logged and not rethrown, so the install phase still
                // completes.
                WriteToLogFile("Install Exception: " + err.Message + " Please try again");
            }
            streamWriter.Close();
        }

        public override void Uninstall(IDictionary savedState)
        {
            SetApplicationInfPath();
            streamWriter = new System.IO.StreamWriter(logFilename, true);

            try
            {
                // base.Uninstall runs inside the try, so its exceptions are logged and swallowed
                // as well.
                base.Uninstall(savedState);
                RegistrationServices regAssembly = new RegistrationServices();
                if (!regAssembly.UnregisterAssembly(this.GetType().Assembly))
                {
                    // Written directly to the writer, so these lines carry no date prefix, unlike
                    // WriteToLogFile entries.
                    streamWriter.WriteLine("Failed To Unregister for COM");
                    // The writer stays open, so the catch below logs the failure and closes it.
                    throw new InstallException("Failed To Unregister for COM");
                }
                streamWriter.WriteLine("UnInstall End:");
            }
            catch (Exception err)
            {
                streamWriter.WriteLine("UnInstall Exception: " + err.Message + " Please try again");
            }
            streamWriter.Close();
        }

        private void UninstallJungo()
        {
            // The leading space separates the option from the argument text when RunCommand
            // concatenates them.
            string  installOption = " uninstall";

            foreach (string str in jungoInfFileList)
            {
                RunCommand(wdRegistrationExe, infFileLocation, str, installOption);
            }
        }

        /// <summary>
        /// Writes to the log before setting paths, so the caller must have opened the writer
        /// already; boolInstall is not read.
        /// </summary>
        public void InstallDevices(bool boolInstall)
        {
            WriteToLogFile("RunInfRegistration Start: ");
            // Recomputes the paths so the loop below and any later copy step work even when
            // Install ran in a separate process.
            SetApplicationInfPath();
            string installOption = " preinstall";

            foreach (string str in deviceInfFileList)
            {
                RunCommand(wdRegistrationExe, infFileLocation, str, installOption);
            }
        }

        private void RunCommand(String filename, String workingDirectory, String arguments, string installOption)
        {
            Process p = new Process();
            // The working directory is the INF folder, so the relative INF names in the arguments
            // are resolved there.
            p.StartInfo = new ProcessStartInfo
                              {FileName = filename, WorkingDirectory = workingDirectory, Arguments = arguments + " " + installOption};
            p.Start();
            // Blocks until the tool exits, so the INF entries are processed one at a time in list
            // order.
            p.WaitForExit();
        }
        private void SetApplicationInfPath()
        {
            assemblyLocation = this.GetType().Assembly.Location;
            applicationLocation = Path.GetDirectoryName(assemblyLocation);
            logFilename = Path.Combine(applicationLocation, "GageViewThicknessLog.txt");
            // Prefers the Drivers\WinUsb subfolder under the assembly's folder and falls back to
            // the assembly folder itself when that subfolder is absent.
            infFileLocation = Path.Combine(Path.GetDirectoryName(assemblyLocation), "Drivers", "WinUsb");
            if (!Directory.Exists(infFileLocation))
            {
                // GetDirectoryName returns null for a root path; the fallback is then an empty
                // string.
                infFileLocation = Path.GetDirectoryName(assemblyLocation) ?? "";
            }
            // Chooses the x64 or x32 executable according to COSVersionInfo.IsWin64Bit; it must
            // sit in the folder chosen above.
            wdRegistrationExe = Path.Combine(infFileLocation, COSVersionInfo.IsWin64Bit ? "wdreg_x64.exe" : "wdreg_x32.exe");                
        }

        private void CopyDriverFilesToApplicationDirectory(bool boolCopy)
        {
            // infFileLocation must already be set by SetApplicationInfPath. If it fell back to the
            // application folder, the files are already there and nothing is copied or deleted.
            if (Path.GetFullPath(infFileLocation) == Path.GetFullPath(applicationLocation))
                return;
            // Handles every file in the driver folder; with boolCopy true it overwrites same-named
            // files in the application folder, and with false it deletes only the matching copies
            // that exist.
            DirectoryInfo dir = new DirectoryInfo(infFileLocation);
            FileInfo[] files = dir.GetFiles("*.*");
            foreach (FileInfo inFile in files)
            {
                string outFile = Path.Combine(applicationLocation, inFile.Name);
                if (boolCopy)
                {
                    File.Copy(inFile.FullName, outFile, true);
                    WriteToLogFile("CopyDriverFilesToApplicationDirectory: Copying File: " + inFile.FullName);
                }
                else
                {
                    if (File.Exists(outFile))
                    {
                        File.Delete(outFile);
                        // The logged name is the source path, not the deleted target.
                        WriteToLogFile("CopyDriverFilesToApplicationDirectory: Deleting File: " + inFile.FullName);
                    }
                }
                
            }
        }

        private void WriteToLogFile(string message)
        {
            if (streamWriter != null)
            {
                // ToLongDateString gives only the date, so entries from the same day carry no time
                // of day.
                streamWriter.WriteLine(DateTime.Now.ToLongDateString() + ":    " + message);
            }
        }
	}
}
