/*
 * Controls a Windows Mobile device from the PC over two channels: RAPI calls into rapi.dll that
 * start code on the device and copy files, and a local socket server that exchanges XML-serialized
 * Remoting.cMethod messages with a client on the device. Init starts that server and invokes a
 * device DLL export so the device connects back. Each request method resets _asyncEvent, sends one
 * cMethod, and waits with a timeout for NotifyCallback to store the reply in the shared command
 * and objData fields and set the event; a reply counts only when its command, and for most
 * requests its parameter, match the request. bOldGage selects one of two XML formats and is
 * cleared when the device announces cmd_Discover. File-type GetValue requests add a phase that
 * polls the device until its file is ready, then copies the file, or unpacks it as a zip, onto the
 * PC.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Sockets;
using System.Xml;
using System.Xml.Serialization;


namespace LormeFen
{
    /// <summary>
    /// COM clients reach this class only through ILormeFen, because no class interface is
    /// generated. Public members not on that interface are visible to .NET callers only.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("3B7143A0-355A-42bd-B64E-C9A828F024C1")]

    public class LormeFen : ILormeFen
    {
        #region "Declartions"

        /// <summary>
        /// Mirrors the native record that CeCreateProcess fills through its ref argument;
        /// sequential order and 4-byte packing must match the native layout, or the handles and IDs
        /// land in the wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;         // handle to the new process
            public IntPtr hThread;          // handle to the primary thread
            public int dwProcessID;         // Windows Mobile's process ID
            public int dwThreadID;          // Windows Mobile's thread ID

            /// <summary>
            /// The bool argument's value is never read; the constructor zeroes all four fields,
            /// which is the state CreateProcess passes in by ref.
            /// </summary>
            public PROCESS_INFORMATION(bool NewInstance)
            {
                this.hProcess = IntPtr.Zero;
                this.hThread = IntPtr.Zero;
                this.dwProcessID = 0;
                this.dwThreadID = 0;
            }
        }

        /// <summary>
        /// Explicit offsets 0, 4 and 8 put each pointer directly after the previous 4-byte field,
        /// which matches the native layout only when pointers are 4 bytes wide.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        struct RAPIINIT
        {
            /// <summary>
            /// CeRapiInitEx expects cbsize to hold the struct size; InitDevice fills it from
            /// Marshal.SizeOf, which gives 12 when pointers are 4 bytes.
            /// </summary>
            [FieldOffset(0)]
            public int cbsize;
            /// <summary>
            /// Filled by CeRapiInitEx with an event handle that is signaled when the connection
            /// attempt ends; InitDevice waits on it, and hrRapiInit receives the connection result
            /// code.
            /// </summary>
            [FieldOffset(4)]
            public IntPtr heRapiInit;
            [FieldOffset(8)]
            public IntPtr hrRapiInit;
        }

        /// <summary>
        /// Starts the device connection without blocking; completion is reported through the event
        /// handle in RAPIINIT rather than by waiting here.
        /// </summary>
        [DllImport("rapi.dll")]
        static extern uint CeRapiInitEx(ref RAPIINIT pRapiInit);

        /// <summary>
        /// Blocking form of connection setup, with no timeout argument; GetFiles and CopyFromDevice
        /// use it, while Invoke and CreateProcess go through InitDevice to bound the wait.
        /// </summary>
        [DllImport("rapi.dll")]
        public static extern int CeRapiInit();

        /// <summary>
        /// Each method that opens a RAPI session calls this on its exit paths, so the next call
        /// starts from a fresh init.
        /// </summary>
        [DllImport("rapi.dll")]
        public static extern int CeRapiUninit();

        /// <summary>
        /// Launches a program on the device; the native call returns nonzero on success and fills
        /// the PROCESS_INFORMATION passed by ref.
        /// </summary>
        [DllImportAttribute("rapi.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        internal static extern Int32 CeCreateProcess(string pszImageName, string pszCmdLine,
            IntPtr psaProcess, IntPtr psaThread, Int32 fInheritHandles, Int32 fdwCreate,
            IntPtr pvEnvironment, IntPtr pszCurDir, IntPtr psiStartInfo, ref PROCESS_INFORMATION pi);

        /// <summary>
        /// Loads a DLL on the device and calls one of its exports; a zero stream pointer selects
        /// block mode, in which any output comes back through pcbOutput and ppOutput.
        /// </summary>
        [DllImportAttribute("rapi.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern Int32 CeRapiInvoke(string pDllPath, string pFunctionName, UInt32 cbInput, IntPtr pInput, out UInt32 pcbOutput, out IntPtr ppOutput, IntPtr ppIRAPIStream, UInt32 dwReserved);

        /// <summary>
        /// COM IStream extended with two calls that read or change a RAPI stream setting chosen by
        /// RAPISTREAMFLAG.
        /// </summary>
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IRAPIStream : System.Runtime.InteropServices.ComTypes.IStream
        {
            int GetRapiStat(RAPISTREAMFLAG flag, out uint dwValue);

            int SetRapiStat(RAPISTREAMFLAG flag, uint dwValue);
        }

        public enum RAPISTREAMFLAG : int
        {
            /// <summary>
            /// The only flag value; it selects the read timeout for GetRapiStat and SetRapiStat.
            /// </summary>
            STREAM_TIMEOUT_READ = 0

        };

        /// <summary>
        /// Returns nonzero on success and reports the byte count through lpNumberOfbytesRead; a
        /// successful read of zero bytes marks end of file, which ends the copy loop in
        /// CopyFromDevice.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern int CeReadFile(IntPtr hFile, Byte[] lpBuffer,
                                            int nNumberOfbytesToRead,
                                            ref int lpNumberOfbytesRead, int lpOverlapped);
        /// <summary>
        /// Opens a file on the device; on failure it returns INVALID_HANDLE_VALUE (-1), which
        /// CopyFromDevice tests.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CeCreateFile(string lpFileName, uint dwDesiredAccess,
                    int dwShareMode, int lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, int hTemplateFile);
        [DllImport("rapi.dll")]
        private static extern int CeCloseHandle(IntPtr hObject);

        /// <summary>
        /// Native find-data record filled by CeFindFirstFile and CeFindNextFile; field order and
        /// sizes must match the native layout, and GetFiles reads only dwFileAttributes and
        /// cFileName.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CE_FIND_DATA
        {
            public int dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public int nFileSizeHigh;
            public int nFileSizeLow;
            public int dwOID;
            /// <summary>
            /// The name is marshaled from an inline buffer of 260 UTF-16 characters, and the string
            /// ends at the first null.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
        }
        /// <summary>
        /// Two 32-bit halves of a 64-bit timestamp, kept as ints so the struct occupies 8 bytes
        /// inside CE_FIND_DATA.
        /// </summary>
        private struct FILETIME
        {
            public int dwLowDateTime;
            public int dwHighDateTime;
        }

        /// <summary>
        /// Returns INVALID_HANDLE_VALUE when the pattern matches nothing or the directory is
        /// missing; any other handle must be released with CeFindClose.
        /// </summary>
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CeFindFirstFile(string lpFileName, ref CE_FIND_DATA lpFindFileData);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeFindNextFile(IntPtr hFindFile, ref CE_FIND_DATA lpFindFileData);
        [DllImport("rapi.dll", CharSet = CharSet.Unicode)]
        private static extern bool CeFindClose(IntPtr hFindFile);

        /// <summary>
        /// Win32 values passed to CeCreateFile or used to test results: OPEN_EXISTING makes the
        /// open fail when the file is absent, and GENERIC_READ asks for read-only access.
        /// </summary>
        private const int ERROR_SUCCESS = 0;
        private const int OPEN_EXISTING = 3;
        private const int INVALID_HANDLE_VALUE = -1;
        private const int FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private const uint GENERIC_READ = (0x80000000);

        /// <summary>
        /// Connects to the device with a 5 s limit, calls FunctionName in the device DLL at
        /// DLLPath, then ends the RAPI session. Returns the call's result code, or -1 when the
        /// device could not be reached; Init and StartScanning treat only -1 as failure.
        /// </summary>
        public static int Invoke(string DLLPath, string FunctionName, byte[] InputData)
        {    
            UInt32 i;
            IntPtr pinput;
            pinput = new IntPtr();
            try
            {
                // On success InitDevice leaves the RAPI session open, so it is closed right after
                // the call.
                if (InitDevice(5 * 1000))
                {
                    IntPtr output;
                    // Passes zero input bytes and a zero stream pointer, so the export runs in
                    // block mode.
                    Int32 hr = CeRapiInvoke(DLLPath, FunctionName, 0, (IntPtr)0, out i, out output, pinput, 0);
                   
                    CeRapiUninit();
                    return hr;
                }
                return -1;

            }
            finally
            {

            }
        }

        /// <summary>
        /// Starts FileName on the device with CommandLine as its arguments, provided the device
        /// answers within 5 s; if it does not, the method returns without trying.
        /// </summary>
        public static void CreateProcess(string FileName, string CommandLine)
        {            
            PROCESS_INFORMATION pi = new PROCESS_INFORMATION(true);
            int hr = 0;
            if (InitDevice(5 * 1000))
            {
                // No inherited handles, no creation flags, and default environment, directory and
                // startup info; the native call fills pi with the new process's handles and IDs.
                hr = CeCreateProcess(FileName, CommandLine, IntPtr.Zero,
                            IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref pi);
                
                hr = CeRapiUninit();
               
            }
        }

        /// <summary>
        /// Lists one device directory without recursing: returns the names of entries that are not
        /// directories and puts directory names into strDir. Names are bare, with no directory
        /// prefix. When the directory is missing or empty, both arrays come back empty.
        /// </summary>
        public static string[] GetFiles(string remoteDirectory,ref string[] strDir)
        {
            try
            {
                // Connects without a time limit; the outer finally block ends the session on every
                // exit path, including exceptions.
                CeRapiInit();

                System.Collections.Generic.List<string> fileList = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> dirList = new System.Collections.Generic.List<string>();

                CE_FIND_DATA findData = new CE_FIND_DATA();
                // The \* pattern matches every entry in the directory, e.g. "\Temp" becomes
                // "\Temp\*".
                IntPtr handle = CeFindFirstFile(remoteDirectory + @"\*", ref findData);
                if (handle != new IntPtr(INVALID_HANDLE_VALUE))
                {
                    try
                    {
                        do
                        {
                            // Bit 0x10 is the directory attribute: entries without it go to
                            // fileList, and entries with it go to dirList.
                            if ((findData.dwFileAttributes & 0x10) != 0x10)
                                fileList.Add(findData.cFileName);
                            else if ((findData.dwFileAttributes & 0x10) == 0x10)
                                dirList.Add(findData.cFileName);
                        } while (CeFindNextFile(handle, ref findData));
                    }
                    finally
                    {
                        // Releases the search handle even if adding to a list throws; this is
                        // reached only when the handle is valid.
                        CeFindClose(handle);
                    }
                }
                // strDir is replaced on every normal return, so callers get a non-null, possibly
                // empty array.
                strDir = dirList.ToArray();
                return fileList.ToArray();
            }
            finally
            {
                CeRapiUninit();
            }
        }

        /// <summary>
        /// Mirrors a device folder tree onto the PC: the target folder is wiped and recreated, each
        /// file is copied with CopyFromDevice, and each subdirectory is handled by a recursive
        /// call.
        /// </summary>
        public static void CopyFolderFromDevice(string sourcepath,string targetpath)
        {
            
            // The trailing separator lets device names be appended directly, e.g. "\Data\" +
            // "a.txt" gives "\Data\a.txt"; local paths are joined with Path.Combine.
            sourcepath += @"\";

            DirectoryInfo sourceDir = new DirectoryInfo(sourcepath);            
            DirectoryInfo targetDir = new DirectoryInfo(targetpath);
            
            // Deletes any existing target folder with all its contents first, so the result holds
            // only what the device folder holds.
            if (Directory.Exists(targetDir.FullName))
            {
                Directory.Delete(targetDir.FullName, true);
            }
            Directory.CreateDirectory(targetDir.FullName);
            string[] fileArray,dirArray=null;

            // GetFiles fills dirArray through its ref parameter, so it is non-null for the second
            // loop.
            fileArray= GetFiles(sourcepath,ref dirArray );                        
            for (int i = 0; i < fileArray.Length; i++)
            {
                // Example: with sourcepath "\Data" and targetpath "C:\out", file "a.txt" is read
                // from "\Data\a.txt" and written to "C:\out\a.txt".
                CopyFromDevice(sourcepath+ fileArray[i], Path.Combine(targetpath, fileArray[i]));
            }

            for (int i = 0; i < dirArray.Length; i++)
            {
                Directory.CreateDirectory(Path.Combine(targetpath, dirArray[i]));
                // For subfolder "Sub" the recursive call receives "\Data\Sub", adds its own
                // separator, and deletes and recreates the folder made on the line above before
                // filling it.
                CopyFolderFromDevice(sourcepath +  dirArray[i], Path.Combine(targetpath, dirArray[i]));
            }
        }

        /// <summary>
        /// Copies one device file to a local path in 4096-byte chunks, using its own RAPI session.
        /// Returns true only when every checked read succeeded and the local file exists
        /// afterwards; a failed step closes what was opened and returns false.
        /// </summary>
        public static bool CopyFromDevice(string remote_file, string local_file)
        {

            // CeRapiInit returns 0 (ERROR_SUCCESS) on success; any other code ends the copy before
            // anything is opened.
            bool bContinue = (CeRapiInit() == ERROR_SUCCESS);
            if (!bContinue)
            {                
                return false;
            }
            IntPtr rf;
            // Opens the file read-only with share mode 0, and fails rather than creating it when
            // the remote file does not exist.
            rf = CeCreateFile(remote_file, GENERIC_READ, 0, 0, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, 0);
            bContinue = (rf.ToInt32() != INVALID_HANDLE_VALUE);
            if (!bContinue)
            {
                CeRapiUninit();
                return false;
            }
            FileStream fls;
            try
            {
                // FileMode.Create overwrites an existing local file; any exception while opening
                // it becomes a false return.
                fls = new FileStream(local_file, FileMode.Create, FileAccess.Write);
            }
            catch
            {
                CeRapiUninit();
                return false;
            }
            int bytesRead = 0;
            int BUFFER_SIZE = 4096;
            byte[] buffer = new byte[BUFFER_SIZE];
            // Primes the loop: if this first read yields no bytes, the loop is skipped and an
            // empty local file results.
            CeReadFile(rf, buffer, BUFFER_SIZE, ref bytesRead, 0);
            while (bytesRead > 0)
            {
                fls.Write(buffer, 0, bytesRead);
                // Each later read must succeed. A read of zero bytes ends the loop normally, while
                // a failed read closes both files and returns false, leaving a partial local file.
                bContinue = (CeReadFile(rf, buffer, BUFFER_SIZE, ref bytesRead, 0) != 0);
                if (!bContinue)
                {
                    CeCloseHandle(rf);
                    fls.Close();
                    CeRapiUninit();
                    return false;
                }
            }
            CeCloseHandle(rf);
            fls.Flush();
            fls.Close();
            CeRapiUninit();
            // The final result is true only if the local file is present after closing.
            bContinue = File.Exists(local_file);
            if (!bContinue)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a RAPI connection and waits up to nTimeout milliseconds for it. Returns true with
        /// the session still open, so the caller must call CeRapiUninit; on timeout it ends the
        /// session itself and returns false.
        /// </summary>
        public static bool InitDevice(int nTimeout)
        {            
            RAPIINIT rapiinit = new RAPIINIT();
            rapiinit.cbsize = Marshal.SizeOf(rapiinit);
            uint hr = CeRapiInitEx(ref rapiinit);

            ManualResetEvent manual = new ManualResetEvent(false);
            // Wraps the native event from RAPIINIT with ownsHandle true, so the wait handle owns
            // that handle and closes it when released.
            manual.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(rapiinit.heRapiInit, true);
            
            // The wait ends when the event is signaled or the time runs out; Invoke and
            // CreateProcess pass 5000, which gives 5 s.
            if (!manual.WaitOne(nTimeout, true))
            {
                CeRapiUninit();                
                return false;
            }
            else
            {                
                return true;
            }           
        }
        #endregion
        #region "Local Declartions"
        /// <summary>
        /// Socket server shared by all requests; created on the first Init and kept for later Init
        /// and Stop calls.
        /// </summary>
        private Server serv;
        /// <summary>
        /// When true, the methods that exchange messages with the device return their default
        /// result without sending, and Init creates the server without starting it.
        /// </summary>
        public bool bSimulate = false;        
        /// <summary>
        /// Last status text, set by NotifyCallback and by timeouts in GetValueDriver and TestDPRam.
        /// </summary>
        string strStatus;
        /// <summary>
        /// command is the reply slot the request methods read, and it is set only for ReceivedData
        /// and ReceivedScanData; _notifyCommand records every notification, whatever its kind.
        /// </summary>
        NotifyCommand _notifyCommand, command; 
        /// <summary>
        /// objData holds the payload that matches command: the received XML string for
        /// ReceivedData, or the raw buffer for ReceivedScanData.
        /// </summary>
        Object _notifyData, objData;
        /// <summary>
        /// Created signaled. Every request resets it before sending, and NotifyCallback sets it
        /// when a reply or scan data arrives, so a true WaitOne means data came in after the reset.
        /// </summary>
        private System.Threading.ManualResetEvent _asyncEvent = new System.Threading.ManualResetEvent(true);

        /// <summary>
        /// Device-side path of the last file the device reported ready; used by GetValue and
        /// CopyFromDevice().
        /// </summary>
        string strDeviceFile;
        /// <summary>
        /// Local destination taken from the last field of a file request's value in GetValueDriver;
        /// it is a folder when the request was param_FileExport.
        /// </summary>
        string strPCFile;
        /// <summary>
        /// True until the device sends a message containing cmd_Discover, after which it stays
        /// false. While false, the newer XML format is used, and only the reply's bIsRapiCommand
        /// flag starts a file transfer.
        /// </summary>
        bool bOldGage=true;

      
        /// <summary>
        /// Outer parameter of the file request being polled; while it is param_FileExport,
        /// GetValueDriver waits without limit for param_RawDataFileReady.
        /// </summary>
        string strParentParamType= "param_Unknown";

#endregion
        #region "Methods"
        public LormeFen()
        {
            bSimulate = false;
        }

        /// <summary>
        /// Starts the local socket server on port 20248 and asks the device to start its remoting
        /// client, which then connects back. Returns false when the port could not be listened
        /// on, or when the device could not be reached within 5 s; the server is then stopped
        /// again.
        /// </summary>
        public bool Init()
        {            
            byte[] pData = new byte[10];
            if (serv == null)
            {
                serv = new Server(20248, "Server", "attr");
                // The handler is attached only when the server is created, so repeated Init calls
                // do not attach it twice.
                serv.Notify += new Server.NotifyEventHandler(NotifyCallback);

                // In simulation the server is created, but it is not started and the device is not
                // contacted, and Init returns true.
                if (bSimulate)
                {
                }
                else
                {
                    if (!serv.Start())
                        return false;
                    // Clears the initially set event so a request cannot mistake that state for a
                    // reply.
                    _asyncEvent.Reset();

                    if (Invoke(@"\windows\panrapi.dll", "PANStartRemotingClient", pData) == -1)
                    {
                        Stop();
                        return false;
                    }                        
                }
            }
            else
            {
                // Later calls restart the existing server and ask the device to connect again.
                if (!serv.Start())
                    return false;
                _asyncEvent.Reset();
                if (Invoke(@"\windows\panrapi.dll", "PANStartRemotingClient", pData) == -1)
                {
                    Stop();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Asks the device, through the same DLL that Init uses, to start its scanning client;
        /// returns false only when the device could not be reached within 5 s.
        /// </summary>
        public bool StartScanning()
        {
            byte[] pData = new byte[10];
            if (Invoke(@"\windows\panrapi.dll", "PANStartScanningClient", pData) == -1)
                return false;
            return true;
        }

        /// <summary>
        /// Stops the server but keeps the object, so a later Init can restart it; always returns
        /// true.
        /// </summary>
        public bool Stop()
        {
            if (serv != null)
            {
                serv.Stop();
            }
            return true;
        }      

        /// <summary>
        /// Returns null whether or not bSimulate is set.
        /// </summary>
        public Int32[] QuaryParameterTypes()
        {
            if (bSimulate)
            {            
                return null;
            }
            else
                return null;
        }

        public string[] QuaryParameterNames()
        {
            if (bSimulate)
            {
                
            }                
            return null;
        }

        /// <summary>
        /// Asks the device to set strParam to strValue and returns the device's true or false
        /// answer. Empty strings or bSimulate give false without sending, and a null argument
        /// throws on its Length check.
        /// </summary>
        public bool SetValue(string strParam, string strValue)
        {
            bool bStatus = false;            
            string strMessage = "error";
            if (!bSimulate && (strValue.Length > 0) && (strParam.Length > 0))
            {
                Remoting.cMethod cMethod = new Remoting.cMethod();
                cMethod.strParamType = strParam;
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_SetValue;
                cMethod.oValue = strValue;                

                _asyncEvent.Reset();
                int nTimeout = 5000;
                // These parameters get 10 s to answer instead of 5 s.
                if (strParam == "param_Poke" || strParam == "param_MPoke" || strParam == "param_PokeIO" 
                    || strParam == "param_PokeEEPROM" || strParam == "param_GageOemInfo" 
                    || strParam == "param_SetEditParam")
                    nTimeout = 10000;
                if (Send(ref cMethod))
                {                    
                    // WaitOne returns false on timeout; true means only that some reply or scan
                    // data arrived after the reset.
                    bStatus = _asyncEvent.WaitOne(nTimeout, false);
                    if (bStatus)
                    {
                        // True needs a matching reply; a reply to another request gives false.
                        bStatus = false;
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod1 = DesirializeReceivedData(objData);
                            if ((cMethod1.strParamType == cMethod.strParamType) &&
                                (cMethod1.eReomtingCMD == Remoting.RemotingCMD.cmd_SetValue))
                            {
                                // bool.Parse accepts "True" or "False" in any case and throws
                                // FormatException for any other reply value, and that exception
                                // reaches the caller.
                                bStatus = bool.Parse(cMethod1.oValue.ToString());
                                return bStatus;
                            }
                        }
                    }
                    else
                    {
                        strMessage = "Time Out";
                    }
                    return bStatus;
                }
                else
                {
                    return bStatus;
                }
            }
            else
            {
                return bStatus;                
            }
        }

        /// <summary>
        /// Same request cycle as SetValue, but with cmd_Update and a fixed 2 s wait.
        /// </summary>
        public bool UpdateValue(string strParam, string strValue)
        {
            bool bStatus = false;
            string strMessage = "error";
            if (!bSimulate && (strParam.Length > 0) && (strValue.Length > 0))
            {
                Remoting.cMethod cMethod = new Remoting.cMethod();
                cMethod.strParamType = strParam;
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_Update;
                cMethod.oValue = strValue;                

                _asyncEvent.Reset();
                if (Send(ref cMethod))
                {             
                    bStatus = _asyncEvent.WaitOne(2000, false);
                    if (bStatus)
                    {
                        // True needs a matching reply; a reply to another request gives false.
                        bStatus = false;
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod1 = DesirializeReceivedData(objData);
                            if ((cMethod1.strParamType == cMethod.strParamType) &&
                                (cMethod1.eReomtingCMD == Remoting.RemotingCMD.cmd_Update))
                            {
                                bStatus = bool.Parse(cMethod1.oValue.ToString());
                                return bStatus;
                            }
                        }
                    }
                    else
                    {
                        strMessage = "Time Out";
                    }
                    return bStatus;
                }
                else
                {
                    return bStatus;
                }
            }
            else
            {
                return bStatus;
            }
        }

        /// <summary>
        /// A plain GetValueDriver request with the key-value flag set as asked; unlike the
        /// two-argument overload, it never waits for or copies a device file.
        /// </summary>
        public bool GetValue(string strParam, ref string strValue, bool bKeyValue)
        {
            Remoting.cMethod cMethod = new Remoting.cMethod();
            cMethod.bKeyValueFlag = bKeyValue;
            return GetValueDriver(strParam, ref strValue, ref cMethod);
        }

        /// <summary>
        /// Reads a parameter and, for file requests, completes the transfer. strValue carries the
        /// request's input in and the result out; for file requests that result is "True" after a
        /// successful copy or "RAPI Error" after a failed one.
        /// </summary>
        public bool GetValue(string strParam, ref string strValue)
        {
            
            Remoting.cMethod cMethod = new Remoting.cMethod();
            cMethod.bKeyValueFlag = false;

            bool bRet = GetValueDriver(strParam, ref strValue, ref cMethod);
            if (!bRet)
                return bRet;

            // A file request is one of the four listed parameters while bOldGage is true, or any
            // parameter whose reply set bIsRapiCommand.
            if ((bOldGage && (strParam == "param_RawData" || strParam == "param_Directory" ||
                strParam == "param_FileMeas" || strParam == "param_FileRead" )) || cMethod.bIsRapiCommand)
            {
                // GetValueDriver sets strValue to "True" only when the device accepted a file
                // request; any other value is returned unchanged.
                if (strValue.Contains(bool.TrueString) == false)
                    return bRet;

                // Sent as the input of the first poll, and it is the value the loop waits to see
                // change.
                strValue = "Processing";
                strParentParamType = strParam;                
                // Polls every 100 ms until the device answers something other than "Processing" or
                // a poll fails. Each poll uses GetValueDriver's timeout, which is unlimited during
                // param_FileExport.
                while (true)
                {
                    System.Threading.Thread.Sleep(100);                                   
                    bRet = GetValueDriver("param_RawDataFileReady", ref strValue,ref cMethod);                    
                    // The loop ends on a failed poll or on any answer other than "Processing",
                    // such as a device file path or "Error".
                    if ((!bRet) || (bRet && strValue != "Processing")) break;
                }
                
                // Stored so that CopyFromDevice() can repeat the copy later.
                strDeviceFile = strValue;
                if (!bRet || (strValue == "Error"))
                    return bRet;

                // Exported data arrives as a zip archive: it is copied to a fixed local file, then
                // unpacked into the folder strPCFile after that folder is wiped.
                if (strParam == "param_FileExport")
                {
                    try
                    {
                        // Any older archive at this path is deleted first, so a failed copy cannot
                        // leave a stale one to unpack.
                        string strZipFile = @"c:\Epoch1000.zip";
                        if (System.IO.File.Exists(strZipFile))
                            System.IO.File.Delete(strZipFile);
                        // If this copy leaves no archive, ZipFile.Read below throws and the catch
                        // sets bRet to false.
                        bRet = LormeFen.CopyFromDevice(strDeviceFile, strZipFile);

                        int n0 = System.Environment.TickCount;

                        if (System.IO.Directory.Exists(strPCFile))
                            System.IO.Directory.Delete(strPCFile, true);
                        // Status messages from the zip library go to zip.log in the current
                        // working directory; AutoFlush writes each one out at once.
                        StreamWriter sw = new StreamWriter("zip.log");
                        using (sw)
                        {
                            sw.AutoFlush = true;
                            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(strZipFile, new Ionic.Zip.ReadOptions { StatusMessageWriter = sw }))
                            {
                                string strBase = Path.GetFullPath(strPCFile);
                                // The prefix ends with a separator, so that for base "C:\out" a
                                // path such as "C:\outer\x" is not taken to lie inside it.
                                string strBasePrefix = strBase.EndsWith(Path.DirectorySeparatorChar.ToString())
                                    ? strBase : strBase + Path.DirectorySeparatorChar;
                                foreach (Ionic.Zip.ZipEntry entry in zip)
                                {
                                    // Every entry is checked before anything is extracted. With
                                    // base "C:\out", an entry "..\x.txt" resolves to "C:\x.txt"
                                    // and fails both tests; the IOException is caught below,
                                    // nothing is unpacked, and bRet becomes false.
                                    string strTarget = Path.GetFullPath(Path.Combine(strBase, entry.FileName));
                                    if (!strTarget.StartsWith(strBasePrefix, StringComparison.OrdinalIgnoreCase)
                                        && !string.Equals(strTarget, strBase, StringComparison.OrdinalIgnoreCase))
                                        throw new IOException("Zip entry lies outside the extraction folder: " + entry.FileName);
                                }
                                // Runs only after every entry passed the check, and extracts the
                                // whole archive under strPCFile.
                                zip.ExtractAll(strPCFile);
                            }
                        }

                        int n1 = System.Environment.TickCount;
                        bRet = true;
                    }
                    catch (System.Exception e)
                    {
                        // Any failure in the copy, delete, check or unpack ends as false, which
                        // the caller sees as "RAPI Error".
                        bRet = false;
                    }
                }
                else
                    bRet = LormeFen.CopyFromDevice(strDeviceFile, strPCFile);

                // Non-export file requests are copied directly from strDeviceFile to strPCFile,
                // and the outcome is reported through strValue as well as through the return
                // value.
                strValue = bRet ? bool.TrueString : "RAPI Error";
                return bRet;

            }
            else
                return bRet;
        }

        /// <summary>
        /// Sends one cmd_GetValue request for strParam and waits for the matching reply. Returns
        /// true with the reply's value in strValue, or, for an accepted file request, with "True"
        /// after recording the local destination in strPCFile. The reply's bIsRapiCommand is copied
        /// into oMethod, which is how GetValue learns of it.
        /// </summary>
        public bool GetValueDriver(string strParam, ref string strValue,ref Remoting.cMethod oMethod)
        {            
            Object oFormerData = new object();
            bool bStatus = false;
            // An empty strParam or bSimulate returns false without sending; a null strParam
            // throws.
            if (!bSimulate && strParam.Length > 0)
            {
                oMethod.strParamType = strParam;
                oMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_GetValue;
                // The caller's current strValue goes to the device as the request value.
                oMethod.oValue = strValue;

                // The default wait is 12 s. Peek parameters get 10 s, and polling
                // param_RawDataFileReady during a param_FileExport waits without limit (-1).
                int nTimeout = 12000;
                if (strParam == "param_Peek" || strParam == "param_PeekIO" || strParam == "param_PeekEEPROM")
                    nTimeout = 10000;
                if(strParam=="param_RawDataFileReady" && strParentParamType== "param_FileExport")
                    nTimeout = -1;

                _asyncEvent.Reset();
                if (Send(ref oMethod))
                {                    
                    bStatus = _asyncEvent.WaitOne(nTimeout, false);
                    if (bStatus)
                    {
                        bStatus = false;
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod2 = DesirializeReceivedData(objData);

                            // A reply for another parameter or command, such as a late answer to
                            // an earlier timed-out request, leaves bStatus false.
                            if ((cMethod2.strParamType == oMethod.strParamType) && (cMethod2.eReomtingCMD == Remoting.RemotingCMD.cmd_GetValue))
                            {
                                string strTemp = cMethod2.oValue.ToString();

                                oMethod.bIsRapiCommand = cMethod2.bIsRapiCommand;
                                bool bRawDirMeas =
                                    ( ( strParam == "param_RawData" || strParam == "param_Directory" || strParam == "param_FileMeas" ) 
                                   || strParam == "param_FileRead" );

                                // Contains is case-sensitive, so the device value must include
                                // "True" exactly; the listed parameters count as file requests
                                // only while bOldGage is true.
                                if (strTemp.Contains(bool.TrueString) && ( ( bOldGage && bRawDirMeas ) || oMethod.bIsRapiCommand ) )
                                {
                                    // The local destination is the last comma-separated field of
                                    // the caller's value: "x,y,C:\out\m.dat" gives "C:\out\m.dat",
                                    // and a value with no commas is used whole.
                                    string[] strArray = strValue.Split(new char[] { ',' });
                                    int nLen = strArray.Length;
                                    string strFile = strArray[nLen - 1];

                                    // Removes any local file of that name before the transfer
                                    // begins.
                                    if (System.IO.File.Exists(strFile))
                                        System.IO.File.Delete(strFile);

                                    strPCFile = strFile;
                                    strValue = bool.TrueString;
                                    return true;
                                }
                                else
                                {
                                    strValue = strTemp;
                                    return true;
                                }
                            }
                        }
                        else
                            return false;
                    }
                    else
                    {
                        // A timeout only records the status text; the method still returns false.
                        strStatus = "Time Out";
                    }
                    return bStatus;
                }
                else
                    return false;
            }
            else
                return bStatus;
        }

        /// <summary>
        /// Repeats the copy of the last device file to the last local destination, both recorded by
        /// earlier GetValue calls; before any such call, both paths are null.
        /// </summary>
        public bool CopyFromDevice()
        {
            return LormeFen.CopyFromDevice(strDeviceFile, strPCFile);
        }

        /// <summary>
        /// Array form of a plain read with a 1 s wait. On success element 0 is "True" and element 1
        /// is the value; on timeout element 0 is "Time Out"; after a mismatched reply, scan data or
        /// bSimulate, both elements stay null.
        /// </summary>
        public String[] GetValue(string strParam)
        {
            string[] sData = new string[2];
            Object oFormerData = new object();
            bool bStatus = false;
            if (!bSimulate)
            {
                Remoting.cMethod cMethod=new Remoting.cMethod();
                cMethod.strParamType = strParam;
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_GetValue;                
                
                _asyncEvent.Reset();
                if (Send(ref cMethod))
                {
                    bStatus = _asyncEvent.WaitOne(1000, false);
                    if (bStatus)
                    {
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod2 = DesirializeReceivedData(objData);
                            if ((cMethod2.strParamType == cMethod.strParamType) &&
                                (cMethod2.eReomtingCMD == Remoting.RemotingCMD.cmd_GetValue))
                            {                                                                
                                sData[1] = cMethod2.oValue.ToString();
                                sData[0] = true.ToString();
                                return sData;
                            }
                        }
                    }
                    else
                    {
                        sData[0] = "Time Out";
                    }
                }
                return sData;
            }
            else
            {
                return sData;
            }
        }

        /// <summary>
        /// Same as the array GetValue, but with the key-value flag set; an empty strParam returns
        /// the all-null array without sending.
        /// </summary>
        public String[] GetKeyValue(string strParam)
        {
            string[] sData = new string[2];
            Object oFormerData = new object();
            bool bStatus = false;
            if (!bSimulate && (strParam.Length > 0))
            {
                Remoting.cMethod cMethod = new Remoting.cMethod();
                cMethod.bKeyValueFlag = true;
                cMethod.strParamType = strParam;
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_GetValue;

                _asyncEvent.Reset();
                if (Send(ref cMethod))
                {
                    bStatus = _asyncEvent.WaitOne(1000, false);
                    if (bStatus)
                    {
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod2 = DesirializeReceivedData(objData);
                            if ((cMethod2.strParamType == cMethod.strParamType) &&
                                (cMethod2.eReomtingCMD == Remoting.RemotingCMD.cmd_GetValue))
                            {
                                sData[1] = cMethod2.oValue.ToString();
                                sData[0] = true.ToString();
                                return sData;
                            }
                        }
                    }
                    else
                    {
                        sData[0] = "Time Out";
                    }
                }
                return sData;
            }
            else
            {
                return sData;
            }
        }

        /// <summary>
        /// Sends a soft-key press for strParam and returns the device's true or false answer,
        /// waiting at most 1 s.
        /// </summary>
        public bool SendSoftKey(string strParam, int nKey)
        {
            bool bStatus = false;
            string strMessage = "error";
            if (!bSimulate && (strParam.Length > 0))
            {
                Remoting.cMethod cMethod = new Remoting.cMethod();
                cMethod.strParamType = strParam;
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_SendSoftKey;
                // The key number is sent reduced by one: nKey 3 goes out as 2.
                cMethod.oValue = nKey-1;

                _asyncEvent.Reset();
                if (Send(ref cMethod))
                {             
                    bStatus = _asyncEvent.WaitOne(1000, false);
                    if (bStatus)
                    {
                        // True needs a matching reply; a reply to another request gives false.
                        bStatus = false;
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod1 = DesirializeReceivedData(objData);
                            if ((cMethod1.strParamType == cMethod.strParamType) &&
                                (cMethod1.eReomtingCMD == Remoting.RemotingCMD.cmd_SendSoftKey))
                            {
                                bStatus = bool.Parse(cMethod1.oValue.ToString());
                                return bStatus;
                            }
                        }
                    }
                    else
                    {
                        strMessage = "Time Out";
                    }
                    return bStatus;
                }
                else
                {
                    return bStatus;
                }
            }
            else
            {
                return bStatus;
            }
        }

        /// <summary>
        /// Sends cmd_AutoXX for strParam with value 0 and returns the device's boolean answer,
        /// waiting up to 5 s.
        /// </summary>
        public bool SendAutoXX(string strParam)
        {
            bool bStatus = false;
            string strMessage = "error";
            if (!bSimulate && (strParam.Length > 0))
            {
                Remoting.cMethod cMethod = new Remoting.cMethod();
                cMethod.strParamType = strParam;
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_AutoXX;
                cMethod.oValue = 0;
                _asyncEvent.Reset();
                if (Send(ref cMethod))
                {                    
                    bStatus = _asyncEvent.WaitOne(5000, false);
                    if (bStatus)
                    {
                        // True needs a matching reply; a reply to another request gives false.
                        bStatus = false;
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod1 = DesirializeReceivedData(objData);
                            if ((cMethod1.strParamType == cMethod.strParamType) && (cMethod1.eReomtingCMD == Remoting.RemotingCMD.cmd_AutoXX))
                            {
                                bStatus = bool.Parse(cMethod1.oValue.ToString());
                                return bStatus;
                            }
                        }
                    }
                    else
                    {
                        strMessage = "Time Out";
                    }
                    return bStatus;
                }
                else
                {
                    return bStatus;
                }
            }
            else
            {
                return bStatus;
            }
        }

        /// <summary>
        /// Asks the device to run cmd_TestDPRam and returns true with the device's result text in
        /// strValue; returns false on timeout, on a scan-data reply or with bSimulate.
        /// </summary>
        public bool TestDPRam(ref string strValue)
        {
            bool bStatus = false;
            
            if (!bSimulate)
            {
                Remoting.cMethod cMethod = new Remoting.cMethod();                
                // No parameter is set, so the request carries cMethod's default strParamType,
                // param_VER.
                cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_TestDPRam;                

                _asyncEvent.Reset();
                if (Send(ref cMethod))
                {             
                    bStatus = _asyncEvent.WaitOne(5000, false);
                    if (bStatus)
                    {
                        // True needs a matching reply; a reply to another request gives false.
                        bStatus = false;
                        NotifyCommand n_Command = command;
                        if (n_Command == NotifyCommand.ReceivedData)
                        {
                            Remoting.cMethod cMethod1 = DesirializeReceivedData(objData);
                            // The reply is matched on its command alone.
                            if (cMethod1.eReomtingCMD == Remoting.RemotingCMD.cmd_TestDPRam)
                            {
                                strValue = cMethod1.oValue.ToString();
                                return true;
                            }
                        }                        
                    }
                    else
                    {
                        strStatus = "Time Out";
                    }
                    return bStatus;
                }
                else
                {
                    return bStatus;
                }                
            }
            else                
                return bStatus;
        }

        /// <summary>
        /// Serializes oMethod to XML and passes the bytes to the server with no target socket.
        /// Returns true whenever no exception is thrown; the answer arrives later through
        /// NotifyCallback.
        /// </summary>
        private bool Send(ref Remoting.cMethod oMethod)
        {
            XmlSerializer auth_serializer = new XmlSerializer(typeof(Remoting.cMethod));

            MemoryStream memStream = new MemoryStream();

            SerializeSendData(auth_serializer, memStream, oMethod);

            byte[] pMessageContent;
            pMessageContent = memStream.ToArray();

            serv.Send(null, pMessageContent);

            return true;
        }

        /// <summary>
        /// Writes method as XML into memStream, which the caller turns into bytes. Discover
        /// messages, and every message while bOldGage is true, use the serializer's own stream
        /// writer; the rest go through a UTF-8 XmlTextWriter.
        /// </summary>
        private void SerializeSendData(XmlSerializer serializer, MemoryStream memStream , Remoting.cMethod method)
        {
            if (method.eReomtingCMD == Remoting.RemotingCMD.cmd_Discover || bOldGage)
            {
                serializer.Serialize(memStream, method);
            }
            else
            {
                XmlTextWriter write_MemoryStream = new XmlTextWriter(memStream, System.Text.Encoding.UTF8);
                serializer.Serialize(write_MemoryStream, method);

                // Flush pushes the writer's buffered output into memStream before the caller reads
                // it.
                write_MemoryStream.Flush();

                MemoryStream ms1 = (MemoryStream)write_MemoryStream.BaseStream;
                string test = UTF8ByteArrayToString(ms1.ToArray());
            }

        }

        /// <summary>
        /// Rebuilds a cMethod from a received XML string, following SerializeSendData's two
        /// formats; malformed XML makes XmlSerializer throw InvalidOperationException, which
        /// reaches the request method.
        /// </summary>
        private Remoting.cMethod DesirializeReceivedData(Object data)
        {
            if (bOldGage)
            {
                XmlSerializer auth_serializer = new XmlSerializer(typeof(Remoting.cMethod));

                MemoryStream

                    memStream = new MemoryStream();

                XmlParserContext context = new XmlParserContext(null, null,
                                                                        null, XmlSpace.None);

                // Parses the string directly as an element fragment; with XmlResolver set to null,
                // external resources named in the XML are not fetched.
                XmlTextReader reader = new XmlTextReader(data.ToString(), XmlNodeType.Element, context);
                reader.XmlResolver = null;
                return (Remoting.cMethod)auth_serializer.Deserialize(reader);
            }
            else
            {
                XmlSerializer auth_serializer = new XmlSerializer(typeof(Remoting.cMethod));

                MemoryStream

                    memStream = new MemoryStream(StringToUTF8ByteArray(data.ToString()));

                XmlTextWriter write_MemoryStream = new XmlTextWriter(memStream, System.Text.Encoding.UTF8);

                // The newer format is read from the string's UTF-8 bytes.
                return (Remoting.cMethod)auth_serializer.Deserialize(memStream);
            }
        }

        private string UTF8ByteArrayToString(byte[] characters)
        {

            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetString(characters, 0, characters.Length);
        }

        private byte[] StringToUTF8ByteArray(string pXmlString)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(pXmlString);
        }

        /// <summary>
        /// Runs for every server notification and updates the shared state under a lock on this
        /// object. Connected answers with a discover message; ReceivedData saves a special file,
        /// switches the XML format or hands a reply to the waiting request; ReceivedScanData hands
        /// over raw bytes; Error stops the server. Exceptions are swallowed, so one thrown before
        /// the event is set leaves the waiting request to time out.
        /// </summary>
        private void NotifyCallback(NotifyCommand cmd, Object notifydata)
        {
            try
            {
                lock (this)
                {
                    _notifyCommand = cmd;
                    _notifyData = notifydata;

                    // notifydata must be a StateObject; any other type throws here and the catch
                    // drops the notification.
                    StateObject state = (StateObject)_notifyData;
                    switch (_notifyCommand)
                    {
                        case NotifyCommand.Connected:
                            XmlSerializer auth_serializer = new XmlSerializer(typeof(Remoting.cMethod));
                            strStatus = "Connected to client";

                            Remoting.cMethod cMethod = new Remoting.cMethod();
                            cMethod.eReomtingCMD = Remoting.RemotingCMD.cmd_Discover;
                            // The discover message carries this assembly's version in
                            // strParamType.
                            cMethod.strParamType = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

                            MemoryStream memStream = new MemoryStream();

                            SerializeSendData(auth_serializer, memStream, cMethod);

                            int n = System.Environment.TickCount;
                            // Sent directly to the socket that just connected, not through Send.
                            serv.Send(state.workSocket, memStream.ToArray());
                            break;
                        case NotifyCommand.SentData:
                            strStatus = "Sent Data";
                            break;
                        case NotifyCommand.ReceivedData:
                            
                            String Val = state.sb.ToString();
                            // Checked first: a message that mentions "EpochLT.exe" is written to a
                            // fixed XML file on drive C and wakes no request, even if it also
                            // contains cmd_Discover.
                            if (Val.Contains("EpochLT.exe") == true)
                            {
                                StreamWriter logfile = new StreamWriter(@"c:\EpochXT.exe.XML");
                                logfile.Write(Val);
                                logfile.Close();                            
                            }
                            else if (Val.Contains("cmd_Discover") == true)
                            {
                                // The device's discover answer switches this object and the
                                // server's static flag to the newer format; it wakes no request.
                                bOldGage = false;
                                Server.OldGage = false;
                            }
                            else
                            {
                                // Any other message becomes the reply: command and objData are
                                // stored before Set, so the woken request reads this message.
                                command = NotifyCommand.ReceivedData;
                                objData = Val;
                                strStatus = "Data Received";
                                _asyncEvent.Set();
                            }

                            break;
                        // Scan data also wakes the waiting request, which then finds command is
                        // not ReceivedData and returns its failure result.
                        case NotifyCommand.ReceivedScanData:
                            command = NotifyCommand.ReceivedScanData;
                            objData = state.buffer;
                            // BitConverter.ToInt32 needs at least 4 bytes; a shorter buffer throws
                            // before Set, so the waiting request times out.
                            long n1 = BitConverter.ToInt32(state.buffer, 0);
                            _asyncEvent.Set();
                            break;

                        // A server error stops the server, and a later Init starts it again.
                        case NotifyCommand.Error:
                            serv.Stop();
                            break;

                    }
                }
            }
            catch (System.Exception Ex)
            {
            }

        }
#endregion
    }
}
