/*
 * Builds the link to an instrument, opens it and works out which model is on the other end. The
 * constructors and ConfigureDevice choose a WinUsbComm, ActiveSyncComm or SerialComm by device
 * type and store it in deviceCommPointer along with m_eCommType and m_deviceType. They then open
 * it with the timeout lowered to 200. The USB capability methods also fill
 * m_hashtableDeviceCapability with the tool names the device offers. Each Initialize_ method first
 * checks that the port is open, then sends queries, sleeps, reads each reply up to an end marker
 * and matches it against expected model text, setting m_strDeviceName, m_error, m_boolFTPClass and
 * m_strFTPInfo as it goes.
 */
using System;
using System.Collections;
using System.Threading;
using System.Text.RegularExpressions;
using System.Management;
using System.Xml;
using System.IO;

/// <summary>
///   Main device in the Epoch Software System.
/// </summary>
namespace Hardware
{
    public partial class Device : Device_Interface
    {
        #region Variable and enum Declaration
        /// <summary>
        /// Model this instance was configured for. It stays device_unknown until ConfigureDevice
        /// assigns it, and the identification methods compare reply text against it, so a reply
        /// naming a different model fails even when it parses.
        /// </summary>
        private MellaRa.DeviceType m_deviceType = MellaRa.DeviceType.device_unknown;

        /// <summary>
        /// Outcome flag of the last open or identification attempt. The Initialize_ methods set it
        /// to NO_ERROR, ERROR_INIT_DEVICE or ERROR_OPEN_PORT, and the string-type constructor sets
        /// ERROR_OPEN_PORT when configuration throws.
        /// </summary>
        private DeviceErrorFlag m_error = DeviceErrorFlag.NO_ERROR;

        private int m_iPicSize = 38518; //B-Scan size

        public bool m_bSimulate = false;
        private bool m_bFileDirectory = true;

        /// <summary>
        /// True when the FTPINFO? reply contains the FTPFREAD marker at an index greater than zero.
        /// It is written only when that reply is longer than 36 characters, so a short reply leaves
        /// the previous value.
        /// </summary>
        private bool m_boolFTPClass = false;

        /// <summary>
        /// Keeps this text until an identification method recognises the reply and replaces it with
        /// a model name.
        /// </summary>
        private string m_strDeviceName = "Unknown Device";
        /// <summary>
        /// Filled by Initialize_Epoch4Plus with the first non-empty version reply.
        /// </summary>
        private string m_strDeviceVersion = "";

        private byte[] m_byteData = null;

        /// <summary>
        /// ConfigureDevice resets this to UNKNOWN on entry, so it stays UNKNOWN when the port name
        /// is too short or when an exception stops a serial branch before its last line.
        /// </summary>
        private MellaRa.DeviceCommType m_eCommType = MellaRa.DeviceCommType.UNKNOWN;

        private XmlDocument doc = new XmlDocument();
        private ArrayList arValidCommands = new ArrayList();
        private Hashtable m_htGetCommandReference = new Hashtable();
        private Hashtable m_htResponseMask = new Hashtable();

        private string strXmlPath = "";

        #endregion

        #region Constructors

        /// <summary>
        /// Does no configuration. ConfigureDevice is the path in this file that picks the
        /// transport, records m_deviceType and opens the port, so it must run before any I/O.
        /// </summary>
        public Device()
        {
        }

        /// <summary>
        /// Configures capabilities for the given type and then opens the port. A port name shorter
        /// than three characters returns early with nothing opened. Any exception inside the try,
        /// including the NullReferenceException from a null strComm, is thrown on to the caller.
        /// </summary>
        public Device(MellaRa.DeviceType nDeviceType, string strComm)
        {
            m_strDeviceComm = strComm;
            m_hashtableDeviceCapability = new Hashtable();
            // Passed to the capability step as the command terminator; some of the USB capability
            // methods below store it in CmdTerminator.
            string strTerm = "\r\n";
            

            try
            {
                if (strComm.Length < 3)
                    return;

                // OpenDevice and the event creation run only when the capability step returns
                // true; on false no port is opened and eventReadBuf is not created here.
                if (ConfigureDeviceCapability(nDeviceType, strComm, strTerm))
                {
                    //  Slow down a timeout while checking the device commpairibility;
                    int oldTimeOut = deviceCommPointer.TimeOut;
                    // The saved timeout is put back only after OpenDevice returns, so an exception
                    // from OpenDevice leaves the timeout at 200.
                    deviceCommPointer.TimeOut = 200;
                    // For compact flaw detectors the baud rate is set to m_DefaultBaudRate before
                    // opening; several USB capability methods below set that field to 9600.
                    if (IsCompactFlawDetector)
                        deviceCommPointer.ConfigBaudRate(m_DefaultBaudRate);

                    OpenDevice();
                    //  Restore the Timeout
                    deviceCommPointer.TimeOut = oldTimeOut;
                    // Created unsignalled, and only on the successful configure path, so code
                    // waiting on it needs that path to have completed.
                    eventReadBuf = new ManualResetEvent(false);
                }
            }
            catch (Exception e)
            {
                string strE = "Error: ";
                strE += e.Message;
                strE += " Line: ";
                strE += e.Source;
                throw e;
            }

        }

