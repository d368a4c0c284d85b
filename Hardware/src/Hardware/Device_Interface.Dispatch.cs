namespace Hardware
{
    // The Device wrapper class for Ultrasonic Hand-held Devices
    /// <summary>
    ///  Device_Interface Interface
    /// </summary>
    public partial interface Device_Interface
    {
        /// <summary>
        /// Reconfigures the pc serial port and establishes a comm session with the device
        /// </summary>
        /// <returns>Returns true if successful else returns false</returns>
        [System.Runtime.InteropServices.DispId(1)]
        bool ConfigComm();

        /// <summary>
        /// Initializes and senses the hardware, configures the environment, etc
        /// Uses devtype, commport name, baudrate
        /// </summary>
        /// <returns>Returns true if successful else returns false</returns>
        [System.Runtime.InteropServices.DispId(2)]
        bool InitDevice();

        /// <summary>
        /// Ends previously initiated session
        /// </summary>
        /// <returns>Returns true if successful else returns false</returns>
        [System.Runtime.InteropServices.DispId(3)]
        bool CloseDevice();

        /// <summary>
        /// An overloaded Read Files Overloaded Functionto hide logic from the caller. 
        /// </summary>
        /// <example>example: iFile = 0: Read echotrue files [000,255], iFile = 1: Reads echohistory files [0..255] , iFile = 2: Reads frontend panel setups, iFile = 3: CIV parameter files</example>
        /// <param name="nIndex">Integer: 0 = Echotrue files from File Directory 
        ///  1 = EchoTrue files  from History Directory
        ///  2 = Front Panel Setups from File Directory
        ///  3 = CIV Parameter files
        ///  255 = ReadFile Overload 1: Reads a file from the device
        ///  555 = ReadFile Overload 2 :Reads Unit Characteristics from the device </param>
        /// <returns>Returns string containing comma seperated files</returns>
        [System.Runtime.InteropServices.DispId(4)]
        string ReadFile(int nIndex);

        /// <summary>
        /// longs represent identifiers termed DeviceID.
        /// </summary>
        /// <param name="strdev">Used to identify a device on powerup and autoconfig using the PreFered COM port.</param>
        [System.Runtime.InteropServices.DispId(5)]
        long GetDeviceID(string strdev);

        /// <summary>
        /// Configures the connection with a device with default comm parameters.
        /// </summary>
        /// <param name="nDeviceType">Type of Device</param>
        /// <param name="strComm">Comm port the device is on</param>
        /// <returns>Returns true if successful else returns false.</returns>
        [System.Runtime.InteropServices.DispId(6)]
        bool ConfigureDevice(long nDeviceType, string strComm);

        /// <summary>
        /// Configures the connection with a device with user defined parameters.
        /// </summary>
        /// <param name="nDeviceType">Type of device</param>
        /// <param name="strComm">Comm port the device is on</param>
        /// <param name="strCommSettings">PC Comm settings</param>
        /// <param name="strProfile"></param>
        /// <returns>Returns true if successful else returns false.</returns>
        [System.Runtime.InteropServices.DispId(7)]
        bool ConfigureDevice(long nDeviceType, string strComm, string strCommSettings, string strProfile);

        /// <summary>
        /// Retrieves available memory in bytes, there are 2 chips. (The active and the inactive chip.) 
        /// </summary>
        /// <returns>Returns integer array containing the following bytes information &apos;&apos;index[0]</returns>
        [System.Runtime.InteropServices.DispId(8)]
        int[] DeviceAvailableMem();

        /// <summary>
        /// Retrieves Deivce directory in the form of a string array
        /// </summary>
        /// <returns>Returns a string array with individual string constituting the device directory</returns>
        [System.Runtime.InteropServices.DispId(9)]
        string[] ReadDeviceDirectory();

        /// <summary>
        /// Retrieves Deivce directory in the form of a string array.
        /// </summary>
        /// <returns>Returns a string array with comma seperated string representing the device directory</returns>
        [System.Runtime.InteropServices.DispId(10)]
        string ReadDeviceDirectory_CommaSep();

        /// <summary>
        /// Retrieves Deivce directory in the form of a string array.
        /// </summary>
        /// <param name="c">The delimiter used to seperate the device directory elements.</param>
        /// <returns>Returns a string array with the character &apos;c&apos; delimited string representing the device directory</returns>
        [System.Runtime.InteropServices.DispId(11)]
        string ReadDeviceDirectory_CharSep(char c);

        /// <summary>
        /// Saves the thickness gage file from the reading database
        /// </summary>
        /// <param name="strFileName">string containing full path to target file</param>
        /// <param name="path">destination path</param>
        /// <returns>Returns true if successful else returns false.</returns>
        [System.Runtime.InteropServices.DispId(12)]
        bool SaveThicknessGageFile(string strFileName, string path);

        /// <summary>
        /// Deletes a device file
        /// </summary>
        /// <param name="strFileName">string path to a file</param>
        /// <returns>Returns true if successful else returns false.</returns>
        [System.Runtime.InteropServices.DispId(13)]
        bool DeleteFile(string strFileName);

        /// <summary>
        /// WriteFile
        /// </summary>
        /// <param name="strFileName">String containing the name of the source file</param>
        /// <returns>Returns true if successful else returns false.</returns>
        [System.Runtime.InteropServices.DispId(14)]
        bool WriteFile(string strFileName);

        /// <summary>
        /// Reads a file and formats it into an inspection file comma seperated value
        /// </summary>
        /// <param name="strFileName">String path to .csv formatted file</param>
        /// <returns>Returns comma separated literals on success otherwise returns an empty string.</returns>
        [System.Runtime.InteropServices.DispId(15)]
        string ReadThicknessGageFile(string strFileName);

        /// <summary>
        /// Get the device software variant 
        /// </summary>
        [System.Runtime.InteropServices.DispId(16)]
        string GageVersion
        {
            get;
        }

        /// <summary>
        /// Sets State Pre and Post upgrade of the CIV device
        /// flags:"upgrade_in_progress","reboot_required","reboot_now"
        /// </summary>
        /// <param name="strState">State Flag</param>
        /// <returns>Returns true if successful else returns false</returns>
        [System.Runtime.InteropServices.DispId(17)]
        bool SetDeviceInactiveState(string strState);

        /// <summary>
        /// Query Pre and Post upgrade state of the CIV device.
        /// flags:"upgrade_in_progress","reboot_required","reboot_now"
        /// Reboot_now is the state of the system just prior to power down, the comm port needs to poled periodically after the upgrade has ended.
        /// </summary>
        /// <returns>Returns status flag</returns>
        [System.Runtime.InteropServices.DispId(18)]
        string GetDeviceInactiveState();

        // Application Interface
        // Upload Status

        /// <summary>
        /// Queries the upload status
        /// </summary>
        [System.Runtime.InteropServices.DispId(19)]
        bool UploadComplete
        {
            get;
        }

        /// <summary>
        /// Property to hold the error information shall Comm related errors occur
        /// </summary>
        [System.Runtime.InteropServices.DispId(20)]
        string ErrorFlag
        {
            get;
        }

        /// <summary>
        /// Querys the Dll version of the implementing Dll
        /// </summary>
        [System.Runtime.InteropServices.DispId(21)]
        string DllVersion
        {
            get;
        }

        /// <summary>
        /// Diagnostic Info
        /// </summary>
        [System.Runtime.InteropServices.DispId(22)]
        string DllLocation
        {
            get;
        }

        /// <summary>
        /// Reads Jump drive files. a seperate set of cammands are is activated for jump drive operations. There are similar commands since this relates to moving 
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(23)]
        string[] ReadJDDeviceDirectory();

        #region Interfaces for Scanning

        /// <summary>
        /// Send a string 
        /// </summary>
        /// <param name="strBuffer"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(24)]
        bool SendString(string strBuffer);

        /// <summary>
        /// DispIds run from 1 to 43 in declaration order. Late-bound COM callers depend on them, so
        /// a new member takes the next free number and existing ones keep theirs.
        /// </summary>
        [System.Runtime.InteropServices.DispId(25)]
        string GetResponseFromCommand(string strCmd);

        /// <summary>
        /// Clears the Rx property for the next communcation!!!
        /// </summary>
        [System.Runtime.InteropServices.DispId(26)]
        void Clear();

        /// <summary>
        /// Performs a thread safe function to avoid contention.
        /// </summary>
        [System.Runtime.InteropServices.DispId(27)]
        bool SendCommand(string strCommand, out string strSent, bool bParse, bool bMonitorCmd);

        /// <summary>
        /// Monitors the Rx to capture part where data terminates
        /// </summary>
        [System.Runtime.InteropServices.DispId(28)]
        string GetResponce(string strTerm);

        /// <summary>
        /// Queries the port settings from the Device
        /// </summary>
        [System.Runtime.InteropServices.DispId(29)]
        string PortSettings
        {
            get; set;
        }

        /// <summary>
        /// Set values to parameters to the device
        /// </summary>
        /// <param name="strParam"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(30)]
        bool SetValue(string strParam, string strValue);

        /// <summary>
        /// Sets the DevCmd variable to the device using devname and devcomm port as the params.
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(31)]
        bool Init();

        /// <summary>
        /// Returns device control, measured and computed parameter names.
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(32)]
        string[] QuaryParameterNames();

        /// <summary>
        /// Returns device control, measured and computed parameter types.
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(33)]
        int[] QuaryParameterTypes();

        /// <summary>
        /// Gets Device parameters 
        /// </summary>
        /// <param name="strParam"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(34)]
        bool GetValue(string strParam, ref string strValue);

        /// <summary>
        /// Stops the scanning!!!!!
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(35)]
        bool Stop();

        /// <summary>
        /// Update measurement values continuously facilitated to be called on a timer
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(36)]
        bool UpdateValue(string strParam, string strValue);

        /// <summary>
        /// StartScanning uses serial port to communicate to device to get measurements 
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(37)]
        bool StartScanning();

        /// <summary>
        /// Returns back parameters to the comm port.
        /// </summary>
        /// <param name="strParam"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DispId(38)]
        string[] GetValue(string strParam);


        /// <summary>
        /// Send a soft key to the device
        /// </summary>
        /// <param name="param">Paramater to send</param>
        /// <param name="ivalue">Value of the command</param>
        /// <returns>Returns true if successful else returns false</returns>
        [System.Runtime.InteropServices.DispId(39)]
        bool SendSoftKey(string param, int ivalue);

        /// <summary>
        /// RAM TEST
        /// </summary>
        [System.Runtime.InteropServices.DispId(40)]
        bool TestDPRam(ref string strValue);

        [System.Runtime.InteropServices.DispId(41)]
        bool CreateSurveyFile(string strFileName);

        [System.Runtime.InteropServices.DispId(42)]
        bool CreateSurveyBoilerFTPFile(string strFileName, string strSurveyName, string StrStartTube, string strEndTube, string[] CustomPoints, string[] CustomElevations, int IncFirstBy, int IncSecondBy, int iPatternType);


        [System.Runtime.InteropServices.DispId(43)]
        void ClearPort();

        #endregion
    }
}
