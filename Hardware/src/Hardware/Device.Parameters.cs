/*
 * Reads and writes settings on a connected instrument, lists its files, setups and languages, and
 * initializes the link to it, choosing a code path by device type. Most calls go through
 * deviceCommPointer, whose TimeOut, retry count and terminators are changed for a call and mostly
 * put back afterwards. InitRemoteCommands loads Remote.xml into doc and fills
 * m_htGetCommandReference and m_htResponseMask; the Epoch4 branches of GetValue read these to turn
 * a parameter name into device commands and to strip the reply down to a value. InitDevice must
 * succeed before the directory getters, because only a successful InitDevice creates the
 * collections they fill. Init runs InitRemoteCommands and then InitDevice in that order. Windows
 * CE devices are reached through GetLormeFen(); compact and Epoch4 devices get plain text
 * commands.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Threading;
using System.Management;
using System.Security.Permissions;
using System.IO;


using LormeFen;
using OpenNETCF.Desktop.Communication;
using System.IO.Ports;
using System.Data;

namespace Hardware
{
    public partial class Device : Device_Interface
    {
        /// <summary>
        /// Sends a fixed command sequence and returns whatever is in the receive buffer after a
        /// wait. If the port is closed, nothing is sent and an empty string is returned.
        /// </summary>
        private string ClearEPDatabase()
        {
            string strData = "";
            string strTerm = "\r\n";

            // The result decides how long to wait before reading the reply: 10000 ms when
            // ValidateVersion("VER C") is true, 500 ms otherwise.
            bool bDelayAfterEPClearDB = ValidateVersion("VER C");

            // RxDataUpdate("") and Clear() run before sending, so leftover bytes from an earlier
            // exchange are not read back as this reply.
            if (deviceCommPointer.IsOpen)
            {
                //Standard 
                deviceCommPointer.RxDataUpdate("");
                //send characters
                deviceCommPointer.Clear();
                // Three split commands go out before the memory commands, so the database commands
                // follow them on the wire.
                deviceCommPointer.Send("DY=SPLIT");
                deviceCommPointer.Send("DY=SPLIT");
                deviceCommPointer.Send("DY=SPLIT");

                deviceCommPointer.Send("MR=DATABASE");
                deviceCommPointer.Send("DY=MEM");

                if (bDelayAfterEPClearDB)
                    //newer version software delay 10 seconds
                    System.Threading.Thread.Sleep(10000);
                else
                    System.Threading.Thread.Sleep(500);

                // The record terminator is set to CRLF just before the read, so the buffer read
                // that follows uses that end marker.
                deviceCommPointer.m_strEndRec = strTerm;
                strData = deviceCommPointer.RxBuffer();
                string status = deviceCommPointer.GetStatus();

            }
            return strData;
        }
        /// <summary>
        /// Returns false only when a call throws; a device that rejects the delete still gives
        /// true. After the send and a 100 ms pause, the probe list parameter is refreshed with
        /// m_strOK as the end-of-record marker.
        /// </summary>
        public bool DeleteDGSProbe(string strProbeName)
        {

            bool bret = true;
            try
            {
                deviceCommPointer.SendRequest("PROBEDELETE?" + strProbeName);
                System.Threading.Thread.Sleep(100);
                deviceCommPointer.m_strEndRec = m_strOK;
                deviceCommPointer.Update("param_ProbeList");
            }
            catch
            { bret = false; }

            return bret;
        }
        /// <summary>
        /// Sends one delete and one list refresh per name, in array order. An empty array sends
        /// nothing and returns true. A null array makes the foreach throw, so the method returns
        /// false. If a call throws partway through, the names before it have already been sent and
        /// the loop stops.
        /// </summary>
        public bool DeleteMeasurementScheme(string[] strNames)
        {

            bool bret = true;
            try
            {
                foreach (string str in strNames)
                {
                    deviceCommPointer.SendRequest("MEASSCHEMEDELETE?" + str);
                    System.Threading.Thread.Sleep(100);
                    deviceCommPointer.m_strEndRec = m_strOK;
                    deviceCommPointer.Update("param_MeasurementScheme");
                }
            }
            catch
            { bret = false; }

            return bret;
        }

        /// <summary>
        /// Reads the file list only for the mg2 and 27mg types. Every other type returns
        /// m_oEP4FileInfoCol unchanged, so a caller can get contents left over from an earlier
        /// read.
        /// </summary>
        private EP4FileInfoCollection JDDeviceDirectory
        {
            get
            {
                // The timeout is saved and restored around the read, so any change the reader
                // makes does not carry over to later calls.
                int nOldTime = deviceCommPointer.TimeOut;

                switch (m_deviceType)
                {
                    case MellaRa.DeviceType.device_mg2:
                    case MellaRa.DeviceType.device_27mg:
                        {
                            // A return of -1 empties the shared collection, so a failed read
                            // yields an empty list rather than stale entries.
                            if (ReadJDGageFileInfo(m_oEP4FileInfoCol) == -1)
                                m_oEP4FileInfoCol.Clear();
                        }
                        break;

                }
                deviceCommPointer.TimeOut  = nOldTime;
                return m_oEP4FileInfoCol;
            }

        }

        /// <summary>
        /// Fills and returns the shared m_oEP4FileInfoCol by testing the device family in a fixed
        /// order: Epoch4, Windows CE, compact, thickness gage, then a fallback. The first predicate
        /// that is true wins, so moving a test changes which reader runs for a device that matches
        /// more than one. m_error is reset first, so an earlier error does not outlive this read.
        /// </summary>
        public EP4FileInfoCollection DeviceDirectory
        {
            get
            {
                m_error = DeviceErrorFlag.NO_ERROR;
                int nOldTime = deviceCommPointer.TimeOut;

                int nret = 0;
                if (IsEpoch4FlawDetector)
                {
                    // The second argument is true only when the connection type is USB, so the
                    // same reader serves both link types.
                    nret = ReadEP4FileInfo(m_oEP4FileInfoCol, (m_eCommType == MellaRa.DeviceCommType.USB));
                }
                else if (IsWindowsCeFlawDetector)
                {
                    nret = ReadActiveSyncFileInfo(m_oEP4FileInfoCol);
                }
                else if (IsCompactFlawDetector)
                {
                    nret = ReadGageFileInfo(m_oEP4FileInfoCol);
                }
                else if (IsGageViewSupportedThicknessGage)
                {
                    // Only the two 35 RS232 types use the RS232 reader. The 45MG and 38DLP RS232
                    // case and the default both call ReadGageFileInfo, so they behave alike.
                    switch (m_deviceType)
                    {
                        case MellaRa.DeviceType.device_35dl_rs232:
                        case MellaRa.DeviceType.device_35dlhp_rs232:
                            nret = ReadGageFileInfoRS232(m_oEP4FileInfoCol);
                            break;
                        //MG34:
                        case MellaRa.DeviceType.device_45mg_rs232:
                        case MellaRa.DeviceType.device_38dlp_rs232:
                            nret = ReadGageFileInfo(m_oEP4FileInfoCol);
                            break;
                        default:
                            nret = ReadGageFileInfo(m_oEP4FileInfoCol);
                            break;
                    }
                }
                else
                {
                    // Devices outside every family get fixed placeholder entries of size 0 instead
                    // of a real device listing, and nret is forced to 0 so the list is never
                    // cleared.
                    EP4FileInfo info;

                    switch (m_deviceType)
                    {
                        case MellaRa.DeviceType.device_25dl:
                        case MellaRa.DeviceType.device_25dlhp:
                        case MellaRa.DeviceType.device_25dlrr:
                        case MellaRa.DeviceType.device_26dlplus:
                        case MellaRa.DeviceType.device_8000:
                            // Five types get two entries, DATA-ALL and DATA-RANGE; 26xtdl gets
                            // only DATA-RANGE. Types not listed here leave the collection as it
                            // was.
                            m_oEP4FileInfoCol.Clear();
                            info = new EP4FileInfo("DATA-ALL",0,"","","");
                            m_oEP4FileInfoCol.Add(info);
                            info = new EP4FileInfo("DATA-RANGE", 0, "", "", "");
                            m_oEP4FileInfoCol.Add(info);
                            break;
                        case MellaRa.DeviceType.device_26xtdl:
                            m_oEP4FileInfoCol.Clear();
                            info = new EP4FileInfo("DATA-RANGE", 0, "", "", "");
                            m_oEP4FileInfoCol.Add(info);
                            break;
                    }
                    nret = 0;
                }
                deviceCommPointer.TimeOut = nOldTime;
                // Any negative reader result empties the collection. The same object is still
                // returned, so callers holding a reference see it become empty.
                if (nret < 0)
                {
                    if (m_oEP4FileInfoCol != null)
                        m_oEP4FileInfoCol.Clear();
                }


                return m_oEP4FileInfoCol;
            }
        }

        /// <summary>
        /// Same as the overload below with Single_Element.
        /// </summary>
        public EP4FileInfoCollection GetDeviceAppSetupDir()
        {
            return GetDeviceAppSetupDir(MellaRa.ThkTransducerType.Single_Element);
        }

        /// <summary>
        /// Fills the shared m_oTransducerInfoCol with the setups stored on the device for the given
        /// transducer kind, using a 200 ms timeout for the read. Only TimeOut is restored at the
        /// end; the CRLF command terminator set here stays in effect after return. Types not
        /// listed, including the 38DLP and 45MG RS232 types, skip the read and return the
        /// collection unchanged.
        /// </summary>
        public EP4FileInfoCollection GetDeviceAppSetupDir(MellaRa.ThkTransducerType eTransducer)
        {
            int nOldTime = deviceCommPointer.TimeOut;
            deviceCommPointer.CmdTerminator = "\r\n";
            bool bminCnt = false;

            if (DeviceHasTransducerSetups)
            {
                switch (m_deviceType)
                {
                    //MG34:
                    case MellaRa.DeviceType.device_38dlp:
                        deviceCommPointer.TimeOut = 200;
                            // bminCnt is the negation of the Is38Device check for the current type
                            // and goes to the reader as its second argument. The 45 and 35
                            // branches work the same way with their own checks.
                            bminCnt = !MellaRa.DeviceProperty.Is38Device(m_deviceType);
                            switch (eTransducer)
                            {
                                case MellaRa.ThkTransducerType.Single_Element:
                                    if (Read38GageAppSetupDir(m_oTransducerInfoCol, bminCnt) == -1)
                                        m_oTransducerInfoCol.Clear();
                                    break;
                                // Dual-element setups are read only for 38DLP and 45MG. For the 35
                                // family a Dual_Element request matches no case, so the previous
                                // contents come back.
                                case MellaRa.ThkTransducerType.Dual_Element:
                                    if (Read38GageAppDualSetupDir(m_oTransducerInfoCol, bminCnt) == -1)
                                        m_oTransducerInfoCol.Clear();
                                    break;
                            }
                            break;
                    case MellaRa.DeviceType.device_45mg:
                            deviceCommPointer.TimeOut = 200;
                            bminCnt = !MellaRa.DeviceProperty.Is45Device(m_deviceType);
                            switch (eTransducer)
                            {
                                case MellaRa.ThkTransducerType.Single_Element:
                                    if (Read45GageAppSetupDir(m_oTransducerInfoCol, bminCnt) == -1)
                                        m_oTransducerInfoCol.Clear();
                                    break;
                                case MellaRa.ThkTransducerType.Dual_Element:
                                    if (Read45GageAppDualSetupDir(m_oTransducerInfoCol, bminCnt) == -1)
                                        m_oTransducerInfoCol.Clear();
                                    break;
                            }
                            break;
                        case MellaRa.DeviceType.device_35:
                        case MellaRa.DeviceType.device_35dl:
                        case MellaRa.DeviceType.device_35dlhp:
                        case MellaRa.DeviceType.device_35dl_rs232:
                        case MellaRa.DeviceType.device_35dlhp_rs232:
                            deviceCommPointer.TimeOut = 200;
                            bminCnt = !MellaRa.DeviceProperty.Is35Device(m_deviceType);
                            switch (eTransducer)
                            {
                                case MellaRa.ThkTransducerType.Single_Element:
                                    if (Read35GageAppSetupDir(m_oTransducerInfoCol, bminCnt) == -1)
                                        m_oTransducerInfoCol.Clear();
                                    break;
                            }
                            break;
                }

            }
            deviceCommPointer.TimeOut = nOldTime;

            return m_oTransducerInfoCol;

        }

        /// <summary>
        /// Does the same as GetDeviceAppSetupDir(Single_Element), except the reader flag is always
        /// true instead of being computed from the device check. It fills the same
        /// m_oTransducerInfoCol, so results from the two paths overwrite each other.
        /// </summary>
        public EP4FileInfoCollection DeviceAppSetupDir
        {
            get
            {
                int nOldTime = deviceCommPointer.TimeOut;
                deviceCommPointer.CmdTerminator = "\r\n";

                if (DeviceHasTransducerSetups)
                {
                    switch (m_deviceType)
                    {
                        //MG34:
                        case MellaRa.DeviceType.device_38dlp:
                            deviceCommPointer.TimeOut = 200;
                            if (Read38GageAppSetupDir(m_oTransducerInfoCol, true) == -1)
                                m_oTransducerInfoCol.Clear();
                            break;
                        case MellaRa.DeviceType.device_45mg:
                            deviceCommPointer.TimeOut = 200;
                            if (Read45GageAppSetupDir(m_oTransducerInfoCol, true) == -1)
                                m_oTransducerInfoCol.Clear();
                            break;
                        case MellaRa.DeviceType.device_35:
                        case MellaRa.DeviceType.device_35dl:
                        case MellaRa.DeviceType.device_35dlhp:
                        case MellaRa.DeviceType.device_35dl_rs232:
                        case MellaRa.DeviceType.device_35dlhp_rs232:
                            deviceCommPointer.TimeOut = 200;
                            if (Read35GageAppSetupDir(m_oTransducerInfoCol, true) == -1)
                                m_oTransducerInfoCol.Clear();
                            break;
                    }

                }
                deviceCommPointer.TimeOut = nOldTime;

                return m_oTransducerInfoCol;

            }
        }

        /// <summary>
        /// Returns the shared language list, re-read only when DeviceHasCustomLanguage is true. A
        /// -1 from the reader empties it; when the device has no custom language support, whatever
        /// the list held before is returned.
        /// </summary>
        public CThkLangInfoCollection DeviceCustomLangDir
        {
            get
            {
                int nOldTime = deviceCommPointer.TimeOut;

                if (DeviceHasCustomLanguage)
                {
                    if (ReadGageLanguageDir(m_oCustomLangInfoCol) == -1)
                        m_oCustomLangInfoCol.Clear();
                }
                deviceCommPointer.TimeOut = nOldTime;

                return m_oCustomLangInfoCol;

            }
        }



        /// <summary>
        /// Runs the full initialization with both btools and bMonitor set to false.
        /// </summary>
        public bool InitDevice()
        {
            return InitDevice(false);
        }

        public bool InitDevice(bool btools)
        {
            return InitDevice(btools, false);

        }

        /// <summary>
        /// Initializes the device on an already open port. It never opens the port itself; a closed
        /// port sets ERROR_OPEN_PORT and returns false. Each type gets its own initializer under a
        /// temporary timeout and retry count. Success creates fresh directory collections. Failure,
        /// including a device type that has no case, closes the port.
        /// </summary>
        public bool InitDevice(bool btools, bool bMonitor)
        {
            bool bret = false;

            try
            {
                //if already open use existing session
                if (deviceCommPointer.IsOpen)
                {
                    // Defaults for the whole init are a 40 ms timeout and 5 read retries. Some
                    // cases raise them: timeout 200 for Epoch4/4B, 38DLP and 45MG, and 25 retries
                    // for the LT color, 600, 650 and 6LT types. The old values are put back after
                    // the switch.
                    int nOldTime = deviceCommPointer.TimeOut;
                    deviceCommPointer.TimeOut = 40;
                    int nOldRetry = deviceCommPointer.ReadingRetray;
                    deviceCommPointer.ReadingRetray = 5;

                    switch (m_deviceType)
                    {
                        case MellaRa.DeviceType.device_epoch4:
                        case MellaRa.DeviceType.device_epoch4b:
                            deviceCommPointer.TimeOut = 200;
                            bret = Initialize_Epoch4();
                            break;
                        case MellaRa.DeviceType.device_epoch4plus:
                        case MellaRa.DeviceType.device_epochlt:
                            bret = Initialize_Epoch4Plus();
                            break;
                        case MellaRa.DeviceType.device_37dlp:
                            bret = Initialize_37DLP("37DL PLUS", true);
                            break;
                        case MellaRa.DeviceType.device_36dlp:
                            bret = Initialize_36DLP("36DL PLUS", true);
                            break;
                        case MellaRa.DeviceType.device_mg2:
                            bret = Initialize_MG2("MG2");
                            break;
                        case MellaRa.DeviceType.device_27mg:
                            bret = Initialize_MG2("27MG");
                            break;
                        case MellaRa.DeviceType.device_epochltcolor:
                            deviceCommPointer.ReadingRetray = 25;
                            bret = Initialize_EpochLTColor(btools, bMonitor);
                            break;
                        case MellaRa.DeviceType.device_epoch600:
                            deviceCommPointer.ReadingRetray = 25;
                            bret = Initialize_Epoch600(btools, bMonitor);
                            break;
                        case MellaRa.DeviceType.device_epoch650:
                            deviceCommPointer.ReadingRetray = 25;
                            bret = Initialize_Epoch650(btools, bMonitor);
                            break;
                        case MellaRa.DeviceType.device_epoch6lt:
                            deviceCommPointer.ReadingRetray = 25;
                            bret = Initialize_Epoch6LT(btools, bMonitor);
                            break;
                        case MellaRa.DeviceType.device_38dlp:
                        case MellaRa.DeviceType.device_38dlp_rs232:
                            deviceCommPointer.TimeOut = 200;
                            bret = Initialize_38DLP("38DLP");
                            break;
                        case MellaRa.DeviceType.device_45mg:
                            deviceCommPointer.TimeOut = 200;
                            bret = Initialize_45MG("45MG");
                            break;
                        case MellaRa.DeviceType.device_35:
                            bret = Initialize_35DL("35", false);
                            break;
                        case MellaRa.DeviceType.device_35dl_rs232:
                            bret = Initialize_35DLRS232("35DL");
                            break;
                        case MellaRa.DeviceType.device_35dlhp_rs232:
                            bret = Initialize_35DLRS232("35HPDL");
                            break;
                        case MellaRa.DeviceType.device_35dl:
                            // For the 35DL and 35DL HP the second argument is the inverse of
                            // btools, so a tools session passes false. The plain 35 always passes
                            // false.
                            bret = Initialize_35DL("35", !btools);
                            break;
                        case MellaRa.DeviceType.device_35dlhp:
                            bret = Initialize_35DL("35HP", !btools);
                            break;
                        case MellaRa.DeviceType.device_8500:
                            bret = Initialize_8500("8500");
                            break;
                        case MellaRa.DeviceType.device_25p:
                            bret = Initialize_25DLP("25", false);
                            break;
                        case MellaRa.DeviceType.device_25dlp:
                            bret = Initialize_25DLP("25DL PLUS", true);
                            break;
                        case MellaRa.DeviceType.device_25hpdlp:
                            bret = Initialize_25DLP("25HP PLUS", true);
                            break;
                        case MellaRa.DeviceType.device_25mmdlp:
                            bret = Initialize_25DLP("25MM PLUS", true);
                            break;
                        case MellaRa.DeviceType.device_25mxdlp:
                            bret = Initialize_25DLP("25MX", true);
                            break;
                        case MellaRa.DeviceType.device_25dl:
                        case MellaRa.DeviceType.device_25dlhp:
                        case MellaRa.DeviceType.device_26xtdl:
                        case MellaRa.DeviceType.device_26dlplus:
                        case MellaRa.DeviceType.device_8000:
                            // These types are not queried during init. m_strFTPInfo gets one fixed
                            // tag, and success is reported without any exchange with the device.
                            m_strFTPInfo = new String[1];
                            m_strFTPInfo[0] = "DL";
                            bret = true;
                            break;
                        case MellaRa.DeviceType.device_25dlrr:
                            m_strFTPInfo = new String[1];
                            m_strFTPInfo[0] = "DL2";
                            bret = true;
                            break;
                        case MellaRa.DeviceType.device_epochxt:
                        case MellaRa.DeviceType.device_epochAFD_PA:
                        case MellaRa.DeviceType.device_epoch1000:
                        case MellaRa.DeviceType.device_epoch1000i:
                            // Three slots are filled: the first stays empty, and the OEM and
                            // database versions are read from the device into the next two.
                            m_strFTPInfo = new String[3];
                            m_strFTPInfo[0] = "";
                            m_strFTPInfo[1] = ReadOEMVersion();
                            m_strFTPInfo[2] = ReadDatabaseVersion();
                            bret = true;
                            break;
                    }
                    // New collection objects replace the old ones on every successful init.
                    // References that callers got earlier from the directory properties are no
                    // longer updated after this.
                    if (bret)
                    {
                        m_oEP4FileInfoCol = new EP4FileInfoCollection();
                        m_oTransducerInfoCol = new EP4FileInfoCollection();
                        m_oCustomLangInfoCol = new CThkLangInfoCollection();
                    }
                    else
                        deviceCommPointer.ClosePort();
                    deviceCommPointer.TimeOut = nOldTime;
                    deviceCommPointer.ReadingRetray = nOldRetry;
                }
                else
                {
                    m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
                    bret = false;
                }
            }
            catch (Exception exc)
            {
                string eMsg = "Error: ";
                eMsg += exc.Message;
                eMsg += " Line: ";
                eMsg += exc.Source;
                m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                return false;
            }

            return bret;
        }

        /// <summary>
        /// Sends a command over the serial link and retries while the reply contains "ER:". The
        /// terminator is cleared so Send appends nothing; if a terminator was set, CR and LF are
        /// sent by hand after the command. mCnt is checked before it is incremented, so values 0
        /// through 10 retry and the twelfth attempt (mCnt = 11) stops the loop: at most 12 sends.
        /// strData holds the last reply, which may still contain "ER:".
        /// </summary>
        protected void SendRS232Command(string strCmd, ref string strData)
        {
            int mlen = strCmd.Length;
            int mCnt = 0;
            string strOldT = deviceCommPointer.CmdTerminator;
            deviceCommPointer.CmdTerminator = "";
            
            while (true)
            {
                deviceCommPointer.Clear();
                // Both the comm buffer and the 38 port are cleared on every attempt, so a retry's
                // read does not contain the previous error reply.
                Clear38Port();
                switch (m_deviceType)
                {
                    case MellaRa.DeviceType.device_38dlp_rs232:
                        deviceCommPointer.Send(strCmd);
                        System.Threading.Thread.Sleep(50);

                        break;
                    default:
                        // Other types get the command one character at a time with 5 ms between
                        // characters. For example, "AB" with a non-empty terminator sends 'A',
                        // 'B', CR and LF as four separate sends, then waits 50 ms before reading.
                        for (int i = 0; i < mlen; i++)
                        {
                            deviceCommPointer.Send(strCmd.Substring(i, 1));
                            System.Threading.Thread.Sleep(5);
                        }
                        break;
                }

                strData = "";
                if (strOldT != "")
                {
                    deviceCommPointer.Send("\r");
                    System.Threading.Thread.Sleep(5);
                    deviceCommPointer.Send("\n");
                }
                System.Threading.Thread.Sleep(50);
                strData = deviceCommPointer.RxBuffer();

                if (strData.IndexOf("ER:") < 0 || mCnt > 10)
                {
                    break;
                }

                mCnt++;
            }

            deviceCommPointer.CmdTerminator = strOldT;
        }
        /// <summary>
        /// Does the same character-by-character send as the overload above, for every device type,
        /// but sends only once and reads no reply. Callers must read the response themselves.
        /// </summary>
        protected void SendRS232Command(string strCmd)
        {
            string strOldT = deviceCommPointer.CmdTerminator;
            deviceCommPointer.CmdTerminator = "";
            
            for (int i = 0; i < strCmd.Length; i++)
            {
                deviceCommPointer.Send(strCmd.Substring(i, 1));
                System.Threading.Thread.Sleep(5);
            }

            if (strOldT != "")
            {
                deviceCommPointer.Send("\r");
                System.Threading.Thread.Sleep(5);
                deviceCommPointer.Send("\n");
            }

            deviceCommPointer.CmdTerminator = strOldT;
        }

        /// <summary>
        /// Uses the folder that holds the executing assembly as the base path.
        /// </summary>
        public bool Init()
        {
            String strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Init(strPath);
        }
        /// <summary>
        /// InitRemoteCommands runs first, so the command tables exist before InitDevice talks to
        /// the device. Its result is ignored, so a missing Remote.xml does not stop initialization.
        /// </summary>
        public bool Init(String strPath)
        {
            bool bret = false;
            InitRemoteCommands(strPath);
            bret = InitDevice();
            
            return bret;

        }

        public bool InitRemoteCommands()
        {
            String strPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return InitRemoteCommands(strPath);
        }
        /// <summary>
        /// Loads Remote.xml and builds three lookups: arValidCommands lists every key, including
        /// repeats; m_htGetCommandReference maps each key to this device's command text;
        /// m_htResponseMask maps each key to its reply mask. The file is taken from the parent of
        /// strPath, because GetDirectoryName strips one more level. For example, Init() on an
        /// assembly in X\Y\bin passes X\Y\bin, so X\Y\Remote.xml is read. The tables are replaced
        /// before the file check, so a missing file leaves them empty while still returning true.
        /// </summary>
        public bool InitRemoteCommands(String strPath)
        {
            strXmlPath = Path.GetDirectoryName(strPath);
            String strFull = Path.Combine(strXmlPath, "Remote.xml");

            arValidCommands = new ArrayList();
            m_htGetCommandReference = new Hashtable();
            m_htResponseMask = new Hashtable();
            // nColIndex picks which child of each command entry holds this device's command. Types
            // without a case keep 0, which is the key column itself, so each key then maps to
            // itself.
            int nColIndex = 0;
            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_epoch4:
                    nColIndex = 1;
                    break;
                case MellaRa.DeviceType.device_epoch4b:
                    nColIndex = 2;
                    break;
                case MellaRa.DeviceType.device_epoch4plus:
                    nColIndex = 3;
                    break;
                case MellaRa.DeviceType.device_epochlt:
                    nColIndex = 4;
                    break;
                case MellaRa.DeviceType.device_epochltcolor:
                    nColIndex = 5;
                    break;
                case MellaRa.DeviceType.device_epoch600:
                case MellaRa.DeviceType.device_epoch650:
                case MellaRa.DeviceType.device_epoch6lt:
                    nColIndex = 6;
                    break;



            }
            if (File.Exists(strFull))
            {
                // Errors from Load are not caught here and reach the caller of Init or
                // InitRemoteCommands.
                doc.Load(strFull);
                XmlNodeList lstSend = doc.GetElementsByTagName("send");
                XmlNodeList commands;

                foreach (XmlNode node1 in lstSend)
                {
                    // Each send element's first child holds the row: child 0 is the key and child
                    // nColIndex is the device command. When a key repeats, the first row wins in
                    // the hashtable.
                    XmlNode n1 = node1.ChildNodes[0];
                    string strKey = n1.ChildNodes[0].InnerText;
                    arValidCommands.Add(strKey);

                    if (!m_htGetCommandReference.ContainsKey(strKey))
                    {
                        m_htGetCommandReference.Add(strKey, n1.ChildNodes[nColIndex].InnerText);
                    }

                }
                commands = doc.GetElementsByTagName("command");
                foreach( string str1 in arValidCommands ){
                    if (!m_htResponseMask.ContainsKey(str1))
                    {

                        // Masks are built with "?" as the value argument, so they describe the
                        // reply to a query.
                        string[] aRes = GetXTResponse(commands, str1, "?");
                        m_htResponseMask.Add(str1, aRes);
                    }


                }


            }
            return true;
        }

        /// <summary>
        /// Only Windows CE devices can be stopped; all other types get false without any command
        /// being sent.
        /// </summary>
        public bool Stop()
        {
            bool bret = false;
            if (IsWindowsCeFlawDetector)
            {
                bret = deviceCommPointer.GetLormeFen().Stop();
             }
            return bret;

        }

        /// <summary>
        /// This command will inform the user what parameters can be set in the flaw detector setup
        /// </summary>
        /// <returns></returns>
        public string[] QuaryParameterNames()
        {
            // Null for every type except Windows CE, so callers must check for null before using
            // the array.
            string[] strParameterNames = null;
            if (IsWindowsCeFlawDetector)
            {
                strParameterNames = deviceCommPointer.GetLormeFen().QuaryParameterNames();
            }
            return strParameterNames;
        }

        public int[] QuaryParameterTypes()
        {
            // Like the names query, this returns null unless the device is Windows CE.
            int[] nParameterTypes = null;
            if (IsWindowsCeFlawDetector)
            {
                nParameterTypes = deviceCommPointer.GetLormeFen().QuaryParameterTypes();
            }
            return nParameterTypes;
        }

        /// <summary>
        /// Reads one parameter as text and returns true when a non-empty value came back. The
        /// Windows CE and compact paths make up to two attempts and append "?" when it is missing.
        /// The Epoch4 path makes one pass. Device types outside the three families return false
        /// with strValue empty.
        /// </summary>
        public bool GetValue(string strParam, ref string strValue)
        {
            bool bret = false;
            strValue = "";
            // Pending input is cleared so the reply read below belongs to this query.
            deviceCommPointer.Clear();
            deviceCommPointer.ReceivedData = "";

            // strCfgFname is the trimmed name without "?", used as the table key. A second
            // space-separated word, if any, becomes the value passed to GetXTCommand; otherwise
            // "?" is passed.
            string strCfgFname = strParam.Trim().Replace("?", "");
            string[] astr = strCfgFname.Split(' ');
            int nTry = 0;

            if (IsWindowsCeFlawDetector)
            {
                nTry = 0;
                while (nTry < 2)
                {
                    if (strParam.IndexOf("?") < 0)
                        strParam += "?";
                    strValue = GetResponseFromCommand(strParam);

                    bret = strValue.Length > 0;
                    nTry = bret ? 2 : nTry + 1;
                }
            }
            else if (IsCompactFlawDetector)
            {
                nTry = 0;
                while (nTry < 2)
                {
                    if (strParam.IndexOf("?") < 0)
                        strParam += "?";

                    strValue = GetResponseFromCommand(strParam);
                    // A compact device's reply is cut at the first CRLF. Any reply containing
                    // "Failed" counts as a failure even when it is not empty.
                    int n1 = strValue.IndexOf("\r\n");
                    if (n1 >= 0)
                        strValue = strValue.Substring(0, n1);

                    if (strValue.IndexOf("Failed") >= 0)
                        bret = false;
                    else
                        bret = strValue.Length > 0;

                    nTry = bret ? 2 : nTry + 1;
                }
            }
            else if (IsEpoch4FlawDetector)
            {
                string strRet = "?";
                if (astr.Length > 1)
                    strRet = astr[1];


                XmlNodeList commands = doc.GetElementsByTagName("command");
                
                // The table built by InitRemoteCommands is tried first, falling back to searching
                // the XML. An empty command means the parameter is unknown, and false is returned.
                string strCmd2 = m_htGetCommandReference.Contains(strCfgFname) ? m_htGetCommandReference[strCfgFname].ToString() : GetXTCommand(commands, strParam, strRet);
                if (strCmd2 != "")
                {
                    // The command can list alternatives separated by ';'. Each one is sent with
                    // "?" in order, and the first reply that is not exactly "ER\r\n" is decoded;
                    // the rest are skipped.
                    string[] astr2 = strCmd2.Split(';');
                    foreach (string s1 in astr2)
                    {
                        string tmpResp = GetResponseFromCommand(s1 + "?");
                        if (tmpResp != "ER\r\n")
                        {
                            tmpResp = tmpResp.Replace("OK\r\n","").Trim();
                            tmpResp = tmpResp.Replace("\r\n", "").Trim();

                            // The mask is looked up by the raw strParam, not strCfgFname. Element
                            // 0 is a prefix to strip, element 1 a ';'-separated list of suffixes,
                            // and optional element 2 a list of from:to replacements. For example,
                            // the reply "XY 12.5 dB" with mask {"XY ", " dB"} becomes "12.5".
                            string[] strMask = m_htResponseMask.ContainsKey(strParam) ? (string[])m_htResponseMask[strParam] : GetXTResponse(commands, strParam, strRet);
                            if (tmpResp.StartsWith(strMask[0]))
                                tmpResp = tmpResp.Substring(strMask[0].Length);
                            string[] strMask1 = strMask[1].Split(';');
                            foreach( string str1 in strMask1){
                                // Suffixes are tried in order against the already shortened text,
                                // so one suffix can be stripped after another has been removed.
                                if (tmpResp.EndsWith(str1))
                                    tmpResp = tmpResp.Substring(0, tmpResp.Length - str1.Length);
                            }
                            if (strMask.Length > 2)
                            {                                
                                string[] aRep = strMask[2].Split(';');
                                foreach( string s in aRep){
                                    string[] sRep = s.Split(':');
                                    // Only entries with exactly one colon are used. An entry like
                                    // "1:ON" turns every "1" into "ON"; malformed entries are
                                    // skipped.
                                    if( sRep.Length == 2){
                                        if (tmpResp.Contains(sRep[0]))
                                            tmpResp = tmpResp.Replace(sRep[0], sRep[1]);
                                    }
                                }
                            }                            
                            strValue = tmpResp.Trim();
                            break;
                        }
                    }
                }
                bret = strValue.Length > 0;

            }



            return bret;
        }

        /// <summary>
        /// Returns {status, value}. The status text is "true"/"false" from the compact path and
        /// "True"/"False" from the Epoch4 path, so callers must compare it case-insensitively. For
        /// device types outside the three families both slots stay null.
        /// </summary>
        public string[] GetValue(string strParam)
        {
            string[] strRetVal = new string[2];
            deviceCommPointer.Clear();
            deviceCommPointer.ReceivedData = "";

            int nTry = 0;
            string strCfgFname = strParam.Trim().Replace("?", "");
            string[] astr = strCfgFname.Split(' ');

            if (IsWindowsCeFlawDetector)
            {
                // Windows CE retries up to five times and stops early as soon as slot 0 reads
                // "true" in any case. A null status counts as a failed try.
                while (nTry < 5)
                {
                    strRetVal = deviceCommPointer.GetLormeFen().GetKeyValue(strParam);
                    if (strRetVal[0] != null)
                        nTry = strRetVal[0].ToLower() == "true" ? 5 : nTry + 1;
                    else
                        nTry++;
                }
            }
            else if (IsCompactFlawDetector)
            {
                if (strParam.IndexOf("?") < 0)
                    strParam = strParam + "?";

                string strTmp = GetResponseFromCommand(strParam);

                if (strTmp.IndexOf("Failed") >= 0)
                    strRetVal[0] = "false";
                else
                    strRetVal[0] = strTmp != "" ? "true" : "false";
                // The compact value is the reply up to the first CRLF, even when the status is
                // "false".
                int n1 = strTmp.IndexOf("\r\n");
                if (n1 >= 0)
                    strRetVal[1] = strTmp.Substring(0, n1);
                else
                    strRetVal[1] = strTmp;
            }
            else if (IsEpoch4FlawDetector)
            {
                string strRet = "?";
                if (astr.Length > 1)
                    strRet = astr[1];

                strRetVal[0] = "False";
                strRetVal[1] = "";

                XmlNodeList commands = doc.GetElementsByTagName("command");
                //Do not get preset cal value as this will hange the current setting on device
                string strCmd2 =  GetXTCommand(commands, strParam, strRet);
                if (strCmd2 != "")
                {
                    string[] astr2 = strCmd2.Split(';');
                    string s1 = "";
                    for(int nStr = 0; nStr< astr2.Length;nStr++)
                    {
                        s1 = astr2[nStr];
                        string tmpResp = "";
                        string cmdResp = "";
                        string strwavetmp = s1.Replace("WAVE=", "");
                        string strwave = "";

                        // A WAVE= entry queries the current mode with RY? and asks for RF when the
                        // reply is exactly "RF", otherwise ASCAN. It then reads up to the matching
                        // closing tag, such as "</RF>".
                        if (s1.IndexOf("WAVE=") > -1)
                        {
                            //need to restore to previous state;
                            SendCommand("RY?", out cmdResp, false, false);
                            strwave = GetResponce("\r\n").Replace("\r\n", "").Trim();
                            strwavetmp = strwave == "RF" ? "RF" : "ASCAN" ;
                            SendCommand("WAVE=" + strwavetmp, out cmdResp, false, false);
                            tmpResp = GetResponce("</" + strwavetmp + ">");
                        }
                        else
                        {
                            tmpResp = GetResponseFromCommand(s1 + "?");
                        }
                        if (tmpResp != "ER\r\n")
                        {
                            tmpResp = tmpResp.Replace("OK\r\n", "").Trim();
                            tmpResp = tmpResp.Replace("\r\n", "").Trim();

                            //sample scan or rf return
                            if (tmpResp.IndexOf("<ASCAN>") > -1 || tmpResp.IndexOf("<RF>")>-1)
                            {
                                string astrtmp = string.Format("<{0}>", strwavetmp);
                                string astrtmp1 = string.Format("</{0}>", strwavetmp);
                                tmpResp = tmpResp.Replace(astrtmp, "").Trim();
                                tmpResp = tmpResp.Replace(astrtmp1, "").Trim();
                                string tmpResp1 = "";
                                string tmpResp2 = "";

                                if (strwavetmp == "ASCAN")
                                {
                                    tmpResp1 = tmpResp;
                                    tmpResp2 = tmpResp;
                                }
                                else 
                                {
                                    // The 7 skips the opening tag itself, since "<RFMAX>" and
                                    // "<RFMIN>" are each 7 characters long. The substring is the
                                    // text between the opening and closing tags.
                                    int index1 = tmpResp.IndexOf("<RFMAX>")+7;
                                    int index2 = tmpResp.IndexOf("</RFMAX>");
                                    int npos = index2 - index1;
                                    int index3 = tmpResp.IndexOf("<RFMIN>")+7;
                                    int index4 = tmpResp.IndexOf("</RFMIN>");
                                    int npos2 = index4-index3;
                                    tmpResp1 = tmpResp.Substring(index1, npos).Trim();
                                    tmpResp2 = tmpResp.Substring(index3,npos2).Trim();
 
                                    
                                }
                                // The min block is passed first and the max block second.
                                tmpResp = ConvertEpochWaveformToXT(tmpResp2, tmpResp1, 275);
                                strRetVal[0] = "True";
                                strRetVal[1] = tmpResp;

                            }
                            else
                            {
                                string[] strMask = null;
                                // Non-waveform replies use the same prefix, suffix and replacement
                                // mask decoding as the ref overload, keyed by the raw strParam.
                                strMask = m_htResponseMask.ContainsKey(strParam) ? (string[])m_htResponseMask[strParam] : GetXTResponse(commands, strParam, strRet);

                                if (tmpResp.StartsWith(strMask[0]))
                                    tmpResp = tmpResp.Substring(strMask[0].Length);
                                string[] strMask1 = strMask[1].Split(';');
                                foreach (string str1 in strMask1)
                                {
                                    if (tmpResp.EndsWith(str1))
                                        tmpResp = tmpResp.Substring(0, tmpResp.Length - str1.Length);
                                }
                                if (strMask.Length > 2)
                                {
                                    string[] aRep = strMask[2].Split(';');
                                    foreach (string s in aRep)
                                    {
                                        string[] sRep = s.Split(':');
                                        if (sRep.Length == 2)
                                        {
                                            if (tmpResp.Contains(sRep[0]))
                                                tmpResp = tmpResp.Replace(sRep[0], sRep[1]);
                                        }
                                    }
                                }
                                strRetVal[1] = tmpResp.Trim();
                                strRetVal[0] = "True";

                            }
                            // The loop stops after the first alternative that did not reply
                            // "ER\r\n", whether or not it held a waveform.
                            break;
                        }
                    }
                }

            }
            return strRetVal;
        }

        /// <summary>
        /// Calls the Windows CE interface directly without checking the device family. strParam2 is
        /// the value passed in, and the value returned comes back in slot 1. Slot 0 is
        /// bool.ToString(), so it reads "True" or "False".
        /// </summary>
        public string[] GetValue1(string strParam, string strParam2, bool bKeyValue)
        {
            string strTmp = strParam2;
            string[] strTmp1 = new string[2];
            bool bret = deviceCommPointer.GetLormeFen().GetValue(strParam, ref strTmp, bKeyValue);

            strTmp1[0] = bret.ToString();
            strTmp1[1] = strTmp;

            return strTmp1;
        }
        /// <summary>
        ///  Call this function to receive ae-scan and rf-scan, subset amplitude, gate peaks for all 
        ///  gates, flaw data, including flaw position, amplitude and gate, and more.
        /// </summary>
        /// <param name="strFilename">The filename where this response should be saved.</param>
        /// <returns></returns>
        public bool GetAllFilesMeas(string strFilename)
        {
            bool bret = false;
            if (IsWindowsCeFlawDetector)
            {
                string strParam = "param_FileMeas";
                string strValue = strFilename;
                bret = deviceCommPointer.GetLormeFen().GetValue(strParam, ref strValue);
            }
            return bret;
        }
        /// <summary>
        /// Works like GetValue(string), except the Windows CE path goes through GetValue1 with
        /// strParam2 and bKeyValue. The compact and Epoch4 paths ignore both extra arguments.
        /// </summary>
        public string[] GetValue(string strParam, string strParam2, bool bKeyValue)
        {
            int nTry = 0;

            string[] strRetVal = new string[2];
            deviceCommPointer.Clear();
            deviceCommPointer.ReceivedData = "";

            string strCfgFname = strParam.Trim().Replace("?", "");
            string[] astr = strCfgFname.Split(' ');

            if (IsWindowsCeFlawDetector)
            {
                while (nTry < 5)
                {
                    // GetValue1 reports "True", which passes the lower-case comparison below and
                    // ends the retries.
                    strRetVal = GetValue1(strParam, strParam2, bKeyValue);
                    if (strRetVal[0] != null)
                        nTry = strRetVal[0].ToLower() == "true" ? 5 : nTry + 1;
                    else
                        nTry++;
                }
            }
            else if (IsCompactFlawDetector)
            {
                if (strParam.IndexOf("?") < 0)
                    strParam = strParam + "?";

                string strTmp = GetResponseFromCommand(strParam);
                if (strTmp.IndexOf("Failed") >= 0)
                    strRetVal[0] = "false";
                else
                    strRetVal[0] = strTmp != "" ? "true" : "false";
                int n1 = strTmp.IndexOf("\r\n");
                if (n1 >= 0)
                    strRetVal[1] = strTmp.Substring(0, n1);
                else
                    strRetVal[1] = strTmp;
            }
            else if (IsEpoch4FlawDetector)
            {
                string strRet = "?";
                if (astr.Length > 1)
                    strRet = astr[1];

                strRetVal[0] = "False";
                strRetVal[1] = "";

                XmlNodeList commands = doc.GetElementsByTagName("command");
                //Do not get preset cal value as this will hange the current setting on device
                string strCmd2 = GetXTCommand(commands, strParam, strRet);
                if (strCmd2 != "")
                {
                    string[] astr2 = strCmd2.Split(';');
                    string s1 = "";
                    for (int nStr = 0; nStr < astr2.Length; nStr++)
                    {
                        s1 = astr2[nStr];
                        string tmpResp = "";
                        string cmdResp = "";
                        // Here strwave holds the chosen mode (RF or ASCAN) and strwavetmp holds
                        // the raw RY? reply. This is the reverse of the naming in the
                        // single-argument overload.
                        string strwave = s1.Replace("WAVE=", "");
                        string strwavetmp = "";

                        if (s1.IndexOf("WAVE=") > -1)
                        {
                            //need to restore to previous state;
                            SendCommand("RY?", out cmdResp, false, false);
                            strwavetmp = GetResponce("\r\n").Replace("\r\n", "").Trim();
                            strwave = strwavetmp == "RF" ? "RF" : "ASCAN";
                            SendCommand("WAVE=" + strwave, out cmdResp, false, false);
                            tmpResp = GetResponce("</" + strwave + ">");
                        }
                        else
                        {
                            tmpResp = GetResponseFromCommand(s1 + "?");
                        }
                        if (tmpResp != "ER\r\n")
                        {
                            tmpResp = tmpResp.Replace("OK\r\n", "").Trim();
                            tmpResp = tmpResp.Replace("\r\n", "").Trim();

                            //sample scan or rf return
                            if (tmpResp.IndexOf("<ASCAN>") > -1 || tmpResp.IndexOf("<RF>") > -1)
                            {
                                string astrtmp = string.Format("<{0}>", strwave);
                                string astrtmp1 = string.Format("</{0}>", strwave);
                                tmpResp = tmpResp.Replace(astrtmp, "").Trim();
                                tmpResp = tmpResp.Replace(astrtmp1, "").Trim();
                                string tmpResp1 = "";
                                string tmpResp2 = "";

                                if (strwave == "ASCAN")
                                {
                                    tmpResp1 = tmpResp;
                                    tmpResp2 = tmpResp;
                                }
                                else
                                {
                                    // As in the other overload, the +7 steps past "<RFMAX>" or
                                    // "<RFMIN>" to the text inside.
                                    int index1 = tmpResp.IndexOf("<RFMAX>") + 7;
                                    int index2 = tmpResp.IndexOf("</RFMAX>");
                                    int npos = index2 - index1;
                                    int index3 = tmpResp.IndexOf("<RFMIN>") + 7;
                                    int index4 = tmpResp.IndexOf("</RFMIN>");
                                    int npos2 = index4 - index3;
                                    tmpResp1 = tmpResp.Substring(index1, npos).Trim();
                                    tmpResp2 = tmpResp.Substring(index3, npos2).Trim();


                                }

                                tmpResp = ConvertEpochWaveformToXT(tmpResp2, tmpResp1, 275);
                                strRetVal[0] = "True";
                                strRetVal[1] = tmpResp;

                            }
                            else
                            {
                                string[] strMask = null;
                                strMask = m_htResponseMask.ContainsKey(strParam) ? (string[])m_htResponseMask[strParam] : GetXTResponse(commands, strParam, strRet);

                                if (tmpResp.StartsWith(strMask[0]))
                                    tmpResp = tmpResp.Substring(strMask[0].Length);
                                string[] strMask1 = strMask[1].Split(';');
                                foreach (string str1 in strMask1)
                                {
                                    if (tmpResp.EndsWith(str1))
                                        tmpResp = tmpResp.Substring(0, tmpResp.Length - str1.Length);
                                }
                                if (strMask.Length > 2)
                                {
                                    string[] aRep = strMask[2].Split(';');
                                    foreach (string s in aRep)
                                    {
                                        string[] sRep = s.Split(':');
                                        if (sRep.Length == 2)
                                        {
                                            if (tmpResp.Contains(sRep[0]))
                                                tmpResp = tmpResp.Replace(sRep[0], sRep[1]);
                                        }
                                    }
                                }
                                strRetVal[1] = tmpResp.Trim();
                                strRetVal[0] = "True";

                            }
                            break;
                        }
                    }
                }

            }


            return strRetVal;
        }
        /// <summary>
        /// Writes one parameter and returns true only when the device confirmed it. The Windows CE
        /// path delegates to its interface. The compact and Epoch4 paths look for "OK\r\n" in a
        /// reply read up to CRLF. Other types return false without sending anything.
        /// </summary>
        public bool SetValue(string strParam, string strValue)
        {
            bool bret = false;
            string strTmp = "";
            deviceCommPointer.Clear();

            if (IsWindowsCeFlawDetector)
            {
                bret = deviceCommPointer.GetLormeFen().SetValue(strParam, strValue);
            }
            else if (IsCompactFlawDetector)
            {
                // '=' is inserted only when neither part already contains one. For example, ("AB",
                // "5") and ("AB=", "5") both send "AB=5".
                if (strParam.IndexOf("=") < 0 && strValue.IndexOf("=") < 0)
                    strTmp = strParam + "=" + strValue;
                else
                    strTmp = strParam + strValue;

                SendCommand(strTmp, out strTmp, false, false);
                strTmp = GetResponce("\r\n");

                bret = (strTmp.IndexOf("OK\r\n") > -1);
                strTmp = strTmp.Replace("OK\r\n", "");
            }
            else if (IsEpoch4FlawDetector)
            {
                XmlNodeList commands = doc.GetElementsByTagName("command");
                // The value goes into GetXTCommand so the XML mapping builds the full set command.
                // An empty result means the parameter is unknown, and nothing is sent.
                string strCmd2 = GetXTCommand(commands, strParam, strValue);
                if (strCmd2 != "")
                {
                    SendCommand(strCmd2, out strTmp, false, false);
                    strTmp = GetResponce("\r\n");
                    bret = (strTmp.IndexOf("OK\r\n") > -1);
                }

            }
            return bret;

        }




    }
}
