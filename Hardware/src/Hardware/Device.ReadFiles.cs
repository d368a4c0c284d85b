/*
 * Reads files, readings, parameter sets and language data from a connected instrument, and exposes
 * the device's capability flags and connection settings. Public readers pick a private routine by
 * m_deviceType, and most capability flags are looked up from MellaRa.DeviceProperty. Most routines
 * follow one sequence on the shared deviceCommPointer: check IsOpen, reset the receive side with
 * RxDataUpdate("") and Clear(), Send a command, set m_strEndRec to the reply's expected closing
 * text, sleep, then read with RxBuffer, RxByteBuffer or RxHtBuffer. Failures are recorded in the
 * shared m_error field instead of being thrown, and they stay there until the LastError getter
 * reads and resets it.
 */
using System;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using OpenNETCF.Desktop.Communication;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

namespace Hardware
{
    public partial class Device : Device_Interface
    {
        /// <summary>
        /// Returns a two-element pair for non-WinCE devices: "False" and an empty string, without
        /// touching the connection. For WinCE flaw detectors it returns whatever array
        /// GetLormeFen().GetKeyValue produces.
        /// </summary>
        public string[] GetKeyValue(string strParam)
        {
            string[] result = new string[2];

            // If(but ONLY if) the device is a WindowsCE Flow Detector, send the raw command to the device.
            if (this.IsWindowsCeFlawDetector)
            {
                result = this.deviceCommPointer.GetLormeFen().GetKeyValue(strParam);
            }
            else
            {
                result[0] = "False";
                result[1] = "";
            }
            return result;
        }

        public bool UpdateValue(string strParam, string strValue)
        {
            // If(but ONLY if) the device is a WindowsCE Flow Detector, send the raw command to the device.
            return this.IsWindowsCeFlawDetector ? this.deviceCommPointer.GetLormeFen().UpdateValue(strParam, strValue) : false;
        }

        public bool StartScanning()
        {
            // If(but ONLY if) the device is a WindowsCE Flow Detector, send the raw command to the device.
            return this.IsWindowsCeFlawDetector ? this.deviceCommPointer.GetLormeFen().StartScanning() : false;
        }

        public bool SendSoftKey(string param, int ivalue)
        {
            // If(but ONLY if) the device is a WindowsCE Flow Detector, send the raw command to the device.
            return this.IsWindowsCeFlawDetector ? this.deviceCommPointer.GetLormeFen().SendSoftKey(param, ivalue) : false;
        }

        /// <summary>
        /// strValue is passed by reference so the WinCE adapter can write a result back into it;
        /// for any other device type it is left as the caller passed it.
        /// </summary>
        public bool TestDPRam(ref string strValue)
        {
            // If(but ONLY if) the device is a WindowsCE Flow Detector, send the raw command to the device.
            return this.IsWindowsCeFlawDetector ? this.deviceCommPointer.GetLormeFen().TestDPRam(ref strValue) : false;
        }

        /// <summary>
        /// Finds the first command node whose first attribute equals strCmd and returns the inner
        /// text of every child of that node's second child. If nothing matches, or the match has
        /// fewer than two children, the result is two empty strings.
        /// </summary>
        private string[] GetXTResponse(XmlNodeList nd, string strCmd, string p)
        {

            string[] strFinalResponse = new string[2];
            strFinalResponse[0] = "";
            strFinalResponse[1] = "";

            foreach (XmlNode command in nd)
            {

                // The match uses the attribute's position, not its name, so the command name must
                // be the node's first attribute.
                if (command.Attributes[0].InnerText == strCmd)
                {

                    XmlNodeList nodes = command.ChildNodes;
                    if (nodes.Count > 1)
                    {
                        // The second child holds the responses. The first child holds the version
                        // variants that GetXTCommand reads.
                        XmlNodeList responses = nodes[1].ChildNodes;
                        // The array is resized to the response count, so a match whose response
                        // list is empty returns a zero-length array instead of the two empty
                        // strings.
                        strFinalResponse = new string[responses.Count];
                        for (int i = 0; i < responses.Count; i++)
                        {
                            strFinalResponse[i] = responses[i].InnerText;
                        }
                    }

                    // Only the first matching command node is used; later nodes with the same name
                    // are ignored.
                    break;
                }
            }

            return strFinalResponse;
        }