        /// <summary>
        /// Runs the same sequence as the two-argument constructor, and an exception is likewise
        /// passed on to the caller.
        /// </summary>
        public Device(MellaRa.DeviceType nDeviceType, string strComm, bool bGageService, bool bTools)
        {
            m_strDeviceComm = strComm;
            m_hashtableDeviceCapability = new Hashtable();
            string strTerm = "\r\n";
            try
            {
                if (strComm.Length < 3)
                    return;

                if (ConfigureDeviceCapability(nDeviceType, strComm, strTerm))
                {
                    //  Slow down a timeout while checking the device commpairibility;
                    int oldTimeOut = deviceCommPointer.TimeOut;
                    deviceCommPointer.TimeOut = 200;
                    if (IsCompactFlawDetector)
                        deviceCommPointer.ConfigBaudRate(m_DefaultBaudRate);

                     OpenDevice();
                    //  Restore the Timeout
                    deviceCommPointer.TimeOut = oldTimeOut;
                    eventReadBuf = new ManualResetEvent(false);
                }
            }
            catch (Exception e)
            {
                string strE = "Error: ";
                strE += e.Message;
                strE += " Line: ";
                strE += e.Source;
                throw (e);
            }
        }

        /// <summary>
        /// Takes the device type as a decimal string and passes a profile to the capability step.
        /// Unlike the two constructors above, an exception inside the try is not rethrown; it is
        /// recorded as ERROR_OPEN_PORT.
        /// </summary>
        public Device(string strDeviceType, string strComm, bool bGageService, string strProfile)
        {
            // Parsed outside the try, so a non-numeric string makes Convert.ToInt32 throw a
            // FormatException straight out of the constructor. Any integer is accepted and cast,
            // even one with no named DeviceType member.
            MellaRa.DeviceType nDeviceType = (MellaRa.DeviceType)System.Convert.ToInt32(strDeviceType);
            m_strDeviceComm = strComm;
            m_hashtableDeviceCapability = new Hashtable();
            try
            {
                if (strComm.Length < 3)
                    return;

                if (ConfigureDeviceCapability(nDeviceType, strComm, "\r\n", strProfile))
                {
                    //  Slow down a timeout while checking the device commpairibility;
                    int oldTimeOut = deviceCommPointer.TimeOut;
                    deviceCommPointer.TimeOut = 200;
                    if (IsCompactFlawDetector)
                        deviceCommPointer.ConfigBaudRate(m_DefaultBaudRate);

                    OpenDevice();
                    //  Restore the Timeout
                    deviceCommPointer.TimeOut = oldTimeOut;
                    eventReadBuf = new ManualResetEvent(false);
                }

            }
            catch (Exception e)
            {
                string strE = "Error: ";
                strE += e.Message;
                strE += " Line: ";
                strE += e.Source;
                // Construction completes normally after a failure, so callers of this overload
                // must check the error flag.
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

        }

        /// <summary>
        /// Works like the others but without a profile. An exception in the try is caught and is
        /// neither rethrown nor recorded in m_error, so the object is returned in whatever state
        /// the failure left.
        /// </summary>
        public Device(MellaRa.DeviceType eDeviceType, string strComm, bool bGageService)
        {
            m_strDeviceComm = strComm;
            m_hashtableDeviceCapability = new Hashtable();
            try
            {
                if (strComm.Length < 3)
                    return;

                if (ConfigureDeviceCapability(eDeviceType, strComm, "\r\n"))
                {
                    //  Slow down a timeout while checking the device commpairibility;
                    int oldTimeOut = deviceCommPointer.TimeOut;
                    deviceCommPointer.TimeOut = 200;
                    if (IsCompactFlawDetector)
                        deviceCommPointer.ConfigBaudRate(m_DefaultBaudRate);

                    OpenDevice();
                    //  Restore the Timeout
                    deviceCommPointer.TimeOut = oldTimeOut;
                    eventReadBuf = new ManualResetEvent(false);
                }
            }
            catch (Exception e)
            {
                string strE = "Error: ";
                strE += e.Message;
                strE += " Line: ";
                strE += e.Source;
            }
        }
        #endregion
        #region protected Methds Config Device Compabilities..

        /// <summary>
        /// Creates a WinUsbComm for this model's product ID with the given terminator and adds six
        /// tool entries to the capability table. Hashtable.Add throws on a duplicate key, so a
        /// second call on the same table ends in the catch and returns false, although the comm
        /// object and comm type have already been replaced by then.
        /// </summary>
        protected bool ConfigureDeviceCapability_EPOCH_LT_USB(MellaRa.DeviceType eDeviceType,
                                                              string strComm,
                                                              string strTerm,
                                                              string strProfile)
        {
            bool bRetVal = true;

            try
            {
                m_eCommType = MellaRa.DeviceCommType.USB;
                m_DefaultBaudRate = 9600;
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.EPOCHLT_PRODUCT_ID, 300);
                deviceCommPointer.CmdTerminator = strTerm;

                m_hashtableDeviceCapability.Add(
                    "Upgrade Device Software",
                    MellaRa.DeviceTools.DevTools_UpgradeDeviceSoftware);

                m_hashtableDeviceCapability.Add(
                    "Editable Parameters",
                    MellaRa.DeviceTools.DevTools_EditableParameters);

                m_hashtableDeviceCapability.Add(
                    "Database Backup/Restore",
                    MellaRa.DeviceTools.DevTools_DatabaseBackup);

                m_hashtableDeviceCapability.Add(
                    "DGS Probe Library",
                    MellaRa.DeviceTools.DevTools_DGSProbeLibrary);

                m_hashtableDeviceCapability.Add(
                    "Screen Capture",
                    MellaRa.DeviceTools.DevTools_ScreenCapture);

                
                m_hashtableDeviceCapability.Add(
                    "Terminal",
                    MellaRa.DeviceTools.DevTools_Terminal);
            }
            catch
            {
                bRetVal = false;
            }


            return bRetVal;
        }

