/*
 * Model-specific handshakes over a single `Comm` link (serial or WinUSB) for the `Device` class.
 * Configure methods build the link and set comm type and default baud rate; the USB capability
 * method also fills the capability table. Initialize methods send identity queries (`GAGEINFO?`,
 * `TYPE`, `T`, `ML?`), look for a model string in the reply, record `m_strDeviceName`, then read
 * `FTPINFO?` into `m_strFTPInfo` and `m_boolFTPClass` and report through `m_error`. The interface
 * members at the end wire these together: `Initialize` must run first to create the capability
 * table and link, and `Connect` then opens and initializes the device.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Threading;
using MellaRa;

namespace Hardware
{    
    public partial class Device : Device_Interface
    {

        public ManualResetEvent eventReadBuf;
        public Int64 m_nFileSize;
        
        /// <summary>
        /// Upload progress counters. Assigned nowhere in this part of the class, so their meaning
        /// comes from the code that sets them.
        /// </summary>
        private Int64 m_nUploadFileLength;
        private Int64 m_nUploadedLength;
        private Bitmap m_screenshotBitmap;
        private int m_iMonitorFlag = 0;
        private int m_nUploadFileNum;
        private int m_DefaultBaudRate;

        public bool m_UploadRet;
        public bool m_bUploadCompleted;
        private bool m_bMonitorFlag;

        private string m_strOK;
        private string m_strUploadFile;
        /// <summary>
        /// Lines of the last `FTPINFO?` reply split on CRLF, with element 0 overwritten by a model
        /// property. It starts as null, and some init paths leave it as it was when the reply is
        /// too short.
        /// </summary>
        private string[] m_strFTPInfo = null;
        private string m_strDeviceComm;

        /// <summary>
        /// Holds uploaded-file data. Nothing in this part of the class reads or writes it.
        /// </summary>
        private Hashtable m_hashtableUploadFile;
        /// <summary>
        /// Maps tool menu names to `DeviceTools` values. `Initialize` replaces it with an empty
        /// table on every call, so only the capability method run for the current model decides its
        /// contents.
        /// </summary>
        private Hashtable m_hashtableDeviceCapability;

        /// <summary>
        /// The single link every query here goes through. Configure methods replace it with a
        /// `SerialComm` or `WinUsbComm`, and `Initialize` quits the previous one before that
        /// happens.
        /// </summary>
        private Comm deviceCommPointer;

        private EP4FileInfoCollection m_oEP4FileInfoCol;
        private EP4FileInfoCollection m_oTransducerInfoCol;
        private CThkLangInfoCollection m_oCustomLangInfoCol;

        #region DLG
        /// <summary>
        /// Makes at most two passes: `GAGEINFO?` on the first, `T` on the second. It stops at the
        /// first reply that contains the model name. On a match the stored name comes from
        /// `DeviceProperty` for `m_deviceType`, not from the reply text. It returns true on a
        /// match, or at once when the device answers "ER:UNKNOWN COMMAND" and `strName` is "8500".
        /// A first-pass miss sets `ERROR_INIT_DEVICE`, and a second-pass success does not clear it,
        /// so the return value is the result to trust.
        /// </summary>
        private bool Initialize_25DLP(string strName, bool bCheckSingle)
        {
            bool bOK = false;
            string temp;

            if (deviceCommPointer.IsOpen)
            {
                // `Clear` runs at the top of each pass so the read below sees only this pass's
                // reply.
                for (int i = 0; i < 2; i++)
                {
                    deviceCommPointer.Clear();
                    if (i % 2 == 0)
                    {
                        // Starts at 0 so that, without the `+GAGEINFO?` probe, the `> -1` test
                        // below still sends plain `GAGEINFO?`.
                        int bPlusInfo = 0;
                        if (m_eCommType == DeviceCommType.RS232)
                        {
                            if (bCheckSingle)
                            {
                                deviceCommPointer.Send("+GAGEINFO?");
                                temp = deviceCommPointer.RxBuffer();
                                bPlusInfo = temp.IndexOf("ER:");
                            }
                        }
                        // `IndexOf` gives -1 only when the probe ran and its reply had no "ER:".
                        // In that case no second command is sent this pass, and the read below
                        // takes whatever follows the probe reply.
                        if (bPlusInfo > -1)
                        {
                            deviceCommPointer.Clear();
                            deviceCommPointer.Send("GAGEINFO?");
                        }
                    }
                    else
                        deviceCommPointer.Send("T");

                    string strEndRec = "OK";
                    string strProperties = "";
                    // The end marker is set to "OK" before each `RxBuffer` call in this method.
                    deviceCommPointer.m_strEndRec = strEndRec;
                    temp = deviceCommPointer.RxBuffer();

                    // This reply is treated as a valid answer only when "8500" was asked for. For
                    // any other name it falls through to the normal name search.
                    if (temp.IndexOf("ER:UNKNOWN COMMAND") >= 0)
                    {
                        if (strName == "8500")
                        {
                            m_strDeviceName = strName;
                            bOK = true;
                            return bOK;
                        }
                    }

                    int iPos;
                    // On the `T` pass only the first four characters of the name are searched. For
                    // example, "25DLP" is looked for as "25DL", and names shorter than four
                    // characters are searched whole.
                    if (i % 2 != 0)
                    {
                        if (strName.Length < 4)
                            iPos = temp.IndexOf(strName, 0, temp.Length);
                        else
                            iPos = temp.IndexOf(strName.Substring(0, 4), 0, temp.Length);
                    }
                    else
                        iPos = temp.IndexOf(strName, 0, temp.Length);

                    // "GI0" at index 0 is skipped because the test is `> 0`. With "GI0" at index
                    // 10, the property character is taken from index 48, but only if the reply is
                    // longer than 48 characters.
                    int iStart = temp.IndexOf("GI0");

                    if (iStart > 0)
                    {
                        int iLanguage = checked(iStart + 38);
                        if (iLanguage < temp.Length)
                            strProperties = temp.Substring(iLanguage, 1);
                    }

                    // Any index from 0 counts as a match. A miss records `ERROR_INIT_DEVICE` and
                    // the loop goes on to the next pass.
                    if (iPos >= 0)
                    {
                        m_strDeviceName = DeviceProperty.GetDeviceShortName(m_deviceType);
                        bOK = true;
                        deviceCommPointer.Clear();
                        deviceCommPointer.Send("FTPINFO?");
                        // A fixed 750 ms wait before reading the `FTPINFO?` reply.
                        Thread.Sleep(750);
                        temp = deviceCommPointer.RxBuffer();
                        // Only replies longer than 930 characters are parsed. A shorter reply
                        // leaves a one-element array holding null, which the `DeviceProperty`
                        // value below then replaces.
                        if (temp.Length > 930)
                        {
                            iPos = temp.IndexOf("FTPFREAD", 0, temp.Length);
                            // An "FTPFREAD" at index 0 leaves the flag false, because the test is
                            // `> 0`.
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);
                        }
                        else
                        {
                            m_strFTPInfo = new string[1];
                        }

                        // Element 0 always ends up as the first entry of `DeviceProperty.FTPClass`
                        // for the configured model, whatever the reply held there.
                        string[] strFTPInfo = DeviceProperty.FTPClass(m_deviceType);
                        if (m_strFTPInfo.Length > 0)
                        {
                            m_strFTPInfo[0] = strFTPInfo[0];
                        }
                        break;
                    }
                    else
                    {
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }
        #endregion DLG

        #region DLP DLC
        /// <summary>
        /// Runs the `36DLP` handshake with the `+GAGEINFO?` probe turned off.
        /// </summary>
        private bool Initialize_36DLP(string strName)
        {
            return Initialize_36DLP(strName, false);
        }

        /// <summary>
        /// Uses the same two-pass `GAGEINFO?`/`T` sequence as `Initialize_25DLP`. It matches on
        /// `strName`, takes the name and `FTPClass` entry from `DeviceProperty`, and waits 750 ms
        /// for `FTPINFO?`. Only a port that is closed when the method starts sets
        /// `ERROR_OPEN_PORT`.
        /// </summary>
        private bool Initialize_36DLP(string strName, bool bCheckSingle)
        {
            bool bOK = false;
            string temp;

            if (deviceCommPointer.IsOpen)
            {
                for (int i = 0; i < 2; i++)
                {
                    deviceCommPointer.Clear();
                    if (i % 2 == 0)
                    {
                        int bPlusInfo = 0;
                        if (m_eCommType == DeviceCommType.RS232)
                        {
                            if (bCheckSingle)
                            {
                                deviceCommPointer.Send("+GAGEINFO?");
                                temp = deviceCommPointer.RxBuffer();
                                bPlusInfo = temp.IndexOf("ER:");
                            }
                        }
                        if (bPlusInfo > -1)
                        {
                            deviceCommPointer.Clear();
                            deviceCommPointer.Send("GAGEINFO?");
                        }
                    }
                    else
                        deviceCommPointer.Send("T");

                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    temp = deviceCommPointer.RxBuffer();
                    
                    if (temp.IndexOf("ER:UNKNOWN COMMAND") >= 0)
                    {
                        if (strName == "8500") 
                        {
                            m_strDeviceName = strName;
                            bOK = true;
                            return bOK;
                        }
                    }

                    int iPos;
                    if (i % 2 != 0)
                    {
                        if (strName.Length < 4)
                            iPos = temp.IndexOf(strName, 0, temp.Length);
                        else
                            iPos = temp.IndexOf(strName.Substring(0, 4), 0, temp.Length);
                    }
                    else
                        iPos = temp.IndexOf(strName, 0, temp.Length);

                    int iStart = temp.IndexOf("GI0");

                    if (iStart > 0)
                    {
                        int iLanguage = checked(iStart + 38);
                        if (iLanguage < temp.Length)
                            strProperties = temp.Substring(iLanguage, 1);
                    }

                    if (iPos >= 0)
                    {
                        m_strDeviceName = DeviceProperty.GetDeviceShortName(m_deviceType);
                        bOK = true;
                        deviceCommPointer.Clear();
                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(750);
                        temp = deviceCommPointer.RxBuffer();
                        if (temp.Length > 930)
                        {
                            iPos = temp.IndexOf("FTPFREAD", 0, temp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);
                        }
                        else
                        {
                            m_strFTPInfo = new string[1];
                        }

                        string[] strFTPInfo = DeviceProperty.FTPClass(m_deviceType);
                        if (m_strFTPInfo.Length > 0)
                        {
                            m_strFTPInfo[0] = strFTPInfo[0];
                        }
                        break;
                    }
                    else
                    {
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }

                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }

        /// <summary>
        /// The same two-pass handshake as `Initialize_25DLP`, with the same 930-character
        /// `FTPINFO?` threshold. On RS232 with `bCheckSingle`, it probes `+GAGEINFO?` first.
        /// </summary>
        private bool Initialize_37DLP(string strName, bool bCheckSingle)
        {
            bool bOK = false;
            string temp;

            if (deviceCommPointer.IsOpen)
            {
                for (int i = 0; i < 2; i++)
                {
                    deviceCommPointer.Clear();
                    if (i % 2 == 0)
                    {
                        int bPlusInfo = 0;
                        if (m_eCommType == DeviceCommType.RS232)
                        {
                            if (bCheckSingle)
                            {
                                deviceCommPointer.Send("+GAGEINFO?");
                                temp = deviceCommPointer.RxBuffer();
                                bPlusInfo = temp.IndexOf("ER:");
                            }
                        }
                        if (bPlusInfo > -1)
                        {
                            deviceCommPointer.Clear();
                            deviceCommPointer.Send("GAGEINFO?");
                        }
                    }
                    else
                        deviceCommPointer.Send("T");

                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    temp = deviceCommPointer.RxBuffer();

                    if (temp.IndexOf("ER:UNKNOWN COMMAND") >= 0)
                    {
                        if (strName == "8500")
                        {
                            m_strDeviceName = strName;
                            bOK = true;
                            return bOK;
                        }
                    }

                    int iPos;
                    if (i % 2 != 0)
                    {
                        if (strName.Length < 4)
                            iPos = temp.IndexOf(strName, 0, temp.Length);
                        else
                            iPos = temp.IndexOf(strName.Substring(0, 4), 0, temp.Length);
                    }
                    else
                        iPos = temp.IndexOf(strName, 0, temp.Length);

                    int iStart = temp.IndexOf("GI0");

                    if (iStart > 0)
                    {
                        int iLanguage = checked(iStart + 38);
                        if (iLanguage < temp.Length)
                            strProperties = temp.Substring(iLanguage, 1);
                    }

                    if (iPos >= 0)
                    {
                        m_strDeviceName = DeviceProperty.GetDeviceShortName(m_deviceType);
                        bOK = true;
                        deviceCommPointer.Clear();
                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(750);
                        temp = deviceCommPointer.RxBuffer();
                        if (temp.Length > 930)
                        {
                            iPos = temp.IndexOf("FTPFREAD", 0, temp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);
                        }
                        else
                        {
                            m_strFTPInfo = new string[1];
                        }

                        string[] strFTPInfo = DeviceProperty.FTPClass(m_deviceType);
                        if (m_strFTPInfo.Length > 0)
                        {
                            m_strFTPInfo[0] = strFTPInfo[0];
                        }
                        break;
                    }
                    else
                    {
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }
        #endregion DLP DLC

        #region 8500
        /// <summary>
        /// Sends nothing to the device: it succeeds whenever the link is already open and sets the
        /// name to "8500". A closed link returns false without touching `m_error`.
        /// </summary>
        private bool Initialize_8500(string name)
        {
            bool bOK = false;

            if (deviceCommPointer.IsOpen)
            {
                bOK = true;
                m_strDeviceName = "8500";
            }

            return bOK;
        }
        #endregion

        #region Epoch 4
        /// <summary>
        /// Polls up to about five seconds for the link to open, then asks `ML?`. It accepts only a
        /// reply that begins with the model prefix, and stores that whole reply, including any
        /// trailing text, as the device name. It then sends "OK = on" and reads that reply without
        /// checking it, so success does not depend on the second exchange.
        /// </summary>
        private bool Initialize_Epoch4()
        {
            bool bOK = false;

            // Trace: `oCounter` starts at 1, and the loop breaks once the pre-increment value
            // reaches 100. That allows 99 sleeps of 50 ms, about 4.95 s, unless the link opens
            // sooner.
            int oCounter = 1;
            while (true)
            {
                if (this.deviceCommPointer.IsOpen)
                    break;
                int num2 = oCounter;
                oCounter = checked(num2 + 1);
                if (num2 > 99)
                    break;
                Thread.Sleep(50);
            }

            if (this.deviceCommPointer.IsOpen)
            {
                string temp;
                // `Send` runs before the end marker is set to "OK\r\n". The marker is still in
                // place before `RxBuffer` runs, after a 200 ms wait.
                this.deviceCommPointer.Send("ML?");
                Thread.Sleep(200);
                this.deviceCommPointer.m_strEndRec = "OK\r\n";

                temp = this.deviceCommPointer.RxBuffer();
                int iPos = temp.IndexOf("EPOCH", 0, temp.Length);
                // Requires the prefix at index 0. A reply with leading noise fails with
                // `ERROR_INIT_DEVICE`.
                if (iPos == 0)
                {
                    m_strDeviceName = temp;

                    this.deviceCommPointer.Send("OK = on");
                    Thread.Sleep(200);
                    this.deviceCommPointer.m_strEndRec = "OK\r\n";
                    temp = this.deviceCommPointer.RxBuffer();

                    bOK = true;   
                }
                else
                {
                    m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }
            
            return bOK;
        }
        #endregion

        #region Epoch 600
        /// <summary>
        /// Makes up to six tries of 200 ms each. With `bMonitor` it always sends `TYPE`; otherwise
        /// even tries send `GAGEINFO?` and odd tries send `TYPE`. A reply containing "500" or "600"
        /// at an index above 0, when `m_deviceType` is `device_epoch600`, counts as success and
        /// leads to reading options and `FTPINFO?`. On odd tries, a reply starting with "TYPE"
        /// returns true but leaves `ERROR_INIT_DEVICE`, marking a device that answered yet did not
        /// match.
        /// </summary>
        private bool Initialize_Epoch600(bool btools, bool bMonitor)
        {
            bool bOK = false;
            if (deviceCommPointer.IsOpen)
            {
                for (int i = 0; i < 6; i++)
                {
                    deviceCommPointer.Clear();
                    if (bMonitor)
                    {
                        deviceCommPointer.Send("TYPE");
                    }
                    else
                    {
                        // The send result is stored but not checked, so a failed send simply leads
                        // to a reply without the model string.
                        bool bSent = (i % 2 == 0) ? deviceCommPointer.Send("GAGEINFO?") : deviceCommPointer.Send("TYPE");
                    }
                    Thread.Sleep(200);

                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    string strTemp = deviceCommPointer.RxBuffer();

                    // `Math.Max` of the two indexes is positive if either string appears past
                    // index 0. For example, -1 and 12 give 12.
                    int iPos = Math.Max(strTemp.IndexOf("500", 0, strTemp.Length),
                                        strTemp.IndexOf("600", 0, strTemp.Length));

                    int iStart = strTemp.IndexOf("GI0");
                    
                    if (iStart > 0)
                    {
                        int iLanguage = iStart + 38;
                        strProperties = (iLanguage < strTemp.Length) ? strTemp.Substring(iLanguage, 1) : "";
                    }

                    // A matching reply still fails unless the configured type is this model, so
                    // the same reply cannot select another model's handshake.
                    if ((iPos > 0) && (m_deviceType == DeviceType.device_epoch600))
                        {
                        m_strDeviceName = "EPOCH 600";
                        // The options are read before `FTPINFO?` is sent, and they are padded to
                        // at least 40 characters. Appended to the reply below, that makes the `>
                        // 36` length test always hold.
                        string strOptions = ReadDeviceOptions().PadRight(40);

                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(200);
                        strTemp = deviceCommPointer.RxBuffer();
                        strTemp += strOptions;
                        if (strTemp.Length > 36)
                        {
                            // The spaces and "01" form part of one literal, so the flag is set
                            // only when that exact spacing appears at an index above 0.
                            iPos = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(strTemp);

                            // Element 0 becomes the single property character read after "GI0", or
                            // an empty string when none was found.
                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else
                    {
                        if (strTemp.Length > 5)
                        {
                            // The fallback applies only on odd tries, the ones that send `TYPE` in
                            // either mode, and needs more than five characters starting with
                            // "TYPE".
                            if (((i % 2) != 0) && (strTemp.IndexOf("TYPE", 0) == 0))
                            {
                                // Takes the two characters after "TYPE". For example, "TYPExyOK"
                                // gives "xy".
                                m_strDeviceName = strTemp.Substring(4, 2);
                                bOK = true;
                                // `bOK` is true here but `m_error` stays an init error. Callers
                                // can tell "answered as another type" from a full match by
                                // checking both.
                                m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                                break;
                            }
                        }
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }

        /// <summary>
        /// Follows the same six-try flow as `Initialize_Epoch600`. The model test looks for "650"
        /// first and falls back to "600" only when "650" is absent, and it requires `m_deviceType`
        /// to be `device_epoch650`.
        /// </summary>
        private bool Initialize_Epoch650(bool btools, bool bMonitor)
        {
            bool bOK = false;

            if (deviceCommPointer.IsOpen)
            {
                for (int i = 0; i < 6; i++)
                {
                    deviceCommPointer.Clear();
                    if (bMonitor)
                    {
                        deviceCommPointer.Send("TYPE");
                    }
                    else
                    {
                        bool bSent = (i % 2 == 0) ? deviceCommPointer.Send("GAGEINFO?") : deviceCommPointer.Send("TYPE");
                    }
                    Thread.Sleep(200);

                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    string strTemp = deviceCommPointer.RxBuffer();
                    // Unlike the `Math.Max` test for the 600 model, "600" is consulted only when
                    // "650" is missing entirely.
                    int iPos = strTemp.IndexOf("650", 0, strTemp.Length);
                    if (iPos == -1)
                        iPos = strTemp.IndexOf("600", 0, strTemp.Length);
                    int iStart = strTemp.IndexOf("GI0");

                    if (iStart > 0)
                    {
                        int iLanguage = iStart + 38;
                        strProperties = (iLanguage < strTemp.Length) ? strTemp.Substring(iLanguage, 1) : "";
                    }

                    // As elsewhere, an index of 0 fails the `> 0` test even when the string is
                    // present.
                    if ((iPos > 0) && (m_deviceType == DeviceType.device_epoch650))
                    {
                        m_strDeviceName = "EPOCH 650";
                        string strOptions = ReadDeviceOptions().PadRight(40);

                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(200);
                        strTemp = deviceCommPointer.RxBuffer();
                        strTemp += strOptions;
                        if (strTemp.Length > 36)
                        {
                            iPos = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(strTemp);

                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else
                    {
                        if (strTemp.Length > 5)
                        {
                            if (((i % 2) != 0) && (strTemp.IndexOf("TYPE", 0) == 0))
                            {
                                m_strDeviceName = strTemp.Substring(4, 2);
                                bOK = true;
                                m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                                break;
                            }
                        }
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }

        /// <summary>
        /// Follows the same six-try `GAGEINFO?`/`TYPE` flow as `Initialize_Epoch600`. It matches on
        /// "6LT" past index 0 and on `m_deviceType` being `device_epoch6lt`, then reads options and
        /// `FTPINFO?`.
        /// </summary>
        private bool Initialize_Epoch6LT(bool btools, bool bMonitor)
        {
            bool bOK = false;

            if (deviceCommPointer.IsOpen)
            {
                for (int i = 0; i < 6; i++)
                {
                    deviceCommPointer.Clear();
                    if (bMonitor)
                    {
                        deviceCommPointer.Send("TYPE");
                    }
                    else
                    {
                        bool bSent = (i % 2 == 0) ? deviceCommPointer.Send("GAGEINFO?") : deviceCommPointer.Send("TYPE");
                    }
                    Thread.Sleep(200);

                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    string strTemp = deviceCommPointer.RxBuffer();
                    // Only "6LT" is searched. There is no second model string as in the 600 and
                    // 650 handshakes.
                    int iPos = strTemp.IndexOf("6LT", 0, strTemp.Length);
                    int iStart = strTemp.IndexOf("GI0");

                    if (iStart > 0)
                    {
                        int iLanguage = iStart + 38;
                        strProperties = (iLanguage < strTemp.Length) ? strTemp.Substring(iLanguage, 1) : "";
                    }

                    if ((iPos > 0) && (m_deviceType == DeviceType.device_epoch6lt))
                    {
                        m_strDeviceName = "EPOCH 6LT";
                        string strOptions = ReadDeviceOptions().PadRight(40);

                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(200);
                        strTemp = deviceCommPointer.RxBuffer();
                        strTemp += strOptions;
                        if (strTemp.Length > 36)
                        {
                            iPos = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(strTemp);

                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else
                    {
                        if (strTemp.Length > 5)
                        {
                            if (((i % 2) != 0) && (strTemp.IndexOf("TYPE", 0) == 0))
                            {
                                m_strDeviceName = strTemp.Substring(4, 2);
                                bOK = true;
                                m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                                break;
                            }
                        }
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }
            return bOK;
        }

        /// <summary>
        /// Accepts "LTC" or "500" past index 0. It differs from the other six-try handshakes in its
        /// branch order: when the configured type is this model and neither string matches, the try
        /// ends without touching `m_error`. In that case six misses return false with whatever
        /// error was set before the call.
        /// </summary>
        private bool Initialize_EpochLTColor(bool btools, bool bMonitor)
        {
            bool bOK = false;

            if (deviceCommPointer.IsOpen)
            {
                for (int i = 0; i < 6; i++)
                {
                    deviceCommPointer.Clear();
                    if (bMonitor)
                    {
                        deviceCommPointer.Send("TYPE");
                    }
                    else
                    {
                        bool bSent = (i % 2 == 0) ? deviceCommPointer.Send("GAGEINFO?") : deviceCommPointer.Send("TYPE");
                    }
                    Thread.Sleep(200);

                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    string strTemp = deviceCommPointer.RxBuffer();
                    int iPos = strTemp.IndexOf("LTC", 0, strTemp.Length);
                    int iPos1 = strTemp.IndexOf("500", 0, strTemp.Length);
                    int iStart = strTemp.IndexOf("GI0");

                    if (iStart > 0)
                    {
                        int iLanguage = iStart + 38;
                        strProperties = (iLanguage < strTemp.Length) ? strTemp.Substring(iLanguage, 1) : "";
                    }

                    // The configured type is tested first, so the `TYPE` fallback below runs only
                    // for other configured types.
                    if (m_deviceType == DeviceType.device_epochltcolor)
                    {
                        if ((iPos > 0) || (iPos1 > 0))
                        {
                            m_strDeviceName = "EPOCH LT COLOR";
                            string strOptions = ReadDeviceOptions().PadRight(40);

                            deviceCommPointer.Send("FTPINFO?");
                            Thread.Sleep(200);
                            strTemp = deviceCommPointer.RxBuffer();
                            strTemp += strOptions;
                            if (strTemp.Length > 36)
                            {
                                iPos = strTemp.IndexOf("FTPFREAD                           01", 0, strTemp.Length);
                                if (iPos > 0)
                                    m_boolFTPClass = true;
                                else
                                    m_boolFTPClass = false;

                                Regex foundline = new Regex("\r\n");
                                m_strFTPInfo = foundline.Split(strTemp);

                                if (m_strFTPInfo.Length > 0)
                                    m_strFTPInfo[0] = strProperties;
                            }

                            m_error = DeviceErrorFlag.NO_ERROR;
                            bOK = true;
                            break;
                        }
                    }
                    else
                    {
                        // Reached only when `m_deviceType` is not `device_epochltcolor`. An
                        // odd-try `TYPE` reply then yields the two-character name with `bOK` true
                        // and an init error.
                        if (strTemp.Length > 5)
                        {
                            if (((i % 2) != 0) && (strTemp.IndexOf("TYPE", 0) == 0))
                            {
                                m_strDeviceName = strTemp.Substring(4, 2);
                                bOK = true;
                                m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                                break;
                            }
                        }
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }
        #endregion Epoch 600

        #region 35DL_RS232
        /// <summary>
        /// Sets the comm type to RS232 and the default baud to 19200, then builds a `SerialComm` on
        /// the named port with a CRLF terminator. If the constructor throws, the method returns
        /// false, but `m_eCommType` and `m_DefaultBaudRate` keep their new values. Unlike the USB
        /// variant, it adds nothing to the capability table.
        /// </summary>
        protected bool ConfigureDeviceCapability_35DL_RS232(DeviceType eDeviceType, string strComm, string strTerm, string strProfile)
        {
            bool bOK = true;

            try
            {
                m_eCommType = DeviceCommType.RS232;
                m_DefaultBaudRate = 19200;
                
                // The previous link has already been quit by `Initialize` before this replaces it.
                deviceCommPointer = new SerialComm(strComm);
                deviceCommPointer.CmdTerminator = "\r\n";
            }
            catch
            {
                bOK = false;
            }

            return bOK;
        }

        /// <summary>
        /// Builds the serial link with explicit port settings. The two-argument constructor is used
        /// only for a non-empty profile. This method does not set `m_eCommType` or
        /// `m_DefaultBaudRate`.
        /// </summary>
        private bool ConfigureDevice_35DL_RS232(Int64 deviceType, string strComm, string strCommSettings, string strProfile)
        {
            bool bOK = true;

            try
            {
                deviceCommPointer = (strProfile == "") ? new SerialComm(strComm) : new SerialComm(strComm, strProfile);

                // An empty settings string falls back to this fixed default, which names COM1 at
                // 19200 whatever `strComm` was.
                if (strCommSettings == "")
                    strCommSettings = "COM1:,19200,8,0,0";

                deviceCommPointer.PortSettings = strCommSettings;

                // Software flow control and `ProductID` 0 are set after the port settings. Any
                // exception along the way, including from these setters, returns false.
                deviceCommPointer.HandShakeType = "XonXoff";
                deviceCommPointer.ProductID = 0;
            }
            catch
            {
                bOK = false;
            }

            return bOK;
        }

        /// <summary>
        /// Makes up to six `TYPE` tries through `SendRS232Command`, which hands back the reply in
        /// `temp`, so no `RxBuffer` read happens here. Only odd tries can succeed, so the earliest
        /// success is the second try, after two 500 ms waits. Success sets `NO_ERROR`, unlike the
        /// `TYPE` fallback in the six-try handshakes, which returns true with an init error.
        /// </summary>
        private bool InitializeMonitorMode_35DL_RS232(string strType)
        {
            bool bOK = false;
            if (deviceCommPointer.IsOpen)
            {
                int iCnt;
                for (iCnt = 0; iCnt < 6; iCnt++)
                {
                    string temp = "";
                    deviceCommPointer.Clear();
                    SendRS232Command("TYPE", ref temp);

                    Thread.Sleep(500);

                    deviceCommPointer.m_strEndRec = "OK";
                    int iPos = temp.IndexOf(strType, 0, temp.Length);

                    if (temp.Length > 4)
                    {
                        // Needs more than four characters and "TYPE" at index 0. Even tries always
                        // fall through to `ERROR_INIT_DEVICE`.
                        if (((iCnt % 2) != 0) && (temp.IndexOf("TYPE", 0) == 0))
                        {
                            // Keeps everything after "TYPE". For example, "TYPEabc" gives "abc",
                            // including any trailing reply text.
                            m_strDeviceName = temp.Substring(4);
                            bOK = true;
                            m_error = DeviceErrorFlag.NO_ERROR;
                            break;
                        }
                    }
                    m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }

        /// <summary>
        /// Makes up to six `GAGEINFO?` tries over the RS232 helper. The first reply containing
        /// `deviceName` sets the name from the 12 characters after "GI0", then reads `FTPINFO?`. If
        /// that reply is 1140 characters or shorter, `m_strFTPInfo` and `m_boolFTPClass` keep their
        /// previous values; the DLP handshakes instead reset the array.
        /// </summary>
        private bool InitializeApplicationMode_35DL_RS232(string deviceName)
        {
            bool bOK = false;
            if (deviceCommPointer.IsOpen)
            {
                int iCnt;
                for (iCnt = 0; iCnt < 6; iCnt++)
                {
                    string temp = "";
                    deviceCommPointer.Clear();
                    SendRS232Command("GAGEINFO?", ref temp);

                    Thread.Sleep(500);

                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = "OK";
                    // Matches `deviceName` anywhere in the reply, from index 0 on.
                    int iPos = temp.IndexOf(deviceName, 0, temp.Length);

                    int iStart = temp.IndexOf("GI0");
                    if (iStart > 0)
                    {
                        int iLanguage = iStart + 38;
                        strProperties = (iLanguage < temp.Length) ? temp.Substring(iLanguage, 1) : "";
                    }

                    if (iPos >= 0)
                    {
                        // For example, "GI0" at index 5 gives characters 8 through 19, trimmed of
                        // padding.
                        m_strDeviceName = temp.Substring(iStart + 3, 12).Trim();
                        // The reported name "35HPDL" is rewritten to "35DLHP", so callers see a
                        // single spelling for this model.
                        if (m_strDeviceName == "35HPDL")
                            m_strDeviceName = "35DLHP";
                        
                        temp = "";
                        // `temp` is emptied first because the helper fills it by reference.
                        SendRS232Command("FTPINFO?", ref temp);

                        if (temp.Length > 1140)
                        {
                            iPos = temp.IndexOf("FTPFREAD                           01", 0, temp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);

                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else
                    {
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }
        #endregion

        #region 35DL_USB
        /// <summary>
        /// Sets up the USB link: comm type USB, default baud 9600, a `WinUsbComm` for the model's
        /// product ID, and a CRLF terminator. It then registers the tool entries this model offers,
        /// keyed by menu text. `Initialize` must create `m_hashtableDeviceCapability` first; if it
        /// is null, the first assignment throws and the method returns false with the link already
        /// built.
        /// </summary>
        protected bool ConfigureDeviceCapability_35DL_USB(DeviceType eDeviceType, string strComm, string strTerm, string strProfile)
        {
            bool bOK = true;

            try
            {
                m_eCommType = DeviceCommType.USB;

                m_DefaultBaudRate = 9600;
                // The second constructor argument is passed as given and is not interpreted here.
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.D35DL_PRODUCT_ID, 300);
                deviceCommPointer.CmdTerminator = "\r\n";

                // Writing by key replaces any existing entry, so calling this twice leaves one
                // entry per name.
                m_hashtableDeviceCapability["Upgrade Device Software"] = DeviceTools.DevTools_MG2UpgradeDeviceSoftware;
                m_hashtableDeviceCapability["Screen Capture"] = DeviceTools.DevTools_ScreenCapture;
                m_hashtableDeviceCapability["Update Transducer Table"] = DeviceTools.DevTools_UpdateTransducerTable;
                m_hashtableDeviceCapability["Custom Language"] = DeviceTools.DevTools_CustomLanguage;

                m_hashtableDeviceCapability["WinXL"] = DeviceTools.DevTools_WinXL;
                m_hashtableDeviceCapability["Extended Custom Language"] = DeviceTools.DevTools_ExtCustomLanguage;
                m_hashtableDeviceCapability["Excel Custom Language"] = DeviceTools.DevTools_ExcelCustomLanguage;

                m_hashtableDeviceCapability["Terminal"] = DeviceTools.DevTools_Terminal;
                m_hashtableDeviceCapability["Text File Import"] = DeviceTools.DevTools_TextFileImport;
            }
            catch
            {
                bOK = false;
            }

            return bOK;
		}

        /// <summary>
        /// Builds the same USB link as the capability method but without the terminator or
        /// capability entries. A constructor exception returns false after the comm type and baud
        /// rate are already set.
        /// </summary>
        private bool ConfigureDevice_35DL_USB(Int64 deviceType, string strComm, string strCommSettings, string strProfile)
        {
            bool bOK = true;

            try
            {
                m_eCommType = DeviceCommType.USB;
                m_DefaultBaudRate = 9600;
                deviceCommPointer = new WinUsbComm((int)MellaRa.DeviceID.D35DL_PRODUCT_ID, 300);
            }
            catch
            {
                bOK = false;
            }

            return bOK;
        }

        /// <summary>
        /// Makes up to six `TYPE` tries over the USB link, 500 ms each. Each reply is tested in a
        /// fixed order, "35RDC" first, then `strType` together with "GI0", then "ECHOSEEK". The
        /// first hit sets the name, reads `FTPINFO?` and returns true with `NO_ERROR`. If none
        /// match, an odd try whose reply starts with "TYPE" still returns true, but with
        /// `ERROR_INIT_DEVICE`.
        /// </summary>
        private bool InitializeMonitorMode_35DL(string strType)
        {
            bool bOK = false;
            if (deviceCommPointer.IsOpen)
            {
                int iCnt;
                for (iCnt = 0; iCnt < 6; iCnt++)
                {
                    // Only the `TYPE` send is preceded by `Clear`. The `FTPINFO?` reads below rely
                    // on `RxBuffer` having taken the whole `TYPE` reply.
                    deviceCommPointer.Clear();
                    deviceCommPointer.Send("TYPE");

                    Thread.Sleep(500);

                    string temp;
                    string strEndRec = "OK";
                    string strProperties = "";
                    deviceCommPointer.m_strEndRec = strEndRec;
                    temp = deviceCommPointer.RxBuffer();
                    int iPos = temp.IndexOf(strType, 0, temp.Length);
                    int iStart = temp.IndexOf("GI0");
                    int iPos1 = temp.IndexOf("ECHOSEEK");
                    int iPos2 = temp.IndexOf("35RDC");

                    if (iStart > 0)
                    {
                        int iLanguage = iStart + 38;
                        strProperties = (iLanguage < temp.Length) ? temp.Substring(iLanguage, 1) : "";
                    }

                    // Tested before the `strType` match, so a reply containing both strings is
                    // named "35BO".
                    if (iPos2 >= 0)
                    {
                        m_strDeviceName = "35BO";
                        // A short `FTPINFO?` reply (1140 characters or fewer) leaves
                        // `m_strFTPInfo` and `m_boolFTPClass` as they were.
                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(500);
                        temp = deviceCommPointer.RxBuffer();
                        if (temp.Length > 1140)
                        {
                            iPos = temp.IndexOf("FTPFREAD                           01", 0, temp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);

                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else if (iPos >= 0 && iStart > 0)
                    {
                        // The name comes from the 12 characters after "GI0"; a reply without it
                        // goes on to the TYPE fallback.
                        m_strDeviceName = temp.Substring(iStart + 3, 12).Trim();
                        if (m_strDeviceName == "35HPDL")
                            m_strDeviceName = "35DLHP";

                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(500);
                        temp = deviceCommPointer.RxBuffer();
                        if (temp.Length > 1140)
                        {
                            iPos = temp.IndexOf("FTPFREAD                           01", 0, temp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);

                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else if (iPos1 >= 0)
                    {
                        // Reached only when neither "35RDC" nor the `strType`/"GI0" pair matched.
                        // The name is fixed rather than read from the reply.
                        m_strDeviceName = "35ES";
                        deviceCommPointer.Send("FTPINFO?");
                        Thread.Sleep(500);
                        temp = deviceCommPointer.RxBuffer();
                        if (temp.Length > 1140)
                        {
                            iPos = temp.IndexOf("FTPFREAD                           01", 0, temp.Length);
                            if (iPos > 0)
                                m_boolFTPClass = true;
                            else
                                m_boolFTPClass = false;

                            Regex foundline = new Regex("\r\n");
                            m_strFTPInfo = foundline.Split(temp);

                            if (m_strFTPInfo.Length > 0)
                                m_strFTPInfo[0] = strProperties;
                        }

                        m_error = DeviceErrorFlag.NO_ERROR;
                        bOK = true;
                        break;
                    }
                    else
                    {
                        // On odd tries, a reply longer than four characters that starts with
                        // "TYPE" yields the text after "TYPE" as the name. It returns true but
                        // keeps an init error to mark the mismatch.
                        if (temp.Length > 4)
                        {
                            if (((iCnt % 2) != 0) && (temp.IndexOf("TYPE", 0) == 0))
                            {
                                m_strDeviceName = temp.Substring(4);
                                bOK = true;
                                m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                                break;
                            }
                        }
                        m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
                    }
                }
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
            }

            return bOK;
        }

        
        #endregion


    
        #region Device_Interface members

        /// <summary>
        /// Reads port name, settings and handshake straight from the current link, so `Initialize`
        /// must have created it first.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection DeviceSetupValues()
        {
            System.Collections.Specialized.NameValueCollection values = new System.Collections.Specialized.NameValueCollection();
            values["Port"] = deviceCommPointer.PortName;
            values["Settings"] = deviceCommPointer.PortSettings;
            values["Handshake"] = deviceCommPointer.HandShakeType;
            return values;
        }

        public int Connect(bool use433)
        {
            // `InitDevice` runs only when `OpenDevice` succeeds. Success maps to 1 and any failure
            // to 0.
            return (OpenDevice() && InitDevice()) ? 1 : 0;
        }

        /// <summary>
        /// Only the port and baud rate are passed on. Both flow through `DeviceConnect`, which
        /// rebuilds the link.
        /// </summary>
        public int Connect(bool use433, string strInComPort, int nInBuadRate, MellaRa.ACC_TYPE eInAccType)
        {
            return DeviceConnect(strInComPort, nInBuadRate) ? 1 : 0;
        }

        public bool DeviceConnect(string strComPort, int nBaudRate)
        {
            // The current link's timeout is read as an argument before `Initialize` quits and
            // replaces that link, so it carries over. This needs a link to already exist, and the
            // type and access kind stay as configured before.
            Initialize(m_deviceType, strComPort, nBaudRate, MellaRa.ACC_TYPE.UNKNOWN, deviceCommPointer.TimeOut, false);
            return Connect(false) == 1;
        }

        /// <summary>
        /// Closes the link but keeps it, so Connect can open it again; CloseDevice ends the link.
        /// </summary>
        public void Disconnect()
        {
            // The link object stays in `deviceCommPointer`, unlike `Initialize`, which calls
            // `Quit` on it before building a new one.
            deviceCommPointer.ClosePort();
        }

        /// <summary>
        /// Rebuilds everything for a new connection. It records the port, resets the capability
        /// table, quits any previous link, and lets `ConfigureDeviceCapability` create a fresh one.
        /// Timeout and baud are applied only when that step reports success; otherwise
        /// `deviceCommPointer` may still refer to the old, quit link or to a partly configured one.
        /// </summary>
        public void Initialize(MellaRa.DeviceType eDeviceType, string aComPort, int nBaudRate, MellaRa.ACC_TYPE eAccType, int nTimeOut, bool bControl)
        {
            m_strDeviceComm = aComPort;
            // Must come before `ConfigureDeviceCapability`, whose USB path writes into this table.
            m_hashtableDeviceCapability = new Hashtable();
            if (deviceCommPointer != null)
                deviceCommPointer.Quit();
            if (ConfigureDeviceCapability(eDeviceType, aComPort, "\r\n"))
            {
                deviceCommPointer.TimeOut = nTimeOut;
                deviceCommPointer.ConfigBaudRate(nBaudRate);
            }
        }

        public void Initialize(MellaRa.DeviceType eDeviceType, string aComPort, int nBaudRate, MellaRa.ACC_TYPE eAccType, int nTimeOut, bool bControl, MellaRa.DeviceCommType oCommType)
        {
            // For RS232 the port name is passed on. For other link types the enum's name takes the
            // port's place, for example "USB".
            Initialize(eDeviceType, oCommType == MellaRa.DeviceCommType.RS232 ? aComPort : oCommType.ToString(), nBaudRate, eAccType, nTimeOut, bControl);
        }

        /// <summary>
        /// Explicit interface form that returns the class's `IsConnected` property.
        /// </summary>
        bool Device_Interface.IsConnected()
        {
            return IsConnected;
        }

        /// <summary>
        /// Hands the request straight to the link and returns its result.
        /// </summary>
        public bool SendRequest(string szRequest)
        {
            return deviceCommPointer.SendRequest(szRequest);
        }

        public bool SendRequest(string szRequest, out PasswordDatabase.AccessLevel pAccess)
        {
            // The access level is always the enum default. Only the send result comes from the
            // device.
            pAccess = default(PasswordDatabase.AccessLevel);
            return SendRequest(szRequest);
        }

        /// <summary>
        /// Returns the reply text the helper fills in, or an empty string when it fills nothing.
        /// </summary>
        public string SendRS232Request(string szRequest)
        {
            string strData = "";
            SendRS232Command(szRequest, ref strData);
            return strData;
        }

        /// <summary>
        /// The macro number is sent as its decimal text, so 12 becomes the soft key "12", with `i`
        /// passed through unchanged.
        /// </summary>
        public bool SendMacro(int a, int i)
        {
            return SendSoftKey(a.ToString(), i);
        }

        #endregion
    }
}