        /// <summary>
        /// Finds the command node whose first attribute equals strCmd, then looks in its first
        /// child for a version variant that has any attribute equal to p. From that variant it
        /// takes the child text at an index fixed by device type: xt 0, 4 1, 4b 2, 4plus 3, lt 4,
        /// ltcolor 5, and 600/650/6lt 6. If no variant matches, the first variant is used and p is
        /// appended to the text. An unmatched strCmd gives string.Empty.
        /// </summary>
        private string GetXTCommand(XmlNodeList nd, string strCmd, string p)
        {

            string strFinalCmd = string.Empty;

            bool bFindCmd = false;
            foreach (XmlNode command in nd)
            {

                if (command.Attributes[0].InnerText == strCmd)
                {
                    XmlNodeList nodes = command.ChildNodes;
                    XmlNodeList versions = nodes[0].ChildNodes;
                    foreach (XmlNode cmd in versions)
                    {
                        // Every attribute of the variant is compared with p, so p may match any of
                        // them, whatever its name.
                        foreach (XmlAttribute attr in cmd.Attributes)
                        {
                            if (attr.Value.ToString() == p)
                            {

                                // The child index depends on m_deviceType, so each variant node
                                // must list its per-model texts in this fixed order.
                                switch (m_deviceType)
                                {
                                    case MellaRa.DeviceType.device_epochxt:
                                        strFinalCmd = cmd.ChildNodes[0].InnerText;
                                        break;
                                    case MellaRa.DeviceType.device_epochlt:
                                        strFinalCmd = cmd.ChildNodes[4].InnerText;
                                        break;
                                    case MellaRa.DeviceType.device_epochltcolor:
                                        strFinalCmd = cmd.ChildNodes[5].InnerText;
                                        break;
                                    case MellaRa.DeviceType.device_epoch600:
                                    case MellaRa.DeviceType.device_epoch650:
                                    case MellaRa.DeviceType.device_epoch6lt:
                                        strFinalCmd = cmd.ChildNodes[6].InnerText;
                                        break;

                                    case MellaRa.DeviceType.device_epoch4plus:
                                        strFinalCmd = cmd.ChildNodes[3].InnerText;
                                        break;

                                    case MellaRa.DeviceType.device_epoch4b:
                                        strFinalCmd = cmd.ChildNodes[2].InnerText;
                                        break;

                                    case MellaRa.DeviceType.device_epoch4:
                                        strFinalCmd = cmd.ChildNodes[1].InnerText;
                                        break;

                                    // Types not listed here, including device_epochAFD_PA, leave
                                    // strFinalCmd empty on this path.
                                    default:
                                        break;
                                }
                                // The flag is set even when the switch hit default, so the
                                // fallback below does not run and the empty string is returned.
                                bFindCmd = true;
                                break;
                            }
                        }

                        if (bFindCmd)
                            break;
                    }

                    // If the command is not found, get the default one
                    if (!bFindCmd)
                    {

                        // The fallback always takes the first variant without checking its
                        // attributes.
                        XmlNode defaultComd = versions[0];

                        switch (m_deviceType)
                        {
                            case MellaRa.DeviceType.device_epochxt:
                            // device_epochAFD_PA shares the XT column here, so on this path it
                            // gets the first child's text.
                            case MellaRa.DeviceType.device_epochAFD_PA:
                                strFinalCmd = defaultComd.ChildNodes[0].InnerText;
                                break;

                            case MellaRa.DeviceType.device_epochlt:
                                strFinalCmd = defaultComd.ChildNodes[4].InnerText;
                                break;

                            case MellaRa.DeviceType.device_epochltcolor:
                                strFinalCmd = defaultComd.ChildNodes[5].InnerText;
                                break;
                            case MellaRa.DeviceType.device_epoch600:
                            case MellaRa.DeviceType.device_epoch650:
                            case MellaRa.DeviceType.device_epoch6lt:
                                strFinalCmd = defaultComd.ChildNodes[6].InnerText;
                                break;

                            case MellaRa.DeviceType.device_epoch4plus:
                                strFinalCmd = defaultComd.ChildNodes[3].InnerText;
                                break;

                            case MellaRa.DeviceType.device_epoch4b:
                                strFinalCmd = defaultComd.ChildNodes[2].InnerText;
                                break;

                            case MellaRa.DeviceType.device_epoch4:
                                strFinalCmd = defaultComd.ChildNodes[1].InnerText;
                                break;

                            default:
                                break;
                        }
                        // The parameter is glued on directly for ltcolor, 600, 650 and 6lt, and
                        // after a space for every other type. Example: a default text X with p "2"
                        // becomes "X2" on device_epoch600 and "X 2" on device_epochxt.
                        strFinalCmd += m_deviceType == MellaRa.DeviceType.device_epochltcolor || m_deviceType == MellaRa.DeviceType.device_epoch600 || m_deviceType == MellaRa.DeviceType.device_epoch650 || m_deviceType == MellaRa.DeviceType.device_epoch6lt ? p : " " + p;
                        bFindCmd = true;

                        break;
                    }

                    // Either branch sets bFindCmd, so the outer loop always stops after the first
                    // command node whose name matches.
                    if (bFindCmd)
                        break;
                }
            }

            return strFinalCmd;
        }

        /// <summary>
        /// Converts two text-encoded sample streams into "(min,max)" hex pairs. Each sample is two
        /// letters, each read as a nibble offset from 'A' (65). The value is (c1-65)*16 + (c2-65),
        /// then scaled by 255/190 and truncated. Example: min "BA" gives 16, and 255*16/190 =
        /// 21.47, so 21 or hex 15; max "LI" gives 184, scaled to 246 or hex f6; the result is
        /// "(15,f6)". The largest input "LO" (190) maps to ff. The hex digits are lowercase and not
        /// zero-padded.
        /// </summary>
        private string ConvertEpochWaveformToXT(string strMin, string strMax, Int32 nPoints)
        {

            string strConvertData = "";

            try
            {
                // Line breaks are stripped first so they cannot shift the two-character pairing of
                // samples.
                strMin = strMin.Replace("\r\n", "");
                strMax = strMax.Replace("\r\n", "");

                char[] chMax = strMax.ToCharArray();
                char[] chMin = strMin.ToCharArray();

                // The loop reads 2*nPoints characters from each string. nPoints of zero or less
                // yields an empty string.
                for (int i = 0; i < (nPoints * 2); i = i + 2)
                {

                    float nMin = ((Convert.ToInt32(chMin[i]) - 65) * 16) + (Convert.ToInt32(chMin[i + 1]) - 65);
                    int nActualMin = (int)(255f * nMin / 190f);

                    float nMax = ((Convert.ToInt32(chMax[i]) - 65) * 16) + (Convert.ToInt32(chMax[i + 1]) - 65);

                    int nActualMax = (int)(255f * nMax / 190f);

                    string strCnvtPair = string.Format("({0:x},{1:x})", nActualMin, nActualMax);

                    strConvertData = strConvertData + strCnvtPair;

                }
            }
            catch { }
            return strConvertData;

        }

        /// <summary>
        /// These flags store nothing of their own; each asks MellaRa.DeviceProperty about the
        /// current m_deviceType, so they follow any change to that field.
        /// </summary>
        public Boolean IsThicknessGage
        {
            get
            {
                return MellaRa.DeviceProperty.IsThicknessGage(m_deviceType);
            }
        }