        /// <summary>
        /// Same setup as the method above but for a different product ID. The same duplicate-key
        /// rule applies, because the entries are added with Add.
        /// </summary>
        protected bool ConfigureDeviceCapability_EPOCH4PLUS_USB(MellaRa.DeviceType eDeviceType,
                                                              string strComm,
                                                              string strTerm,
                                                              string strProfile)
        {
            bool bRetVal = true;

            try
            {
                m_eCommType = MellaRa.DeviceCommType.USB;
                m_DefaultBaudRate = 9600;
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.EPOCH4PLUS_PRODUCT_ID, 300);
                deviceCommPointer.CmdTerminator = strTerm;

                m_hashtableDeviceCapability.Add(
                    "Upgrade Device Software",
                    MellaRa.DeviceTools.DevTools_UpgradeDeviceSoftware);

                m_hashtableDeviceCapability.Add(
                    "Editable Parameters",
                    MellaRa.DeviceTools.DevTools_EditableParameters);

                m_hashtableDeviceCapability.Add(
                    "Database Backup/Restore",
                    MellaRa.DeviceTools.DevTools_DatabaseBackup);

                m_hashtableDeviceCapability.Add(
                    "DGS Probe Library",
                    MellaRa.DeviceTools.DevTools_DGSProbeLibrary);

                m_hashtableDeviceCapability.Add(
                    "Screen Capture",
                    MellaRa.DeviceTools.DevTools_ScreenCapture);


                m_hashtableDeviceCapability.Add(
                    "Terminal",
                    MellaRa.DeviceTools.DevTools_Terminal);
            }
            catch
            {
                bRetVal = false;
            }


            return bRetVal;
        }

        /// <summary>
        /// Transport-only variant used by ConfigureDevice. It creates the USB comm object and sets
        /// the comm type and default baud rate, but it adds no capabilities and sets no terminator;
        /// ConfigureDevice assigns the terminator after its switch.
        /// </summary>
        private bool ConfigureDevice_EPOCH4PLUS_USB(long deviceType,
                                        string strComm,
                                        string strCommSettings,
                                        string strProfile)
        {

            bool bRetVal = true;

            try
            {
                m_eCommType = MellaRa.DeviceCommType.USB;
                m_DefaultBaudRate = 9600;
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.EPOCH4PLUS_PRODUCT_ID, 300);
            }
            catch
            {
                bRetVal = false;
            }