        public Boolean IsGageViewSupportedThicknessGage
        {
            get
            {
                return MellaRa.DeviceProperty.IsGageViewSupportedThicknessGage(m_deviceType); ;
            }
        }

        public Boolean IsFlawDetector
        {
            get
            {
                return MellaRa.DeviceProperty.IsFlawDetector(m_deviceType);
            }
        }

        public Boolean IsEpoch4FlawDetector
        {
            get
            {
                return MellaRa.DeviceProperty.IsEpoch4FlawDetector(m_deviceType);
            }
        }

        public Boolean IsWindowsCeFlawDetector
        {
            get
            {
                return MellaRa.DeviceProperty.IsWindowsCeFlawDetector(m_deviceType);
            }
        }
        public Boolean IsFlawDetectorNotEpoch4
        {
            get
            {
                return MellaRa.DeviceProperty.IsFlawDetectorNotEpoch4(m_deviceType);
            }
        }

        public Boolean IsCompactFlawDetector
        {
            get
            {
                return MellaRa.DeviceProperty.IsCompactFlawDetector(m_deviceType);
            }
        }

        /// <summary>
        /// Unlike the neighbouring flags, this returns the stored m_bFileDirectory field rather
        /// than a value derived from the device type.
        /// </summary>
        public Boolean HasFileDirectory
        {
            get
            {
                return m_bFileDirectory;
            }
        }

        public Boolean DeviceHasTransducerSetups
        {
            get
            {
                return MellaRa.DeviceProperty.DeviceHasTransducerSetups(m_deviceType);

            }
        }

        public Boolean DeviceHasCustomLanguage
        {
            get
            {
                return MellaRa.DeviceProperty.DeviceHasCustomLanguage(m_deviceType);
            }
        }

        public Boolean DeviceSupportsCriteriaRead
        {
            get
            {
                return MellaRa.DeviceProperty.DeviceSupportsCriteriaRead(m_deviceType);
            }
        }

        /// <summary>
        /// Per-type tuning for opening the connection, looked up from MellaRa.DeviceProperty, like
        /// the capability flags above.
        /// </summary>
        private Int32 CommOpenWaitTime()
        {
            return MellaRa.DeviceProperty.CommOpenWaitTime(m_deviceType);
        }
        private Int32 CommOpenRetries()
        {
            return MellaRa.DeviceProperty.CommOpenRetries(m_deviceType);
        }

        public string[] FTPInfo
        {
            get { return this.m_strFTPInfo; }
        }

        public MellaRa.GageFtpClassTypes FTPTarget
        {
            get { return MellaRa.DeviceProperty.FTPTarget(m_deviceType); }
        }

        public string DeviceName
        {
            get { return this.m_strDeviceName; }
        }

        public MellaRa.DeviceType TypeDevice
        {
            get { return this.m_deviceType; }
        }

        public string DeviceComm
        {
            get { return this.m_strDeviceComm; }
        }

        public MellaRa.DeviceCommType CommunicationsType
        {
            get { return this.m_eCommType; }
        }

        public string DeviceVersion
        {
            get { return this.m_strDeviceVersion; }
        }


        /// <summary>
        /// Reading this property also resets m_error to NO_ERROR, so a second read returns
        /// NO_ERROR. ErrorFlag reads the same field without resetting it. The readers below assign
        /// m_error directly, and an error stays until this getter runs.
        /// </summary>
        public DeviceErrorFlag LastError
        {
            get
            {
                DeviceErrorFlag errorFlag = this.m_error;
                this.m_error = DeviceErrorFlag.NO_ERROR;
                return errorFlag;
            }
            set { this.m_error = value; }
        }


        /// <summary>
        /// Percentage of bytes uploaded, taken as an absolute value and capped at 100. Example: 512
        /// of 2048 gives 25. A zero file length gives Infinity, which is capped to 100, but zero of
        /// zero gives NaN, which Math.Min passes through unchanged.
        /// </summary>
        public double UploadProgres
        {
            get { return Math.Min(Math.Abs((double)m_nUploadedLength / (double)m_nUploadFileLength * 100), 100.0); }
        }

        /// <summary>
        /// Passes straight through to the comm object, as CommSetting does below; both read and
        /// write the same PortSettings value.
        /// </summary>
        public string PortSettings
        {
            get { return this.deviceCommPointer.PortSettings; }
            set { this.deviceCommPointer.PortSettings = value; }
        }

        public Boolean ReceiveMode
        {
            get { return this.deviceCommPointer.ReceiveMode; }
            set { this.deviceCommPointer.ReceiveMode = value; }
        }

        public Boolean IsConnected
        {
            get { return this.deviceCommPointer.IsConnected; }
        }


        public bool UploadRet
        {
            get { return this.m_UploadRet; }
            set { m_UploadRet = value; }
        }

        public int DefaultBaudRate
        {
            get { return this.m_DefaultBaudRate; }
        }

        /// <summary>
        /// UploadComplete and UploadCompleted both return the same m_bUploadCompleted field.
        /// </summary>
        public bool UploadComplete
        {
            get { return this.m_bUploadCompleted; }
        }
        public bool UploadCompleted { get { return this.m_bUploadCompleted; } }
        public string ErrorFlag
        {
            get { return this.m_error.ToString(); }
        }

        /// <summary>
        /// Each read of this property sends VER? to the device. Every occurrence of "OK" and CRLF
        /// is then removed, including any "OK" inside the version text itself.
        /// </summary>
        public string GageVersion
        {
            get
            {
                String result = this.SingleSend("VER?\r\n");
                result = result.Replace("OK", "");
                result = result.Replace("\r\n", "");
                return result;
            }
        }

        /// <summary>
        /// Extracts the text between "Version=" and the next comma in the assembly's full name.
        /// nLen subtracts the prefix length so the substring starts just after the '=' and stops
        /// before the comma.
        /// </summary>
        public string DllVersion
        {
            get
            {
                System.Reflection.Assembly thisExe;
                thisExe = System.Reflection.Assembly.GetExecutingAssembly();

                string strPrefix = "Version=";

                int nStart = thisExe.FullName.IndexOf(strPrefix);
                int nEnd = thisExe.FullName.IndexOf(",", nStart);

                int nLen = nEnd - nStart - strPrefix.Length;

                return thisExe.FullName.Substring(nStart + strPrefix.Length, nLen);
            }
        }

        public string DllLocation
        {
            get
            {
                System.Reflection.Assembly thisExe;
                thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // Returns the directory containing the executing assembly's file, not the file
                // path itself.
                return Path.GetDirectoryName(thisExe.Location);
            }
        }
        /// <summary>
        /// TimeOut and Retries tolerate a null deviceCommPointer: the getters return -1 and 0, and
        /// the setters do nothing.
        /// </summary>
        public int TimeOut
        {
            get { return deviceCommPointer != null ? deviceCommPointer.TimeOut : -1; }
            set { if (deviceCommPointer != null) deviceCommPointer.TimeOut = value; }
        }

        public int Retries
        {
            get { return deviceCommPointer != null ? deviceCommPointer.ReadingRetray : 0; }
            set { if (deviceCommPointer != null) deviceCommPointer.ReadingRetray = value; }
        }

        public string CommSetting
        {
            get { return deviceCommPointer.PortSettings; }
            set { deviceCommPointer.PortSettings = value; }
        }

        /// <summary>
        /// Returns an empty string without contacting the device when the type has no transducer
        /// setups.
        /// </summary>
        public string ReadTransducerList()
        {
            string strData = "";
            if (MellaRa.DeviceProperty.DeviceHasTransducerSetups(this.m_deviceType))
            {
                strData = this.ReadTransducerTable();
            }

            return strData;
        }

        /// <summary>
        /// Only Epoch 4 flaw detectors are read; other types get an empty string. The second
        /// argument is true only when the link type is USB.
        /// </summary>
        public string ReadFile(int nIndex)
        {
            string strData = "";
            if (MellaRa.DeviceProperty.IsEpoch4FlawDetector(this.m_deviceType))
            {
                strData = ReadEPFile(nIndex, m_eCommType == MellaRa.DeviceCommType.USB);
            }

            return strData;
        }

        /// <summary>
        /// Other types get null rather than an empty array, so callers must check for null.
        /// </summary>
        public byte[] ReadFileByte(int nIndex)
        {
            byte[] bytData = null;
            if (MellaRa.DeviceProperty.IsEpoch4FlawDetector(this.m_deviceType))
            {
                bytData = ReadEPFileByte(nIndex, m_eCommType == MellaRa.DeviceCommType.USB);
            }

            return bytData;
        }


        /// <summary>
        /// Only GageView-supported thickness gauges and compact flaw detectors are exported;
        /// anything else gets an empty string. The two RS232 35DL variants use the RS232 exporter,
        /// and every other allowed type uses ExportThicknessFile.
        /// </summary>
        public string ExportThicknessGageFileToCsv(string Filename)
        {
            string strData = "";

            if (this.IsGageViewSupportedThicknessGage || this.IsCompactFlawDetector)
            {
                if (m_deviceType == MellaRa.DeviceType.device_35dl_rs232 ||
                    m_deviceType == MellaRa.DeviceType.device_35dlhp_rs232)
                {
                    strData = ExportThicknessFileRS232(Filename);
                }
                else
                {
                    strData = ExportThicknessFile(Filename);
                }
            }
            return strData;
        }

        /// <summary>
        /// Dispatches by device family. GageView thickness gauges use the framed FILEREAD? reader,
        /// either the RS232 or the port variant. Other thickness gauges use the data-logger
        /// keystroke reader. Compact flaw detectors use the framed reader.
        /// </summary>
        public string ReadThicknessGageFile(string strFilename)
        {
            string strData = "";

            // thickness gages
            if (this.IsThicknessGage)
            {
                if (this.IsGageViewSupportedThicknessGage)
                {
                    // RS232 gages
                    if (m_deviceType == MellaRa.DeviceType.device_36dlp)
                    {
                        strData = ReadMG2FileRS232(strFilename);
                    }
                    // both USB and RS232
                    else if (MellaRa.DeviceProperty.DeviceSupportsUSBAndRS232(this.m_deviceType))
                    {
                        // The choice depends on whether the type supports both links, not on the
                        // current m_eCommType, so such devices take the RS232 path even when
                        // connected over USB.
                        strData = ReadMG2FileRS232(strFilename);
                    }
                    else
                    {
                        switch (m_deviceType)
                        {
                            case MellaRa.DeviceType.device_27mg:
                            case MellaRa.DeviceType.device_28dlplus:
                                // The timeout change is not undone after the read, so later calls
                                // on these two models keep the value 35.
                                deviceCommPointer.TimeOut = 35;
                                break;
                            default:
                                break;
                        }
                        strData = ReadMG2File(strFilename);
                    }
                }
                else //TML
                {
                    // ReadDataLogger is always called with true here, and the filename is not
                    // passed on this path.
                    strData = ReadDataLogger(true);
                }
            }
            else
            {
                if (IsWindowsCeFlawDetector)
                {
                    string strComm = "FILEREAD?" + strFilename;
                    deviceCommPointer.Send(strComm);
                    string strData1 = deviceCommPointer.RxBuffer();
                }
                else if (IsCompactFlawDetector)
                {
                    strData = ReadMG2File(strFilename);
                }

            }
            return strData;
        }