            return bRetVal;
        }


        /// <summary>
        /// Identifies the device by reading its version and model over an open port. On a match it
        /// sends an OK setting whose value depends on the device's language. At most five passes
        /// run, and a pass with an empty version reply simply retries.
        /// </summary>
        private bool Initialize_Epoch4Plus()
        {
            bool ret = false;

            if (deviceCommPointer.IsOpen == true)
            {
                deviceCommPointer.Clear();
                string strTemp = "";
                string s = "\r\n";

                // The receive end marker is CR LF while the version and model replies are read.
                deviceCommPointer.m_strEndRec = s;


                int count = 0;
                string strModel = "";
                // The loop also stops once the model reply contains EP anywhere. Example:
                // m_deviceType is device_epoch4plus and the reply begins with the device_epochlt
                // model text. No prefix test matches, m_error becomes ERROR_INIT_DEVICE, EP is
                // found at index 0, and the method returns false after one pass.
                while (count < 5 && strModel.IndexOf("EP") < 0)
                {
                    deviceCommPointer.Clear();
                    strTemp = this.ReadEpochVersion();

                    string strCompare = strTemp;

                    // An empty version reply skips the rest of the pass, including the error flag,
                    // so five empty replies return false without changing m_error.
                    if (strTemp.Length > 0)
                    {
                        m_strDeviceVersion = strTemp;
                        strTemp = this.ReadEpochModel();
                        strModel = strTemp;

                        s = "\r\n";

                        System.Threading.Thread.Sleep(300);
                        deviceCommPointer.m_strEndRec = s;

                        // IndexOf with start 0 over the full length returns 0 only when the reply
                        // begins with the text, so each test below is a prefix match. Two
                        // spellings are accepted for device_epochlt.
                        int i1 = strTemp.IndexOf("EPOCH 4P", 0, strTemp.Length);
                        int i2 = strTemp.IndexOf("EPOCH LT", 0, strTemp.Length);
                        int i3 = strTemp.IndexOf("EPCHN LT", 0, strTemp.Length);  // 2010-05-03

                        if ((i1 == 0 && m_deviceType == MellaRa.DeviceType.device_epoch4plus) ||   // E4Plus
                            (i2 == 0 && m_deviceType == MellaRa.DeviceType.device_epochlt) ||    // ELT
                            (i3 == 0 && m_deviceType == MellaRa.DeviceType.device_epochlt))    //2010-05-03 ELT (Different order of Language)
                        {
                            m_strDeviceName = strTemp;

                            string strLanguage = GetLanguage();

                            // Each test uses IndexOf(...) > 0, so the language word must come
                            // after at least one other character. A reply that begins with the
                            // word fails every test and reaches the final else, which sends the
                            // same value as the first group. The first group of languages shares
                            // one value, and each other named language sends its own literal.
                            if (strLanguage.IndexOf("ENGLISH") > 0
                                || strLanguage.IndexOf("KANJI") > 0
                                || strLanguage.IndexOf("CUSTOM") > 0
                                || strLanguage.IndexOf("CHINESE") > 0
                                || strLanguage.IndexOf("ITALIAN") > 0
                                || strLanguage.IndexOf("JAPANESE") > 0)
                            {
                                deviceCommPointer.Send("OK = on");
                            }
                            //2010/12/11 Added Deutsch
                            else if (strLanguage.IndexOf("GERMAN") > 0)
                            {
                                deviceCommPointer.Send("OK = EIN");
                            }
                            //2010/12/11 Added Francais
                            else if (strLanguage.IndexOf("FRENCH") > 0)
                            {
                                deviceCommPointer.Send("OK = EN");
                            }
                            //2011/10/02 Added Spanish
                            else if (strLanguage.IndexOf("SPANISH") > 0)
                            {
                                deviceCommPointer.Send("OK = ENC");
                            }
                            // 2011/12/01 Added Russian
                            else if (strLanguage.IndexOf("RUSSIAN") > 0)
                            {
                                deviceCommPointer.Send("OK = ÂÊË");
                            }
                            else
                                deviceCommPointer.Send("OK = on");

                            // Gives the device 800 ms to answer before the reply is collected.
                            System.Threading.Thread.Sleep(800);


                            // The reply to the OK setting is read up to OK followed by CR LF. Its
                            // text is not examined, so the result rests on the model match alone.
                            deviceCommPointer.m_strEndRec = "OK\r\n";
                            strTemp = deviceCommPointer.RxBuffer();

                            ret = true;
                            // The break skips the count increment; ret becomes true only on this
                            // path.
                            break;
                        }
                        else
                            this.m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }

                    count++;
                }

            }
            else
            {
                // A closed port fails at once without sending anything.
                this.m_error = Device.DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return ret;
        }

        /// <summary>
        /// Creates a WinUsbComm for DMG2_PRODUCT_ID, sets CmdTerminator to CR LF directly and
        /// writes eight tool entries. The entries are written with the indexer, which replaces an
        /// existing key, so a repeat call succeeds where the Add-based methods above return false.
        /// </summary>
        protected bool ConfigureDeviceCapability_MG2DL_USB(MellaRa.DeviceType eDeviceType,
                                                            string strComm,
                                                            string strTerm,
                                                            string strProfile)
        {
            bool bRetVal = true;

            try
            {
                m_eCommType = MellaRa.DeviceCommType.USB;
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.DMG2_PRODUCT_ID, 300);
                deviceCommPointer.CmdTerminator = "\r\n";

                m_hashtableDeviceCapability["Upgrade Device Software"] = MellaRa.DeviceTools.DevTools_MG2UpgradeDeviceSoftware;
                m_hashtableDeviceCapability["Screen Capture"] = MellaRa.DeviceTools.DevTools_ScreenCapture;
                m_hashtableDeviceCapability["Custom Language"] = MellaRa.DeviceTools.DevTools_CustomLanguage;
                m_hashtableDeviceCapability["WinXL"] = MellaRa.DeviceTools.DevTools_WinXL;
                m_hashtableDeviceCapability["Extended Custom Language"] = MellaRa.DeviceTools.DevTools_ExtCustomLanguage;
                m_hashtableDeviceCapability["Excel Custom Language"] = MellaRa.DeviceTools.DevTools_ExcelCustomLanguage;
                m_hashtableDeviceCapability["Terminal"] = MellaRa.DeviceTools.DevTools_Terminal;


                m_hashtableDeviceCapability["Text File Import"] = MellaRa.DeviceTools.DevTools_TextFileImport;
            }
            catch
            {
                bRetVal = false;
            }


            return bRetVal;
        }

        /// <summary>
        /// Transport-only counterpart that ConfigureDevice uses for both device_mg2 and
        /// device_27mg. Unlike the other USB variants, it leaves m_DefaultBaudRate unchanged.
        /// </summary>
        public bool ConfigureDevice_MG2DL_USB(long deviceType, string strComm, string strCommSettings, string strProfile)
        {
            bool bRetVal = true;

            try
            {
                m_eCommType = MellaRa.DeviceCommType.USB;
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.DMG2_PRODUCT_ID, 300);
            }
            catch
            {
                bRetVal = false;
            }


            return bRetVal;
        }


        /// <summary>
        /// Identifies the device in monitor mode over six passes. Even passes send GAGEINFO? and
        /// odd passes send TYPE, and each reply is read up to OK after a 200 ms pause.
        /// </summary>
        private bool InitializeMonitorMode_MG2DL()
        {
            string strDevice = "MG2";

            bool ret = false;

            if (deviceCommPointer.IsOpen == true)
            {
                for (int totalCount = 0; totalCount < 6; totalCount++)
                {
                    deviceCommPointer.Clear();

                    bool isCommandSent;

                    if (totalCount % 2 == 0)
                        isCommandSent = deviceCommPointer.Send("GAGEINFO?");
                    else
                        isCommandSent = deviceCommPointer.Send("TYPE");

                    System.Threading.Thread.Sleep(200);

                    string s = "OK";
                    string strGI01 = "";
                    deviceCommPointer.m_strEndRec = s;
                    string strTemp = deviceCommPointer.RxBuffer();

                    // The model text has to appear after index 0; a reply that starts with it does
                    // not count.
                    int iAmInMG2 = strTemp.IndexOf(strDevice, 0, strTemp.Length);

                    // Takes the single character 38 places after the first GI0, provided the reply
                    // is long enough. Example: GI0 at index 10 needs a length over 48 and yields
                    // the character at index 48. In every other case, including GI0 at index 0,
                    // strGI01 stays empty.
                    int iLangTemp = strTemp.IndexOf("GI0");
                    if (iLangTemp > 0)
                    {
                        if (strTemp.Length > (iLangTemp + 38))
                            strGI01 = strTemp.Substring(iLangTemp + 38, 1);
                    }




                    // There is no break here, so all six passes run. Each later match repeats the
                    // FTP query and overwrites the name and FTP fields, and ret stays true once it
                    // has been set.
                    if (iAmInMG2 > 0)
                    {
                        m_strDeviceName = "MG2";

                        deviceCommPointer.Send("FTPINFO?");

                        System.Threading.Thread.Sleep(200);

                        // The FTP reply is read with the end marker still set to OK from the first
                        // read.
                        strTemp = deviceCommPointer.RxBuffer();

                        // A reply of 36 characters or fewer leaves m_boolFTPClass and m_strFTPInfo
                        // as they were.
                        if (strTemp.Length > 36)
                        {
                            iAmInMG2 = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);

                            m_boolFTPClass = (iAmInMG2 > 0);

                            Regex reg = new Regex("\r\n");
                            // Splitting on CR LF gives one entry per reply line. The first entry
                            // is then replaced by the character taken from the GAGEINFO? reply, or
                            // by an empty string when none was found.
                            m_strFTPInfo = reg.Split(strTemp);

                            if (m_strFTPInfo.Length != 0)
                                m_strFTPInfo[0] = strGI01;     //currently only strFTPInfo[0] is used.  leave the rest of alone for now.

                        }


                        // A failing pass never resets m_error, so when nothing matches the flag
                        // keeps whatever an earlier call left.
                        m_error = DeviceErrorFlag.NO_ERROR;

                        ret = true;
                    }


                }


            }
            else
            {
                this.m_error = Device.DeviceErrorFlag.ERROR_OPEN_PORT;
            }


            return ret;
        }

        /// <summary>
        /// Identifies the device in monitor mode using TYPE queries only. m_error is set to
        /// ERROR_INIT_DEVICE up front, so every exit except a match reports failure; a closed port
        /// overwrites it with ERROR_OPEN_PORT.
        /// </summary>
        private bool InitializeMonitorMode_27MG()
        {
            string strDevice = "27MG";
            bool ret = false;

            this.m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;


            if (deviceCommPointer.IsOpen == true)
            {
                for (int totalCount = 0; totalCount < 6; totalCount++)
                {
                    deviceCommPointer.Clear();

                    bool isCommandSent = deviceCommPointer.Send("TYPE");
                    System.Threading.Thread.Sleep(200);

                    deviceCommPointer.m_strEndRec = "OK";
                    string strTemp = deviceCommPointer.RxBuffer();
                    int iAmInMG2 = strTemp.IndexOf(strDevice, 0, strTemp.Length);

                    // Only odd passes can succeed, and only when the reply starts with the "TYPE"
                    // echo and names the 27MG.
                    if (strTemp.Length > 4 && totalCount % 2 != 0 && strTemp.IndexOf("TYPE", 0) == 0)
                    {
                        // Example: the reply "TYPE 27MG OK" on pass 1 is accepted. Its length is
                        // over 4, the pass is odd, TYPE is at 0, and 27MG is found at index 5.
                        if (iAmInMG2 >= 0)
                        {
                            m_strDeviceName = "27MG";
                            ret = true;
                            totalCount = 7;
                            m_error = DeviceErrorFlag.NO_ERROR;
                            break;
                        }
                    }
                }
            }
            else
                this.m_error = Device.DeviceErrorFlag.ERROR_OPEN_PORT;

            return ret;
        }
        /// <summary>
        /// Identifies the device in application mode, sending only GAGEINFO? on each of six passes
        /// and looking for strName after index 0 in the reply. The name recorded on a match depends
        /// on m_deviceType, so m_deviceType must be device_mg2 or device_27mg; with any other type
        /// every pass fails.
        /// </summary>
        private bool InitializeApplicationMode_MG2(string strName)
        {
            bool ret = false;

            if (deviceCommPointer.IsOpen == true)
            {
                for (int totalCount = 0; totalCount < 6; totalCount++)
                {
                    deviceCommPointer.Clear();

                    string strTemp;

                    bool isCommandSent = deviceCommPointer.Send("GAGEINFO?");
                    System.Threading.Thread.Sleep(200);

                    string strGI01 = "";
                    deviceCommPointer.m_strEndRec = "OK";
                    strTemp = deviceCommPointer.RxBuffer();

                    int iAmInMG2 = strTemp.IndexOf(strName, 0, strTemp.Length);
                    int iLangTemp = strTemp.IndexOf("GI0");
                    if (iLangTemp > 0)
                    {
                        if (strTemp.Length > (iLangTemp + 38))
                            strGI01 = strTemp.Substring(iLangTemp + 38, 1);
                    }


                    // Each matching branch handles the FTP reply and then breaks on the first
                    // match, unlike the monitor-mode loop.
                    if (iAmInMG2 > 0 && m_deviceType == MellaRa.DeviceType.device_mg2)
                    {
                        m_strDeviceName = "MG2";

                        deviceCommPointer.Send("FTPINFO?");

                        System.Threading.Thread.Sleep(200);

                        strTemp = deviceCommPointer.RxBuffer();

                        if (strTemp.Length > 36)
                        {
                            iAmInMG2 = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);

                            m_boolFTPClass = (iAmInMG2 > 0);

                            Regex reg = new Regex("\r\n");
                            m_strFTPInfo = reg.Split(strTemp);

                            if (m_strFTPInfo.Length != 0)
                                m_strFTPInfo[0] = strGI01;

                        }

                        m_error = DeviceErrorFlag.NO_ERROR;

                        ret = true;

                        break;
                    }

                    if (iAmInMG2 > 0 && m_deviceType == MellaRa.DeviceType.device_27mg)
                    {
                        m_strDeviceName = "27MG";

                        deviceCommPointer.Send("FTPINFO?");

                        System.Threading.Thread.Sleep(200);

                        strTemp = deviceCommPointer.RxBuffer();

                        if (strTemp.Length > 36)
                        {
                            iAmInMG2 = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);

                            m_boolFTPClass = (iAmInMG2 > 0);

                            Regex reg = new Regex("\r\n");
                            m_strFTPInfo = reg.Split(strTemp);

                            if (m_strFTPInfo.Length != 0)
                                m_strFTPInfo[0] = strGI01;

                        }

                        m_error = DeviceErrorFlag.NO_ERROR;

                        ret = true;

                        break;
                    }
                    else
                    {
                        // This else pairs only with the device_27mg test. The device_mg2 branch
                        // always breaks, so reaching here means neither branch matched.
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }


            }
            else
            {
                this.m_error = Device.DeviceErrorFlag.ERROR_OPEN_PORT;
            }


            return ret;
        }

        /// <summary>
        /// Combines both query styles: even passes send GAGEINFO? and odd passes send TYPE. A reply
        /// that contains strName after index 0 is handled by type as in
        /// InitializeApplicationMode_MG2; otherwise an odd-pass TYPE echo is accepted as a
        /// fallback.
        /// </summary>
        private bool Initialize_MG2(string strName)
        {
            bool ret = false;

            if (deviceCommPointer.IsOpen == true)
            {
                for ( int totalCount = 0; totalCount < 6 ; totalCount++ )
                {
                    deviceCommPointer.Clear();

                    string strTemp;

                    bool isCommandSent;

                    if (totalCount % 2 == 0)
                        isCommandSent = deviceCommPointer.Send("GAGEINFO?");
                    else
                        isCommandSent = deviceCommPointer.Send("TYPE");
                    
					System.Threading.Thread.Sleep(200);

                    string s = "OK";
                    string strGI01 = "";
                    deviceCommPointer.m_strEndRec = s;
                    strTemp = deviceCommPointer.RxBuffer();

                    int iAmInMG2 = strTemp.IndexOf(strName, 0, strTemp.Length);

                    int iLangTemp = strTemp.IndexOf("GI0");
                    if (iLangTemp > 0)
                    {
                        if (strTemp.Length > (iLangTemp + 38))
                            strGI01 = strTemp.Substring(iLangTemp + 38, 1);
                    }


                    if (iAmInMG2 > 0 && m_deviceType == MellaRa.DeviceType.device_mg2)
                    {
                        m_strDeviceName = "MG2";

                        deviceCommPointer.Send("FTPINFO?");

                        System.Threading.Thread.Sleep(200);

                        strTemp = deviceCommPointer.RxBuffer();

                        if (strTemp.Length > 36)
                        {
                            iAmInMG2 = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);

                            m_boolFTPClass = (iAmInMG2 > 0);

                            Regex reg = new Regex("\r\n");
                            m_strFTPInfo = reg.Split(strTemp);

                            if (m_strFTPInfo.Length != 0)
                                m_strFTPInfo[0] = strGI01;     //currently only strFTPInfo[0] is used.  leave the rest of alone for now.

                        }


                        m_error = DeviceErrorFlag.NO_ERROR;

                        ret = true;

                        break;
                    }

                    if (iAmInMG2 > 0 && m_deviceType == MellaRa.DeviceType.device_27mg)
                    {
                        m_strDeviceName = "MG2";

                        deviceCommPointer.Send("FTPINFO?");

                        System.Threading.Thread.Sleep(200);

                        strTemp = deviceCommPointer.RxBuffer();

                        if (strTemp.Length > 36)
                        {
                            iAmInMG2 = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);

                            m_boolFTPClass = (iAmInMG2 > 0);

                            Regex reg = new Regex("\r\n");
                            m_strFTPInfo = reg.Split(strTemp);

                            if (m_strFTPInfo.Length != 0)
                                m_strFTPInfo[0] = strGI01;     //currently only strFTPInfo[0] is used.  leave the rest of alone for now.

                        }


                        m_error = DeviceErrorFlag.NO_ERROR;

                        ret = true;

                        break;
                    }
                    // Fallback for a device that echoes TYPE but is not otherwise recognised. The
                    // two characters after the echo become the device name and ret is true, yet
                    // m_error is ERROR_INIT_DEVICE, so callers can tell this case from a full
                    // match by the flag. Example: the reply "TYPExy OK" on pass 1 gives the name
                    // "xy".
                    if ( strTemp.Length > 5 && totalCount % 2 != 0 && strTemp.IndexOf( "TYPE", 0 ) == 0 )
                    {
                        m_strDeviceName = strTemp.Substring(4, 2);

                        ret = true;

                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;

                        break;
                    }
                    else
                    {
                        // A pass that does not match marks the error, and the loop goes on to the
                        // next query.
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }


            }
            else
            {
                this.m_error = Device.DeviceErrorFlag.ERROR_OPEN_PORT;
            }


            return ret;
        }
        #endregion
        #region Configure Device Type...
        /// <summary>
        /// Configure with two parameters.
        /// </summary>
        public bool ConfigureDevice(long ndType, string strComm)
        {
            // Forwards with empty settings and profile. Serial types therefore use the SerialComm
            // constructor without a profile, and the default branch falls back to the port's own
            // settings or to COM1.
            return ConfigureDevice(ndType, strComm, "", "");
        }

        /// <summary>
        /// Chooses and opens the transport for a numeric device type. A port name shorter than
        /// three characters returns false before any comm object is touched. USB types go through
        /// the transport-only helpers, ActiveSync types get an ActiveSyncComm with a product ID,
        /// and all other types get a SerialComm with XonXoff handshaking. After the switch, the
        /// terminator and m_deviceType are set and the port is opened with the timeout at 200.
        /// </summary>
        public bool ConfigureDevice(long ndType, string strComm, string strCommSettings, string strProfile)
        {
            bool bRetVal = true;
            // The cast accepts any number; a value with no matching case lands in the default
            // serial branch.
            MellaRa.DeviceType nDeviceType = (MellaRa.DeviceType)ndType;
            m_eCommType = MellaRa.DeviceCommType.UNKNOWN;
            try
            {
                if (strComm.Length < 3)
                {
                    bRetVal = false;
                }
                else
                {
                    switch (nDeviceType)
                    {
                            // New Device MG2DL
                        case MellaRa.DeviceType.device_mg2:
                        case MellaRa.DeviceType.device_27mg:
                            bRetVal = ConfigureDevice_MG2DL_USB(ndType, strComm, strCommSettings, strProfile);
                            break;
                        case MellaRa.DeviceType.device_35:
                        case MellaRa.DeviceType.device_35dl:
                        case MellaRa.DeviceType.device_35dlhp:
                            bRetVal = ConfigureDevice_35DL_USB(ndType, strComm, strCommSettings, strProfile);
                            break;
                        case MellaRa.DeviceType.device_38dlp:
                            bRetVal = ConfigureDevice_38DLP_USB(ndType, strComm, strCommSettings, strProfile);
                            break;
                        case MellaRa.DeviceType.device_45mg:
                            bRetVal = ConfigureDevice_45MG_USB(ndType, strComm, strCommSettings, strProfile);
                            break;
                        case MellaRa.DeviceType.device_epoch4plus:
                            bRetVal = ConfigureDevice_EPOCH4PLUS_USB(ndType, strComm, strCommSettings, strProfile);
                            break;
                        case MellaRa.DeviceType.device_epochlt:
                            bRetVal = ConfigureDevice_EPOCH_LT_USB(ndType, strComm, strCommSettings, strProfile);
                            break;
                        case MellaRa.DeviceType.device_epochxt:
                            deviceCommPointer = new ActiveSyncComm(nDeviceType);
                            deviceCommPointer.ProductID = (long)MellaRa.DeviceID.EPOCHXT_PRODUCT_ID;//Ethernet
                            m_eCommType = MellaRa.DeviceCommType.ASYNC;
                            break;
                        case MellaRa.DeviceType.device_epochAFD_PA:
                        case MellaRa.DeviceType.device_epoch1000:
                        case MellaRa.DeviceType.device_epoch1000i:
                            deviceCommPointer = new ActiveSyncComm(nDeviceType);
                            deviceCommPointer.ProductID = (long)MellaRa.DeviceID.EPOCH1000_PRODUCT_ID;
                            m_eCommType = MellaRa.DeviceCommType.ASYNC;
                            break;
                        // Default to serial com port...
                        case MellaRa.DeviceType.device_epoch4:
                        case MellaRa.DeviceType.device_epoch4b:
                            // An empty profile selects the one-argument SerialComm constructor;
                            // any other value, null included, goes to the profile overload.
                            deviceCommPointer = strProfile == "" ?
                                                                    new SerialComm(strComm)
                                                                 :
                                                                    new SerialComm(strComm, strProfile);
                            // The settings string appends fixed fields to the port name, so COM3
                            // becomes COM3,38400,8,0,0; the serial models below use 19200 in that
                            // position instead.
                            strCommSettings = strComm + ",38400,8,0,0";
                            deviceCommPointer.PortSettings = strCommSettings;
                            deviceCommPointer.HandShakeType = "XonXoff";
                            m_eCommType = MellaRa.DeviceCommType.RS232;
                            break;
                        case MellaRa.DeviceType.device_epochltcolor:
                            deviceCommPointer = strProfile == "" ?
                                                                 new SerialComm(strComm)
                                                                : new SerialComm(strComm, strProfile);
                            deviceCommPointer.ProductID = 117; // needs to be a ltcolor number
                            strCommSettings = strComm + ",19200,8,0,0";
                            deviceCommPointer.PortSettings = strCommSettings;
                            deviceCommPointer.HandShakeType = "XonXoff";
                            // This is the only serial branch that also calls ConfigBaudRate with
                            // m_DefaultBaudRate, after the port settings are assigned.
                            deviceCommPointer.ConfigBaudRate(m_DefaultBaudRate);
                            m_eCommType = MellaRa.DeviceCommType.RS232;
                            break;
                        case MellaRa.DeviceType.device_epoch600:
                            deviceCommPointer = strProfile == "" ?
                                                                new SerialComm(strComm)
                                                                : new SerialComm(strComm, strProfile);
                            deviceCommPointer.ProductID = 119;
                            strCommSettings = strComm + ",19200,8,0,0";
                            deviceCommPointer.PortSettings = strCommSettings;
                            deviceCommPointer.HandShakeType = "XonXoff";
                            m_eCommType = MellaRa.DeviceCommType.RS232;
                            break;
                        case MellaRa.DeviceType.device_epoch650:
                            deviceCommPointer = strProfile == "" ?
                                                                new SerialComm(strComm)
                                                                : new SerialComm(strComm, strProfile);
                            deviceCommPointer.ProductID = 183;
                            strCommSettings = strComm + ",19200,8,0,0";
                            deviceCommPointer.PortSettings = strCommSettings;
                            deviceCommPointer.HandShakeType = "XonXoff";
                            m_eCommType = MellaRa.DeviceCommType.RS232;
                            break;
                        case MellaRa.DeviceType.device_epoch6lt:
                            deviceCommPointer = strProfile == "" ?
                                                                new SerialComm(strComm)
                                                                : new SerialComm(strComm, strProfile);
                            deviceCommPointer.ProductID = 199;
                            strCommSettings = strComm + ",19200,8,0,0";
                            deviceCommPointer.PortSettings = strCommSettings;
                            deviceCommPointer.HandShakeType = "XonXoff";
                            m_eCommType = MellaRa.DeviceCommType.RS232;
                            break;
                        case MellaRa.DeviceType.device_37dlp:
                        case MellaRa.DeviceType.device_25dlp:
                        case MellaRa.DeviceType.device_25dl:
                        case MellaRa.DeviceType.device_25dlhp:
                        case MellaRa.DeviceType.device_25dlrr:
                        case MellaRa.DeviceType.device_26xtdl:
                        case MellaRa.DeviceType.device_26dlplus:
                        case MellaRa.DeviceType.device_8000:
                            // These models keep whatever port settings the SerialComm was created
                            // with; only the XonXoff handshake and ProductID 0 are forced.
                            deviceCommPointer = strProfile == "" ?
                                                                    (Comm)new SerialComm(strComm)
                                                                 :
                                                                    new SerialComm(strComm, strProfile);
                            if (deviceCommPointer.HandShakeType != "XonXoff")
                            {
                                deviceCommPointer.HandShakeType = "XonXoff";
                            }
                            deviceCommPointer.ProductID = 0;//RS232
                            m_eCommType = MellaRa.DeviceCommType.RS232;

                            break;
                        default:
                            deviceCommPointer = strProfile == "" ?
                                                                    (Comm)new SerialComm(strComm)
                                                                 :
                                                                    new SerialComm(strComm, strProfile);
                            // When no settings are passed, the port's existing settings are kept
                            // and copied back into strCommSettings. Only when those are empty as
                            // well is COM1:,19200,8,0,0 assigned, and strComm plays no part in
                            // that string.
                            if (strCommSettings == "")
                            {
                                if (deviceCommPointer.PortSettings == "")
                                {
                                    strCommSettings = "COM1:,19200,8,0,0";
                                    deviceCommPointer.PortSettings = strCommSettings;
                                }
                                else
                                {
                                    strCommSettings = deviceCommPointer.PortSettings;
                                }
                            }
                            if (deviceCommPointer.HandShakeType != "XonXoff")
                            {
                                deviceCommPointer.HandShakeType = "XonXoff";
                            }
                            deviceCommPointer.ProductID = 0;//RS232
                            m_eCommType = MellaRa.DeviceCommType.RS232;
                            break;
                    }

                    // Set here for every branch, including the transport-only USB helpers, which
                    // do not set it themselves.
                    deviceCommPointer.CmdTerminator = "\r\n";
                    // Recorded before opening, so later identification, which compares reply text
                    // against m_deviceType, sees the requested model.
                    m_deviceType = nDeviceType;


                    //  Slow down a timeout while checking the device commpairibility;
                    int oldTimeOut = deviceCommPointer.TimeOut;
                    // The timeout is lowered to 200 only around OpenDevice and restored after it
                    // returns.
                    deviceCommPointer.TimeOut = 200;


                    // This overwrites the result the switch produced, so the return value reflects
                    // only whether OpenDevice succeeded or an exception occurred.
                    bRetVal = OpenDevice();
                    //  Restore the Timeout
                    deviceCommPointer.TimeOut = oldTimeOut;


                    // A new unsignalled event replaces any earlier one each time this line is
                    // reached, including when OpenDevice returned false.
                    eventReadBuf = new ManualResetEvent(false);


                }
            }
            catch (Exception e)
            {
                string strE = "Error: ";
                strE += e.Message;
                strE += " Line: ";
                strE += e.Source;
                // Any exception, including a NullReferenceException from a null strComm or an
                // unset comm pointer, ends in a false result instead of propagating.
                bRetVal = false;
            }
            return bRetVal;
        }
        #endregion

        /// <summary>
        /// Three-argument form used by the constructors that take no profile; it forwards an empty
        /// profile to the four-argument overload.
        /// </summary>
        private bool ConfigureDeviceCapability(MellaRa.DeviceType nDeviceType, string strComm, string strTerm)
        {
            return ConfigureDeviceCapability(nDeviceType, strComm, strTerm, "");
        }

    }
}