        /// <summary>
        /// Sends any caller-supplied command and reads until the OK line, after a wait length set
        /// by device type. A closed port returns "" without setting an error. An open port with an
        /// empty reply sets ERROR_OPEN_FILE through the LastError setter.
        /// </summary>
        public string ReadDeviceFileCriteria(string strCommand)
        {
            string strData = "";
            string strOK = "OK\r\n";

            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                // The receive state is reset before sending so leftovers from an earlier exchange
                // are not mixed into this reply.
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                deviceCommPointer.Send(strCommand);
                Thread.Sleep(MellaRa.DeviceProperty.SetupReadWaitTime(m_deviceType));

                Regex r = new Regex(strOK);
                deviceCommPointer.m_strEndRec = strOK;

                strData = deviceCommPointer.RxBuffer();
            }
            else return "";

            if (strData == "")
            {
                LastError = DeviceErrorFlag.ERROR_OPEN_FILE;
            }
            return strData;
        }

        /// <summary>
        /// Returns a Hashtable whose contents depend on the family. WinCE flaw detectors return the
        /// survey/criteria tables built by the XT adapter. Other non-Epoch4 flaw detectors return
        /// the file text keyed by the device-type enum name, plus an "Options" entry.
        /// Non-flaw-detectors return only the file text. Flaw detectors matching neither branch get
        /// an empty table.
        /// </summary>
        public Hashtable ReadDeviceFile(string Filename)
        {
            Hashtable returnHashTable = new Hashtable();

            string strData = "";
            if (IsFlawDetector)
            {
                if (IsWindowsCeFlawDetector)
                {
                    // The request is FILEREAD? followed by the filename, '?', and the device's own
                    // date and time as read from the device.
                    DateTime readTime = this.ReadDeviceDateTime();
                    string strComm = "FILEREAD?" + Filename + "?" + readTime.ToString();

                    bool bSuccess = deviceCommPointer.SendRequest(strComm);
                    if (!bSuccess)
                    {
                        // On failure the adapter's error is mapped: its over-12-hours code becomes
                        // ERROR_READING_FILE_OVER_12HOURS, and any other code becomes
                        // ERROR_OPEN_FILE. The returned table is then empty.
                        CEAdapter.CEAdapterError errorFlag = deviceCommPointer.xtAdapter.ErrorFlag;
                        switch (errorFlag)
                        {
                            case CEAdapter.CEAdapterError.ERROR_FILE_OVER_12HOURS:
                                m_error = DeviceErrorFlag.ERROR_READING_FILE_OVER_12HOURS;
                                break;
                            default:
                                m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                                break;
                        }
                    }
                    else
                    {
                        string strData1 = deviceCommPointer.RxBuffer();
                        // The result comes from the adapter's parsed tables, not from the text
                        // read into strData1.
                        returnHashTable = deviceCommPointer.xtAdapter.GetSurveyCriteriaTables();
                    }
                }
                else if (IsFlawDetectorNotEpoch4)
                {
                    strData = ReadThicknessGageFile(Filename);
                    // The key is the enum member name of m_deviceType, for example "device_38dlp".
                    returnHashTable.Add(m_deviceType.ToString(), strData);

                    string strOptions = ReadDeviceOptions();
                    returnHashTable.Add("Options", strOptions);
                }
            }
            else
            {
                strData = ReadThicknessGageFile(Filename);
                returnHashTable.Add(m_deviceType.ToString(), strData);
            }
            return returnHashTable;
        }

        /// <summary>
        /// Reads the option key of a compact flaw detector and rewrites it as an FTPOPTIONS line.
        /// Other types get an empty string. Example: "OPTIONS=ABC\r\nOK\r\n" loses "OK", then
        /// "OPTIONS=" becomes "FTPOPTIONS ", then CRLFs are removed, giving "FTPOPTIONS ABC".
        /// </summary>
        private string ReadDeviceOptions()
        {
            string strOptions = "";

            if (IsCompactFlawDetector)
            {
                this.deviceCommPointer.Clear();
                this.deviceCommPointer.Send("param_OptionsKey?");
                strOptions = this.deviceCommPointer.RxBuffer(50);
                // The port is cleared again after the read so any trailing bytes do not reach the
                // next command.
                this.deviceCommPointer.Clear();
                // "OK" is removed everywhere before the prefix rewrite, so an "OK" inside the
                // option text is lost as well.
                strOptions = strOptions.Replace("OK", "");
                strOptions = strOptions.Replace("OPTIONS=", "FTPOPTIONS ");
                strOptions = strOptions.Replace("\r\n", "");
            }
            return strOptions;
        }

        /// <summary>
        /// Only WinCE flaw detectors are queried, with FILEREADINGS? and the name. The tables come
        /// from the XT adapter. Any other type gets an empty Hashtable.
        /// </summary>
        public Hashtable ReadDeviceReadings(string Filename)
        {
            Hashtable returnHashTable = new Hashtable();
            if (IsWindowsCeFlawDetector)
            {
                string strComm = "FILEREADINGS?" + Filename;
                deviceCommPointer.SendRequest(strComm);
                string strData1 = deviceCommPointer.RxBuffer();
                returnHashTable = deviceCommPointer.xtAdapter.GetSurveyReadingTables();
            }
            return returnHashTable;
        }

        /// <summary>
        /// Drives a data logger by sending a fixed, model-specific sequence of single-character
        /// commands, then reads everything up to the OK line. Types not listed send nothing but
        /// still wait and read.
        /// </summary>
        private string ReadDataLogger(Boolean bAll)
        {
            string strData = "";
            ArrayList arrCmd = new ArrayList();

            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_25dl:
                case MellaRa.DeviceType.device_25dlhp:
                case MellaRa.DeviceType.device_25dlrr:
                    arrCmd.Add("T");
                    arrCmd.Add("T");
                    arrCmd.Add("T");
                    break;
                case MellaRa.DeviceType.device_8000:
                    arrCmd.Add("r");
                    arrCmd.Add("T");
                    arrCmd.Add("T");
                    arrCmd.Add("T");
                    break;
                case MellaRa.DeviceType.device_26dlplus:
                    arrCmd.Add("n");
                    arrCmd.Add("n");
                    arrCmd.Add("n");
                    break;
                default: // device_26xtdl
                    break;
            }

            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                // Each command is followed by a 50 ms pause, and a further 1 s wait comes before
                // reading. Example: an 8000 sends "r" and three "T"s, about 1.2 s in total.
                foreach (string strCommand in arrCmd)
                {
                    deviceCommPointer.Send(strCommand);
                    Thread.Sleep(50);
                }

                Thread.Sleep(1000);
                deviceCommPointer.m_strEndRec = "OK\r\n";
                strData = deviceCommPointer.RxBuffer();
                // An empty reply, or one without "OK\r\n", sets ERROR_OPEN_FILE. The partial text
                // is still returned.
                if (strData.Length > 0)
                {
                    if (strData.IndexOf("OK\r\n") < 0)
                    {
                        this.m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                    }
                }
                else m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                string strStatus = deviceCommPointer.GetStatus();
            }
            return strData;
        }

        /// <summary>
        /// Builds the framed FILEREAD? request and returns the raw reply bytes. Each line is padded
        /// to 40 characters and ended with CRLF. The first line carries STX (0x02) after its
        /// padding, and ETX (0x03) closes the frame.
        /// </summary>
        private byte[] ReadBinaryFile(string strFileName)
        {
            String strData = "";
            byte[] bytData = null;
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                // With m_boolFTPClass set, the SOBFREAD line carries "01" and an FMT37DLP format
                // line is added before the end-of-block line.
                if (m_boolFTPClass)
                {
                    string strFinalMsg = "FILEREAD?".PadRight(40);
                    strData = strFinalMsg + "\x02\r\n";
                    strFinalMsg = "SOBFREAD                           01".PadRight(40);
                    strData = strData + strFinalMsg + "\r\n";
                    // PadRight never truncates, so a name longer than 37 characters makes this
                    // line exceed 40. Example: "A.TXT" gives "FNAA.TXT" plus 32 spaces.
                    strFinalMsg = "FNA" + strFileName;
                    strFinalMsg = strFinalMsg.PadRight(40) + "\r\n";
                    strData += strFinalMsg;
                    strFinalMsg = "FMT37DLP".PadRight(40) + "\r\n";
                    strData += strFinalMsg;
                    strFinalMsg = "EOB1234".PadRight(40) + "\r\n";
                    strData += strFinalMsg;
                    strData += "\x03";
                }else{
                    string strFinalMsg = "FILEREAD?".PadRight(40);
                    strData = strFinalMsg + "\x02\r\n";
                    strFinalMsg = "SOBFREAD".PadRight(40);
                    strData = strData + strFinalMsg + "\r\n";
                    strFinalMsg = "FNA" + strFileName;
                    strFinalMsg = strFinalMsg.PadRight(40) + "\r\n";
                    strData += strFinalMsg;
                    strFinalMsg = "EOB1234".PadRight(40) + "\r\n";
                    strData += strFinalMsg;
                    strData += "\x03";
                }
                deviceCommPointer.Send(strData);
                Thread.Sleep(1000);

                bytData = deviceCommPointer.RxByteBuffer();
                // Only an empty reply is flagged as an error here; the content is not checked for
                // an OK line.
                if (bytData.Length == 0) m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                string strStatus = deviceCommPointer.GetStatus();
            }
            return bytData;
        }

        /// <summary>
        /// Returns the format line for 38DLP and 45MG types and an empty string otherwise. Its
        /// callers use it only for those types, so the framed line they add is never blank.
        /// </summary>
        private string GetFileOutput()
        {
            string fileOutput = "";
            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_38dlp:
                case MellaRa.DeviceType.device_38dlp_rs232:
                    fileOutput = "FMT38DLP";
                    break;
                case MellaRa.DeviceType.device_45mg:
                    fileOutput = "FMT45MG";
                    break;
                default:
                    break;
            }
            return fileOutput;
        }

        /// <summary>
        /// Reads one file as text using the framed FILEREAD? request. The loop body runs exactly
        /// once. The frame varies by type: 38DLP and 45MG add their own format line, other
        /// FTP-class devices add "01" and FMT37DLP, and the rest use the plain frame. Reply timing
        /// also varies: compact flaw detectors, 38DLP/45MG, and all others each use different
        /// waits.
        /// </summary>
        private string ReadMG2File(string strFileName)
        {
            String strData = "";
            string strOK = "OK\r\n";
            string strFinalMsg = "";
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {

                for (int i = 0; i < 1; i++)
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    Clear38Port();
                    

                    if (IsCompactFlawDetector)
                    {
                        // Compact flaw detectors get USBXDELAY=1 and a version read before the
                        // file request. The acknowledgement is read into strData and overwritten
                        // later.
                        deviceCommPointer.Send("USBXDELAY=1");
                        strData = deviceCommPointer.RxBuffer(50);
                        deviceCommPointer.Clear();
                        this.ReadDeviceVersion();
                    }

                    if (m_boolFTPClass)
                    {
                        if (m_deviceType == MellaRa.DeviceType.device_38dlp || m_deviceType == MellaRa.DeviceType.device_45mg)
                        {
                            String fileOutput = GetFileOutput();
                            string strLine = "FILEREAD?".PadRight(40);
                            strFinalMsg = strLine + "\x02\r\n";
                            strLine = "SOBFREAD".PadRight(40);
                            strFinalMsg = strFinalMsg + strLine + "\r\n";
                            strLine = "FNA" + strFileName;
                            strLine = strLine.PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strLine = fileOutput.PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strLine = "EOB1234".PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strFinalMsg += "\x03";
                        }
                        else
                        {
                            string strLine = "FILEREAD?".PadRight(40);
                            strFinalMsg = strLine + "\x02\r\n";
                            strLine = "SOBFREAD                           01".PadRight(40);
                            strFinalMsg = strFinalMsg + strLine + "\r\n";
                            strLine = "FNA" + strFileName;
                            strLine = strLine.PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strLine = "FMT37DLP".PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strLine = "EOB1234".PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strFinalMsg += "\x03";
                        }
                    }
                    else
                    {
                        string strLine = "FILEREAD?".PadRight(40);
                        strFinalMsg = strLine + "\x02\r\n";
                        strLine = "SOBFREAD".PadRight(40);
                        strFinalMsg = strFinalMsg + strLine + "\r\n";
                        strLine = "FNA" + strFileName;
                        strLine = strLine.PadRight(40) + "\r\n";
                        strFinalMsg += strLine;
                        strLine = "EOB1234".PadRight(40) + "\r\n";
                        strFinalMsg += strLine;
                        strFinalMsg += "\x03";
                    }
                    deviceCommPointer.Send(strFinalMsg);
                    deviceCommPointer.m_strEndRec = strOK;
                    if (IsCompactFlawDetector)
                    {
                        deviceCommPointer.Clear();
                        Thread.Sleep(250);
                        strData = deviceCommPointer.RxBuffer(50);
                    }
                    else
                    {

                        // For 38DLP and 45MG, after the first second the port is polled up to 2000
                        // times at 5 ms intervals until text arrives. That adds at least about 10
                        // s to the worst case, plus the time each RxBuffer call takes.
                        if (m_deviceType == MellaRa.DeviceType.device_38dlp || m_deviceType == MellaRa.DeviceType.device_45mg)
                        {
                            Thread.Sleep(1000);
                            int readAttempt = 2000;
                            strData = deviceCommPointer.RxBuffer();
                            while (strData == "" && readAttempt != 0)
                            {
                                readAttempt--;

                                Thread.Sleep(5);
                                strData = deviceCommPointer.RxBuffer();
                            }
                        }
                        else
                        {
                            Thread.Sleep(1000);
                            strData = deviceCommPointer.RxBuffer();
                        }
                    }

                    if (strData.Length > 0)
                    {
                        // When the reply lacks the OK line, the raw text is saved through
                        // FileUtility.SaveDeviceData before the error is set. An empty reply sets
                        // the error without saving.
                        if (strData.IndexOf("OK\r\n") < 0)
                        {
                            ObtaLio.FileUtility.SaveDeviceData(m_deviceType, strData);
                            this.m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                        }
                    }
                    else this.m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                    string strStatus = deviceCommPointer.GetStatus();

                    string strDataFile = string.Format("TextData_{0}.txt", i);

                }

            }
            return strData;
        }

        /// <summary>
        /// RS232 version of the framed file read. The 38DLP RS232 variant adds its format line, and
        /// other types use the plain frame. The exchange is done by SendRS232Command, which fills
        /// strData by reference. The same OK-line check applies as on the other link, but raw data
        /// is not saved on failure.
        /// </summary>
        private string ReadMG2FileRS232(string strFileName)
        {
            string strData = "";

            string strFinalMsg = "";

            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                string strLine = "";
                switch (m_deviceType)
                {
                    case MellaRa.DeviceType.device_38dlp_rs232:
                        {
                            String fileOutput = GetFileOutput();
                            strLine = "FILEREAD?".PadRight(40);
                            strFinalMsg = strLine + "\x02\r\n";
                            strLine = "SOBFREAD".PadRight(40);
                            strFinalMsg = strFinalMsg + strLine + "\r\n";
                            strLine = "FNA" + strFileName;
                            strLine = strLine.PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strLine = fileOutput.PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strLine = "EOB1234".PadRight(40) + "\r\n";
                            strFinalMsg += strLine;
                            strFinalMsg += "\x03";
                        }
                        break;
                    default:
                        strLine = "FILEREAD?".PadRight(40);
                        strFinalMsg = strLine + "\x02\r\n";
                        strLine = "SOBFREAD".PadRight(40);
                        strFinalMsg = strFinalMsg + strLine + "\r\n";
                        strLine = "FNA" + strFileName;
                        strLine = strLine.PadRight(40) + "\r\n";
                        strFinalMsg += strLine;
                        strLine = "EOB1234".PadRight(40) + "\r\n";
                        strFinalMsg += strLine;
                        strFinalMsg += "\x03";
                        break;
                }

                // send the command to the device
                SendRS232Command(strFinalMsg, ref strData);
                if (strData.Length > 0)
                {
                    if (strData.IndexOf("OK\r\n") < 0)
                    {
                        this.m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                    }
                }
                else this.m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
                string strStatus = deviceCommPointer.GetStatus();
            }
            return strData;
        }

        /// <summary>
        /// Requests file nIndex with "FRD " plus the index, for example "FRD 3". The reply is
        /// expected to close with the padded &lt;/EPOCH4&gt; tag and an OK line. It waits 200 ms
        /// before sending and 300 ms after; only an empty reply is flagged.
        /// </summary>
        private string ReadEPFile(int nIndex, Boolean bEP4Plus)
        {
            string strData = "";

            string strOK = "</EPOCH4>                                                  \r\nOK\r\n";
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                Thread.Sleep(200);
                deviceCommPointer.Send("FRD " + nIndex);

                deviceCommPointer.m_strEndRec = strOK;
                Thread.Sleep(300);

                strData = deviceCommPointer.RxBuffer();
                if (strData.Length == 0)
                    m_error = DeviceErrorFlag.ERROR_OPEN_FILE;

                string strStatus = deviceCommPointer.GetStatus();
            }
            return strData;
        }

        /// <summary>
        /// Byte form of the Epoch 4 file read, with the same command and terminator but without the
        /// fixed sleeps before reading.
        /// </summary>
        private byte[] ReadEPFileByte(int nIndex, Boolean bEP4Plus)
        {
            string strComm = "FRD " + nIndex;

            // verify the device is connected
            string strOK = "</EPOCH4>                                                  \r\nOK\r\n";
            byte[] returnData = null;
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                deviceCommPointer.Send(strComm);

                deviceCommPointer.m_strEndRec = strOK;

                returnData = deviceCommPointer.RxByteBuffer();
                if (returnData.Length == 0)
                    m_error = DeviceErrorFlag.ERROR_OPEN_FILE;

                string strStatus = deviceCommPointer.GetStatus();
            }
            return returnData;
        }

        /// <summary>
        /// Returns the editable parameters as a Hashtable. WinCE flaw detectors return the table
        /// parsed by the comm layer. Epoch 4 units are asked with EP?, and all others with
        /// EDITPARREAD?. For those two the raw text is stored under the key "EP".
        /// </summary>
        public Hashtable ReadEditableParameter()
        {
            string strData = "";
            Hashtable returnHash = new Hashtable();

            if (IsWindowsCeFlawDetector)
            {
                returnHash = this.ReadXTEditableParameter();
            }
            else
            {
                if (IsEpoch4FlawDetector)
                {
                    strData = ReadEPEditableParameter("EP?");

                    returnHash.Add("EP", strData);
                }
                else
                {
                    strData = ReadEPEditableParameter("EDITPARREAD?");

                    returnHash.Add("EP", strData);
                }
            }

            return returnHash;
        }

        private string ReadEPEditableParameter(string strCmd)
        {
            string strData = "";

            // The expected terminator has spaces between "OK" and the final CRLF, unlike the plain
            // "OK\r\n" used elsewhere. An empty reply is returned as is, without setting m_error.
            string strSpecialEnd = "\r\nOK                                           \r\n";
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                // send the command to the device
                deviceCommPointer.Send(strCmd);
                // allow some time for the device to respond
                Thread.Sleep(100);
                deviceCommPointer.m_strEndRec = strSpecialEnd;
                // get the data back from the device
                strData = deviceCommPointer.RxBuffer();
                string strStatus = deviceCommPointer.GetStatus();
            }
            return strData;
        }

        /// <summary>
        /// Sends EP? through SendRequest and reads a ready-built Hashtable from RxHtBuffer. The
        /// terminator comes from the shared m_strOK field, so its value at call time applies; the
        /// language-file readers set it to "OK\r\n".
        /// </summary>
        private Hashtable ReadXTEditableParameter()
        {
            Hashtable returnHash = new Hashtable();
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                deviceCommPointer.SendRequest("EP?");

                // allow some time for the device to respond
                Thread.Sleep(100);
                deviceCommPointer.m_strEndRec = m_strOK;

                returnHash = deviceCommPointer.RxHtBuffer();

            }
            return returnHash;
        }

        /// <summary>
        /// strName is sent to the device unchanged as the command. The timeout is saved because the
        /// inner reader forces it to 200, and it is restored afterwards. UploadRet turns false
        /// whenever m_error is not NO_ERROR, including an error left unread from an earlier call,
        /// since only the LastError getter clears it.
        /// </summary>
        public string ReadLanguageFile(string strName)
        {
            int TimeOutOld = deviceCommPointer.TimeOut;

            UploadRet = true;
            string strData = "";
            if (MellaRa.DeviceProperty.DeviceHasCustomLanguage(m_deviceType))
            {
                strData = ReadGageLanguageFile(strName);
            }
            // The restore runs even for devices without custom language support, where the timeout
            // was never changed.
            deviceCommPointer.TimeOut = TimeOutOld;
            if (this.m_error != DeviceErrorFlag.NO_ERROR) UploadRet = false;

            return strData;
        }

        /// <summary>
        /// Byte form of ReadLanguageFile, with the same timeout save and restore and UploadRet
        /// rule. Unsupported types get null.
        /// </summary>
        public byte[] ReadLanguageFileByte(string strName)
        {
            int TimeOutOld = deviceCommPointer.TimeOut;
            UploadRet = true;

            byte[] bytData = null;
            if (MellaRa.DeviceProperty.DeviceHasCustomLanguage(m_deviceType))
            {
                bytData = ReadGageLanguageFileByte(strName);
            }
            deviceCommPointer.TimeOut = TimeOutOld;
            if (this.m_error != DeviceErrorFlag.NO_ERROR) UploadRet = false;

            return bytData;
        }

        /// <summary>
        /// Clear and the 200 timeout are applied before the IsOpen check, so they take effect even
        /// when the port is closed. The caller restores the timeout.
        /// </summary>
        private string ReadGageLanguageFile(string strCmd)
        {
            string strData = "";
            deviceCommPointer.Clear();
            deviceCommPointer.TimeOut = 200;
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");

                m_strOK = "OK\r\n";

                deviceCommPointer.Send(strCmd);
                // A fixed one-second wait comes after sending, before the reply is read up to the
                // OK line.
                Thread.Sleep(1000);
                deviceCommPointer.m_strEndRec = m_strOK;

                strData = deviceCommPointer.RxBuffer();
                if (strData.Length == 0)
                    m_error = DeviceErrorFlag.ERROR_OPEN_FILE;

                string strStatus = deviceCommPointer.GetStatus();
            }
            return strData;
        }

        /// <summary>
        /// Same exchange as ReadGageLanguageFile, but the reply is returned as raw bytes and the
        /// port is cleared a second time once it is known to be open.
        /// </summary>
        private byte[] ReadGageLanguageFileByte(string strCmd)
        {
            byte[] bytData = null;
            deviceCommPointer.Clear();
            deviceCommPointer.TimeOut = 200;
            // verify the device is connected
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                m_strOK = "OK\r\n";

                deviceCommPointer.Send(strCmd);
                Thread.Sleep(1000);
                deviceCommPointer.m_strEndRec = m_strOK;

                bytData = deviceCommPointer.RxByteBuffer();
                if (bytData.Length == 0)
                    m_error = DeviceErrorFlag.ERROR_OPEN_FILE;

                string strStatus = deviceCommPointer.GetStatus();
            }
            return bytData;
        }
    }
}
