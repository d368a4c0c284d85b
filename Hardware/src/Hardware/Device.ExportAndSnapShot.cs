/*
 * Moves setup directories, screen snapshots, thickness files and setup or language files between
 * the program and a connected gage over the shared deviceCommPointer link. The directory readers
 * send a query, check the reply for the "SOBAPP_DIR" marker and fill m_oTransducerInfoCol with one
 * entry per "AS0" block. SnapShot picks an expected image size for the device type and starts
 * SnapShotProc on a new thread; SnapShotProc runs the capture routine for that type, decodes a
 * Bitmap and finally sets UploadRet and m_bUploadCompleted. While transfers run, m_nUploadedLength
 * and m_nUploadFileLength carry progress, and GetBmp hands back the decoded image.
 * ExportThicknessFile only sends the file request, and ReadFileLine then pulls the reply in
 * 42-byte lines until "OK\r\n" arrives. WriteAppSetup and WriteLanguageFile likewise start
 * background uploads and return at once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Data;
using System.Threading;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Reflection;
using System.Configuration.Install;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using LormeFen;
using System.Media;
using System.Resources;
using System.Linq;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;


namespace Hardware
{
    public partial class Device : Device_Interface
    {
        /// <summary>
        /// Read the setup file directory from the 35x devices
        /// </summary>
        /// <returns>0 if success else error > 0</returns>
        private int Read35GageAppSetupDir(EP4FileInfoCollection EP4FileInfoCol, bool bFull)
        {
            // Returns 0 both on success and when the port is closed; in the closed case no error
            // is set and m_oTransducerInfoCol is left as it was. Any failure returns -1 and sets
            // ERROR_READING_APPLICATION_SETUP_DIR.
            string strData = "";
            m_strOK = "OK";
            Regex oOKRegex = new Regex(m_strOK);
            int iError = 0;

            if (deviceCommPointer.IsOpen)
            {
                // Only this 35 reader flushes the port before sending; the 38 and 45 readers go
                // straight to the command.
                Clear35Port();
                // Devices that support both USB and RS232 take the reply from SendRS232Command
                // through the ref argument. Other devices send the command, wait the per-type
                // setup directory delay and then collect whatever sits in the receive buffer.
                if (MellaRa.DeviceProperty.DeviceSupportsUSBAndRS232(m_deviceType))
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    string strCmd = "APPSUDIR?";
                    SendRS232Command(strCmd, ref strData);
                    // This wait comes after SendRS232Command has already filled strData.
                    Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
                    deviceCommPointer.m_strEndRec = m_strOK;
                }
                else
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    string strCmd = "APPSUDIR?";
                    deviceCommPointer.Send(strCmd);
                    Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
                    deviceCommPointer.m_strEndRec = m_strOK;
                    // The reply is only what has arrived by the end of the wait, so a shorter
                    // delay can cut the directory short and make the marker check fail.
                    strData = deviceCommPointer.RxBuffer();
                }
                // An empty reply counts as a read failure even though the command itself was sent.
                if (strData.Length == 0)
                {
                    iError = -1;
                    m_error = Device.DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
                }
                else
                {
                    Regex oEnterRegex = new Regex("\r\n");
                    string[] strArray = oEnterRegex.Split(strData);
                    // The collection is cleared as soon as any reply arrives. DirectoryData keeps
                    // the raw text even when the marker check below then rejects it.
                    m_oTransducerInfoCol.Clear();
                    m_oTransducerInfoCol.DirectoryData = strData;

                    // check data
                    bool bDataOK = false;
                    // The line split serves only to look for the "SOBAPP_DIR" marker; entries are
                    // parsed from the unsplit text below.
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        if (strArray[i].IndexOf("SOBAPP_DIR") > -1)
                        {
                            bDataOK = true;
                            break;
                        }
                    }
                    
                    if (bDataOK)
                    {                    
                        // Splitting the whole reply on "AS0" leaves the header before the first
                        // match in element 0, which is why the loop starts at 1.
                        Regex oRegex = new Regex("AS0");
                        string[] strFileInfo = oRegex.Split(strData);
                        for (int i = 1; i < strFileInfo.Length; i += 1)
                        {
                            // Each entry name is the 16 characters after the first two of its
                            // block; for a block "xxABCDEFGHIJKLMNOPtail" the name is
                            // "ABCDEFGHIJKLMNOP". A block shorter than 18 characters makes
                            // Substring throw ArgumentOutOfRangeException, and nothing here
                            // catches it.
                            EP4FileInfo oFileInfo = new EP4FileInfo(strFileInfo[i].Substring(2, 16), -1, "", "", "");
                            m_oTransducerInfoCol.Add(oFileInfo);
                        }
                    }
                    else
                    {
                        m_error = Device.DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
                        iError = -1;
                    }

                }
            }
            return iError;
        }


        /// <summary>
        /// Read 38 thickness setup file directory
        /// </summary>
        /// <param name="bFull">Only need the list or all the other informations</param>
        /// <returns></returns>
        private int Read38GageAppDualSetupDir(EP4FileInfoCollection EP4FileInfoCol, bool bFull)
        {
            // This reader follows the same steps as the 35 reader, but sends "APPSUDUALLIST?",
            // does not flush the port first and does not wait after an RS232 send.
            string strData = "";
            m_strOK = "OK";
            Regex oOKRegex = new Regex(m_strOK);
            int iError = 0;

            if (deviceCommPointer.IsOpen)
            {
                if (MellaRa.DeviceProperty.DeviceSupportsUSBAndRS232(m_deviceType))
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    SendRS232Command("APPSUDUALLIST?", ref strData);
                    deviceCommPointer.m_strEndRec = m_strOK;
                }
                else
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    string strCmd = "APPSUDUALLIST?";
                    strCmd = m_deviceType == MellaRa.DeviceType.device_38dlp && !bFull ? "APPSUDUALLIST?" : "APPSUDUALLIST?";
                    deviceCommPointer.Send(strCmd);
                    Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
                    deviceCommPointer.m_strEndRec = m_strOK;
                    strData = deviceCommPointer.RxBuffer();
                }
                // An empty reply returns -1 and sets ERROR_READING_APPLICATION_SETUP_DIR, as in
                // the 35 reader.
                if (strData.Length == 0)
                {
                    iError = -1;
                    m_error = Device.DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
                }
                else
                {
                    Regex oEnterRegex = new Regex("\r\n");
                    string[] strArray = oEnterRegex.Split(strData);
                    m_oTransducerInfoCol.Clear();
                    m_oTransducerInfoCol.DirectoryData = strData;

                    // check data 
                    bool bDataOK = false;
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        if (strArray[i].IndexOf("SOBAPP_DIR") > -1)
                        {
                            bDataOK = true;
                            break;
                        }
                    }

                    // As in the 35 reader, each "AS0" block after the header becomes one entry
                    // named by its characters 2 through 17.
                    if (bDataOK)
                    {
                        Regex oRegex = new Regex("AS0");
                        string[] strFileInfo = oRegex.Split(strData);
                        for (int i = 1; i < strFileInfo.Length; i += 1)
                        {
                            EP4FileInfo oFileInfo = new EP4FileInfo(strFileInfo[i].Substring(2, 16), -1, "", "", "");
                            m_oTransducerInfoCol.Add(oFileInfo);
                        }
                    }
                    else
                    {
                        m_error = Device.DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
                        iError = -1;
                    }

                }
            }
            return iError;
        }

        /// <summary>
        /// Reads the 45 setup directory with "APPSUDUALLIST?" and parses it exactly like the 38
        /// reader, so a change to the reply format has to be made in all three readers.
        /// </summary>
        private int Read45GageAppDualSetupDir(EP4FileInfoCollection EP4FileInfoCol, bool bFull)
        {
            string strData = "";
            m_strOK = "OK";
            Regex oOKRegex = new Regex(m_strOK);
            int iError = 0;

            if (deviceCommPointer.IsOpen)
            {
                if (MellaRa.DeviceProperty.DeviceSupportsUSBAndRS232(m_deviceType))
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    SendRS232Command("APPSUDUALLIST?", ref strData);
                    deviceCommPointer.m_strEndRec = m_strOK;
                }
                else
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    string strCmd = "APPSUDUALLIST?";
                    strCmd = m_deviceType == MellaRa.DeviceType.device_45mg && !bFull ? "APPSUDUALLIST?" : "APPSUDUALLIST?";
                    deviceCommPointer.Send(strCmd);
                    Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
                    deviceCommPointer.m_strEndRec = m_strOK;
                    strData = deviceCommPointer.RxBuffer();
                }
                if (strData.Length == 0)
                {
                    iError = -1;
                    m_error = Device.DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
                }
                else
                {
                    Regex oEnterRegex = new Regex("\r\n");
                    string[] strArray = oEnterRegex.Split(strData);
                    m_oTransducerInfoCol.Clear();
                    m_oTransducerInfoCol.DirectoryData = strData;

                    // check data 
                    bool bDataOK = false;
                    for (int i = 0; i < strArray.Length; i++)
                    {
                        if (strArray[i].IndexOf("SOBAPP_DIR") > -1)
                        {
                            bDataOK = true;
                            break;
                        }
                    }

                    if (bDataOK)
                    {
                        Regex oRegex = new Regex("AS0");
                        string[] strFileInfo = oRegex.Split(strData);
                        for (int i = 1; i < strFileInfo.Length; i += 1)
                        {
                            EP4FileInfo oFileInfo = new EP4FileInfo(strFileInfo[i].Substring(2, 16), -1, "", "", "");
                            m_oTransducerInfoCol.Add(oFileInfo);
                        }
                    }
                    else
                    {
                        m_error = Device.DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
                        iError = -1;
                    }

                }
            }
            return iError;
        }

        /// <summary>
        /// Only Windows CE flaw detectors are asked about the probe; any other device returns false
        /// without touching the link.
        /// </summary>
        public bool IsProbeUsedInReadings(string strProbeName)
        {
            bool bUsed = false;
            if (IsWindowsCeFlawDetector)
            {
                bUsed = deviceCommPointer.IsProbeUsedInReadings(strProbeName);
            }
            return bUsed;
        }

        /// <summary>
        /// Falls back to the PC's local time unless the device is a Windows CE flaw detector whose
        /// OEM version reads "2". Only then is each date part queried with Retries raised to 3, and
        /// Retries is restored afterwards.
        /// </summary>
        public DateTime ReadDeviceDateTime()
        {
            DateTime dt = DateTime.Now;

            if (IsWindowsCeFlawDetector)
            {
                int iTempRetries = Retries;
                
                if (ReadOEMVersion() == "2")
                {
                    Retries = 3;
                    int day = 1, year = 2007, hour = 0, minute = 0;
                    int month = 1;

                    string Month = GetResponseFromCommand("param_Month?");
                    // An empty month reply skips the other queries, so the result is the defaults
                    // of 1 January 2007 at 00:00.
                    month = (Month != "") ? System.Convert.ToInt32(Month) : 1;
                    if (Month != "")
                    {
                        string Day = GetResponseFromCommand("param_Date?");
                        day = (Day != "") ? System.Convert.ToInt32(Day) : 1;

                        string Year = GetResponseFromCommand("param_Year?");
                        year = (Year != "") ? System.Convert.ToInt32(Year) : 2007;

                        string Hour = GetResponseFromCommand("param_Hour?");
                        // When the month answered but the hour did not, the hour defaults to 12
                        // rather than the 0 used when no query is made. Convert.ToInt32 runs
                        // outside the try, so a non-numeric reply throws FormatException to the
                        // caller.
                        hour = (Hour != "") ? System.Convert.ToInt32(Hour) : 12;

                        string Minute = GetResponseFromCommand("param_Minute?");
                        minute = (Minute != "") ? System.Convert.ToInt32(Minute) : 0;
                    }
                    try
                    {
                        // An impossible combination, for example month 2 with day 30, makes the
                        // DateTime constructor throw; the catch then returns the current local
                        // time instead.
                        dt = new DateTime(year, month, day, hour, minute, 0);
                    }
                    catch
                    {
                        dt = System.DateTime.Now;
                    }
                    Retries = iTempRetries;
                }
            }
            return dt;
        }

        /// <summary>
        /// Returns an empty Hashtable when the port is closed or the device is not a Windows CE
        /// flaw detector. Otherwise it returns the table that RxHtBuffer builds from the
        /// "DEVICEREADINGTYPES?" reply after a 100 ms wait.
        /// </summary>
        public Hashtable ReadDeviceReadingTypes()
        {
            Hashtable htReadingType = new Hashtable();
            if (deviceCommPointer.IsOpen)
            {
                if (IsWindowsCeFlawDetector)
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    deviceCommPointer.SendRequest("DEVICEREADINGTYPES?");
                    Thread.Sleep(100);
                    deviceCommPointer.m_strEndRec = m_strOK;
                    htReadingType = deviceCommPointer.RxHtBuffer();
                }
            }
            return htReadingType;
        }

        public Hashtable ReadMeasurementSchemes()
        {
            Hashtable htMeasScheme = new Hashtable();
            if (deviceCommPointer.IsOpen)
            {
                if (IsWindowsCeFlawDetector)
                {
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    // SendRequest's result is kept so that a failed send sets ERROR_OPEN_FILE. The
                    // buffer is still read, so the caller may get a partial or empty table along
                    // with the error.
                    bool bRead = deviceCommPointer.SendRequest("MEASSCHEMES?");
                    Thread.Sleep(100);
                    deviceCommPointer.m_strEndRec = m_strOK;
                    htMeasScheme = deviceCommPointer.RxHtBuffer();
                    if (!bRead)
                        m_error = Device.DeviceErrorFlag.ERROR_OPEN_FILE;
                }
            }
            return htMeasScheme;
        }

        /// <summary>
        /// Sends the file read request but does not read the file; the data is left on the link for
        /// ReadFileLine. The returned string is the reply to the USBXDELAY command on compact flaw
        /// detectors and is empty otherwise.
        /// </summary>
        private string ExportThicknessFile(string FileName)
        {
            string strReturn = "";
            string strReadOkRegEx = "OK\r\n";

            string strCommand = "";
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();

                // Compact flaw detectors get "USBXDELAY=1" and a version read before the request;
                // the receive buffer is cleared again so that reply can't mix with the file data.
                if (IsCompactFlawDetector)
                {
                    deviceCommPointer.Send("USBXDELAY=1");
                    strReturn = deviceCommPointer.RxBuffer(50);
                    deviceCommPointer.Clear();
                    ReadDeviceVersion();
                }

                if (m_boolFTPClass)
                {
                    // The request is a block of 40-character fields, each followed by CRLF, opened
                    // by "FILEREAD?" and the control character 0x02 and closed by 0x03. PadRight
                    // never truncates, so a file name longer than 37 characters makes its "FNA"
                    // field longer than 40.
                    string strTemp = "FILEREAD?".PadRight(40);
                    strCommand = strTemp + "\x0002" + "\r\n";
                    strTemp = "SOBFREAD                           01".PadRight(40);
                    strCommand = strCommand + strTemp + "\r\n";
                    // For FileName "A1" this field is "FNAA1" padded with spaces to 40 characters
                    // and then CRLF.
                    strTemp = "FNA" + FileName;
                    strTemp = strTemp.PadRight(40) + "\r\n";
                    strCommand += strTemp;
                    // Only in the m_boolFTPClass format does the request carry this extra
                    // "FMT37DLP" field and the longer "SOBFREAD" field above.
                    strTemp = "FMT37DLP".PadRight(40) + "\r\n";
                    strCommand += strTemp;
                    strTemp = "EOB1234".PadRight(40) + "\r\n";
                    strCommand += strTemp;
                    strCommand += "\x0003";
                }
                else
                {
                    string strTemp = "FILEREAD?".PadRight(40);
                    strCommand = strTemp + "\x0002" + "\r\n";
                    strTemp = "SOBFREAD".PadRight(40);
                    strCommand = strCommand + strTemp + "\r\n";
                    strTemp = "FNA" + FileName;
                    strTemp = strTemp.PadRight(40) + "\r\n";
                    strCommand += strTemp;
                    strTemp = "EOB1234".PadRight(40) + "\r\n";
                    strCommand += strTemp; 
                    strCommand += "\x0003";
                }

                deviceCommPointer.Send(strCommand);
                deviceCommPointer.m_strEndRec = strReadOkRegEx;

                // Compact flaw detectors only get their buffer cleared and a short pause. Other
                // devices wait a second and take three bytes off the stream, so the later 42-byte
                // reads in ReadFileLine begin after them.
                if (IsCompactFlawDetector)
                {
                    deviceCommPointer.Clear();
                    Thread.Sleep(250);
                }
                else
                {
                    Thread.Sleep(1000);
                    byte[] byteRx = deviceCommPointer.RecieveBufferByCount(3);
                }
            }
            return strReturn;
        }

        public string ReadFileLine()
        {
            return ReadFileLine(null);
        }

        /// <summary>
        /// Each read takes 42 bytes, one 40-character field plus CRLF, matching the request layout
        /// that ExportThicknessFile builds. With arReadTags given, lines whose first three
        /// characters are not in the list are skipped and reading goes on.
        /// </summary>
        public string ReadFileLine(ArrayList arReadTags)
        {
            bool bResult = false;
            string szLineText = "";
            while (!bResult)
            {
                byte[] byteRxBuffer = null;
                byteRxBuffer = deviceCommPointer.RecieveBufferByCount(42);
                // A null read ends the loop and marks the upload complete. The returned text is
                // then the last block read, or "" if none was read.
                if (byteRxBuffer == null)
                {
                    bResult = true;
                    m_bUploadCompleted = true;
                }
                else
                {
                    szLineText = System.Text.Encoding.ASCII.GetString(byteRxBuffer);
                    if (arReadTags != null)
                    {
                        // This assumes every block holds at least three characters.
                        string strReadTag = szLineText.Substring(0, 3);
                        bResult = arReadTags.Contains(strReadTag);
                    }
                    else
                    {
                        bResult = true;
                    }
                    // Every block is checked for "OK\r\n", skipped ones included, so
                    // m_bUploadCompleted can turn true on a line the loop does not return.
                    m_bUploadCompleted = szLineText.IndexOf("OK\r\n") > -1;
                }

                // Each block read, matching or not, is followed by a 50 ms pause.
                Thread.Sleep(50);
            }
            return szLineText;
        }

        /// <summary>
        /// Builds the same plain request frame as ExportThicknessFile and sends it with
        /// SendRS232Command, so the reply comes back as a string. ERROR_OPEN_FILE is set when that
        /// reply is empty or lacks "OK\r\n".
        /// </summary>
        private string ExportThicknessFileRS232(string FileName)
        {
            string strReturn = "";
            string strCommand = "";
            
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                
                string strTemp = "FILEREAD?".PadRight(40);
                strCommand = strTemp + "\x0002" + "\r\n";
                strTemp = "SOBFREAD".PadRight(40);
                strCommand = strCommand + strTemp + "\r\n";
                strTemp = "FNA" + FileName;
                strTemp = strTemp.PadRight(40) + "\r\n";
                strCommand += strTemp;
                strTemp = "EOB1234".PadRight(40) + "\r\n";
                strCommand += strTemp;
                strCommand += "\x0003";

                SendRS232Command(strCommand, ref strReturn);
 
                if (strReturn.Length > 0)
                {
                    if (strReturn.IndexOf("OK\r\n") < 0)
                    {
                        m_error = Device.DeviceErrorFlag.ERROR_OPEN_FILE;
                    }
                }
                else
                {
                    m_error = Device.DeviceErrorFlag.ERROR_OPEN_FILE;
                }

                string strStatus = deviceCommPointer.GetStatus();
            }
            return strReturn;
        }

        /// <summary>
        /// Resets the completion flag and frees any earlier image before the capture starts, so
        /// GetBmp returns null until the new capture succeeds. It returns true at once, whatever
        /// the outcome of the capture on the worker thread.
        /// </summary>
        public bool SnapShot()
        {
            m_bUploadCompleted = false;
            if (m_screenshotBitmap != null)
            {
                m_screenshotBitmap.Dispose();
                m_screenshotBitmap = null;
            }

            // Each device type gets the image byte count its capture routine waits for. The
            // epochxt group leaves m_iPicSize at its previous value, and any type not listed, such
            // as the 36 and 25 thickness gages, gets the default 76800.
            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_epoch4plus:
                    m_iPicSize = 38518;
                    break;
                case MellaRa.DeviceType.device_epoch4:
                case MellaRa.DeviceType.device_epochlt:
                case MellaRa.DeviceType.device_epoch4b:
                    m_iPicSize = 9662;
                    break;
                case MellaRa.DeviceType.device_mg2:
                case MellaRa.DeviceType.device_27mg:
                    m_iPicSize = 2066;
                    break;
                case MellaRa.DeviceType.device_35:
                case MellaRa.DeviceType.device_35dl:
                case MellaRa.DeviceType.device_35dlhp:
                    m_iPicSize = 2066;
                    break;
                case MellaRa.DeviceType.device_epochxt:
                case MellaRa.DeviceType.device_epochAFD_PA:
                case MellaRa.DeviceType.device_epoch1000:
                case MellaRa.DeviceType.device_epoch1000i:
                    break;
                case MellaRa.DeviceType.device_epochltcolor:
                case MellaRa.DeviceType.device_epoch600:
                case MellaRa.DeviceType.device_epoch650:
                case MellaRa.DeviceType.device_epoch6lt:
                case MellaRa.DeviceType.device_38dlp:
                case MellaRa.DeviceType.device_45mg:
                case MellaRa.DeviceType.device_38dlp_rs232:
                    m_iPicSize = 308282;
                    break;
                default:
                    m_iPicSize = 76800;
                    break;
            }

            // These two fields give the worker thread's progress: bytes received so far and the
            // total expected.
            m_nUploadedLength = 0;
            m_nUploadFileLength = m_iPicSize;
            Thread thread = new Thread(new ThreadStart(SnapShotProc));
            thread.Start();
            return true;
        }

        public Bitmap GetBmp()
        {
            return m_screenshotBitmap;
        }

        /// <summary>
        /// Asks for the snapshot with a 200 ms link timeout, then polls every 100 ms until
        /// m_iPicSize bytes are in or the received count has failed to grow on ten polls. The old
        /// timeout is restored on every path, the closed-port one included.
        /// </summary>
        private byte[] EP4PlusSnapShot()
        {
            int iPicSize = m_iPicSize;
            bool bReading = true;
            int iLen = 0;
            int iMaxLoop = 0;
            int iOldTimeOut = deviceCommPointer.TimeOut;
            byte[] byteReturn = new byte[iPicSize];
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                deviceCommPointer.TimeOut = 200;
                deviceCommPointer.Send("SNAPSHOT?");
                Thread.Sleep(100);
                deviceCommPointer.m_strEndRec = m_strOK;
                byte[] byteRxBuffer = null;
                while (bReading)
                {
                    deviceCommPointer.RecieveBuffer();
                    byteRxBuffer = deviceCommPointer.m_RxByteData;
                    // The code takes m_RxByteData's length as the running total received. iMaxLoop
                    // is never reset, so the ten stalls are counted over the whole transfer, not
                    // in a row.
                    if (byteRxBuffer.Length == iLen)
                    {
                        iMaxLoop += 1;
                    }
                    else
                    {
                        iLen = byteRxBuffer.Length;
                    }
                    m_nUploadedLength = iLen;
                    bReading = iLen < iPicSize && iMaxLoop < 10;
                    Thread.Sleep(100);
                }
                // If fewer bytes than expected arrived, the tail of byteReturn stays zero. If more
                // arrived, CopyTo throws because the target array is too small.
                byteRxBuffer.CopyTo(byteReturn, 0);
                string strStatus = deviceCommPointer.GetStatus();
            }
            deviceCommPointer.TimeOut = iOldTimeOut;
            return byteReturn;
        }

        /// <summary>
        /// Uses a fixed size of 10372 bytes and collects whatever arrives without sending any
        /// command. A poll that finds the buffer still empty adds an extra 2 s wait on top of the
        /// 100 ms poll interval.
        /// </summary>
        private byte[] EP4SnapShot()
        {
            int iPicSize = 10372;
            bool bReading = true;
            int iLen = 0;
            int iMaxLoop = 0;
            byte[] byteReturn = new byte[iPicSize];
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                Thread.Sleep(100);
                deviceCommPointer.m_strEndRec = m_strOK;
                byte[] byteRxBuffer = null;
                while (bReading)
                {
                    deviceCommPointer.RecieveBuffer();
                    byteRxBuffer = deviceCommPointer.m_RxByteData;
                    if (byteRxBuffer.Length == iLen)
                    {
                        if (byteRxBuffer.Length == 0) Thread.Sleep(2000);
                        iMaxLoop += 1;
                    }
                    else
                    {
                        iLen = byteRxBuffer.Length;
                    }
                    bReading = iLen < iPicSize && iMaxLoop < 10;
                    Thread.Sleep(100);
                }
                byteRxBuffer.CopyTo(byteReturn, 0);
                string strStatus = deviceCommPointer.GetStatus();
            }
            return byteReturn;
        }

        /// <summary>
        /// Polls for a "PRINTSCREEN=BMP" image with type-specific pacing. For the epochltcolor the
        /// poll interval is 10 ms with the default limit of 10 stalls. The 600, 650 and 6lt use 25
        /// ms and 50 stalls, which allows about 1.25 s of idle polling. Other types use 100 ms and
        /// 10 stalls.
        /// </summary>
        private byte[] CompactFlawDetectorSnapShot()
        {
            int iPicSize = m_iPicSize;
            int iMaxLoop = 10;
            int iWaitTime = 100;        // IN Milliseconds
            bool bReading = true;
            int iLen = 0;
            int iMaxLoopCount = 0;
            int iOldTimeOut = deviceCommPointer.TimeOut;
            byte[] byteReturn = new byte[iPicSize];

            if (deviceCommPointer.IsOpen)
            {
                if (m_deviceType == MellaRa.DeviceType.device_epochltcolor)
                {
                    // Like ExportThicknessFile, the epochltcolor gets "USBXDELAY=1" and a version
                    // read first, and then the buffer is cleared.
                    deviceCommPointer.Send("USBXDELAY=1");
                    string strReturn = deviceCommPointer.RxBuffer(50);
                    deviceCommPointer.Clear();
                    ReadDeviceVersion();
                    iWaitTime = 10;
                }
                else if (m_deviceType == MellaRa.DeviceType.device_epoch600 ||
                         m_deviceType == MellaRa.DeviceType.device_epoch650 ||
                         m_deviceType == MellaRa.DeviceType.device_epoch6lt)
                {
                    iWaitTime = 25;
                    deviceCommPointer.Clear();
                    iMaxLoop = 50;
                }
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                deviceCommPointer.TimeOut = 200;
                deviceCommPointer.Send("PRINTSCREEN=BMP");
                Thread.Sleep(iWaitTime);
                deviceCommPointer.m_strEndRec = m_strOK;
                byte[] byteRxBuffer = null;
                while (bReading)
                {
                    deviceCommPointer.RecieveBuffer();
                    byteRxBuffer = deviceCommPointer.m_RxByteData;
                    // As in EP4PlusSnapShot, stalls are counted over the whole transfer and the
                    // link timeout is restored at the end.
                    if (byteRxBuffer.Length == iLen)
                    {
                        iMaxLoopCount += 1;
                    }
                    else
                    {
                        iLen = byteRxBuffer.Length;
                    }
                    m_nUploadedLength = iLen;
                    bReading = iLen < iPicSize && iMaxLoopCount < iMaxLoop;
                    Thread.Sleep(iWaitTime);
                }
                byteRxBuffer.CopyTo(byteReturn, 0);
                string strStatus = deviceCommPointer.GetStatus();
            }
            deviceCommPointer.TimeOut = iOldTimeOut;
            return byteReturn;
        }

        /// <summary>
        /// Fills m_byteData instead of returning bytes, and never sets m_screenshotBitmap. The
        /// order matters: "PROTO=SINGLE" is sent with a CRLF terminator, then the port is reopened
        /// with DsrDtr settings from a ".tmp.xml" file next to the entry assembly, and "T" is sent
        /// with no terminator to start the image. Afterwards the port goes back to XonXoff and gets
        /// "+" before CRLF is restored as the terminator.
        /// </summary>
        private void ThkPlusSnapshot()
        {
            try
            {
                // When reached through SnapShot, these device types fall into SnapShot's default
                // size, so this is 76800 bytes.
                uint iPicSize = (uint)m_iPicSize;
                bool bReading = true;
                long lLen = 0;
                long lTempLen = 0;
                int iMaxLoopCount = 0;

                byte[] byteRxBuffer = null;
                m_byteData = new byte[iPicSize];
                if (deviceCommPointer.IsOpen)
                {
                    deviceCommPointer.Clear();
                    deviceCommPointer.CmdTerminator = "\r\n";
                    deviceCommPointer.Send("PROTO=SINGLE");
                    Thread.Sleep(1000);
                    byteRxBuffer = deviceCommPointer.RecieveBufferByCount();
                    deviceCommPointer.ClosePort();
                    deviceCommPointer.ConfigFileName = System.Reflection.Assembly.GetEntryAssembly().Location + @".tmp.xml";
                    deviceCommPointer.Config("DsrDtr");
                    Thread.Sleep(500);
                    deviceCommPointer.OpenPort();
                    deviceCommPointer.Clear();
                    deviceCommPointer.CmdTerminator = "";
                    deviceCommPointer.Send("T");
                    // Reading stops at the expected size or after 100 empty polls in a row, 1 ms
                    // apart; any data resets the count.
                    do
                    {
                        byteRxBuffer = deviceCommPointer.RecieveBufferByCount();
                        if (byteRxBuffer != null)
                        {
                            if (byteRxBuffer.Length != 0)
                            {
                                lTempLen = lLen + byteRxBuffer.Length;
                                // A chunk that would run past the end is not copied, but lLen
                                // still grows past iPicSize, which ends the loop.
                                if (lTempLen <= iPicSize)
                                {
                                    byteRxBuffer.CopyTo(m_byteData, lLen);
                                }
                                lLen = lTempLen;
                                byteRxBuffer = null;
                                iMaxLoopCount = 0;
                            }
                            else
                            {
                                iMaxLoopCount+=1;
                            }
                        }
                        else
                        {
                            iMaxLoopCount += 1;
                        }
                        m_nUploadedLength = lLen;
                        
                        bReading = lLen < iPicSize && iMaxLoopCount < 100;
                        Thread.Sleep(1);
                    } while (bReading);
                    
                    deviceCommPointer.Config("XonXoff");
                    deviceCommPointer.ClosePort();
                    Thread.Sleep(500);
                    deviceCommPointer.OpenPort();
                    Thread.Sleep(500);
                    deviceCommPointer.Send("+");
                    deviceCommPointer.CmdTerminator = "\r\n";
                    Thread.Sleep(1000);
                    // This read after the wait drains the device's reply to "+" so it does not
                    // reach the next command.
                    byteRxBuffer = deviceCommPointer.RecieveBufferByCount();
                }
            }
            catch (Exception e)
            {
                // Any exception is rethrown to the caller.
                string szMessage = e.ToString();
                throw e;
            }
        }

        /// <summary>
        /// Polls after "PRINTSCREEN=BMP" using the link's m_lBufferLength as the running byte
        /// count. 38 devices poll every 1 ms and allow 20 idle polls; other types wait 100 ms and
        /// allow 10. Growth resets the idle count, so only consecutive stalls end the read.
        /// </summary>
        private byte[] ThkNewSnapShot()
        {
            int iPicSize = m_iPicSize;
            bool bReading = true;
            int iLen = 0;
            int iMaxLoopCount = 0;
            int iOldTimeOut = deviceCommPointer.TimeOut;
            int iOldBufferSize = deviceCommPointer.BufferSize;
            byte[] byteReturn = new byte[iPicSize];

            if (deviceCommPointer.IsOpen)
            {
                int iWaitTime = MellaRa.DeviceProperty.Is38Device(m_deviceType) ? 1 : 100;
                int iMaxLoop = MellaRa.DeviceProperty.Is38Device(m_deviceType) ? 20 : 10;
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                deviceCommPointer.TimeOut = 200;
                deviceCommPointer.Send("PRINTSCREEN=BMP");
                Thread.Sleep(iWaitTime);
                deviceCommPointer.m_strEndRec = m_strOK;

                long lLen;
                while (bReading)
                {
                    lLen = deviceCommPointer.m_lBufferLength;
                    deviceCommPointer.RecieveBuffer();
                    if (deviceCommPointer.m_lBufferLength > lLen)
                    {
                        iLen = (int)deviceCommPointer.m_lBufferLength;
                        iMaxLoopCount = 0;
                    }
                    else
                    {
                        iMaxLoopCount += 1;
                        Thread.Sleep(iWaitTime);
                    }
                    m_nUploadedLength = iLen;
                    bReading = iLen < iPicSize && iMaxLoopCount < iMaxLoop;
                }
                // Exactly iPicSize bytes are copied from m_byteRxBuffer, whatever iLen reached.
                for (int i = 0; i < iPicSize; i++)
                {
                    byteReturn[i] = deviceCommPointer.m_byteRxBuffer[i];
                }
                string strStatus = deviceCommPointer.GetStatus();
            }
            deviceCommPointer.TimeOut = iOldTimeOut;
            return byteReturn;
        }

        /// <summary>
        /// Runs on the thread that SnapShot starts and dispatches on the device type to one capture
        /// routine. The epochxt takes no capture and, through the final check, leaves
        /// m_bUploadCompleted false. Types in no case end with UploadRet false and the upload
        /// marked complete.
        /// </summary>
        public void SnapShotProc()
        {
            bool bUploadFileRet = false;
            m_screenshotBitmap = null;
            byte[] byteReturn = null;

            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_36dlp:
                case MellaRa.DeviceType.device_37dlp:
                case MellaRa.DeviceType.device_25dlp:
                case MellaRa.DeviceType.device_25hpdlp:
                case MellaRa.DeviceType.device_25mmdlp:
                case MellaRa.DeviceType.device_25mxdlp:
                case MellaRa.DeviceType.device_8500:
                    // These types report success whenever ThkPlusSnapshot returns; their image
                    // bytes stay in m_byteData and GetBmp returns null.
                    ThkPlusSnapshot();
                    bUploadFileRet = true;
                    break;

                case MellaRa.DeviceType.device_epochxt:
                    break;

                case MellaRa.DeviceType.device_epoch4:
                case MellaRa.DeviceType.device_epoch4plus:
                case MellaRa.DeviceType.device_epochlt:
                case MellaRa.DeviceType.device_epoch4b:
                    byteReturn = EP4PlusSnapShot();
                    // The capture arrays always have m_iPicSize elements, so this test passes
                    // whenever that size is nonzero. Whether a real image came back is decided by
                    // the Bitmap constructor below.
                    if (byteReturn.Length != 0)
                    {
                        System.IO.MemoryStream ms;
                        ms = new System.IO.MemoryStream(byteReturn, true);
                        ms.Write(byteReturn, 0, byteReturn.Length);
                        try
                        {
                            m_screenshotBitmap = new Bitmap(ms);
                            bUploadFileRet = true;
                        }
                        catch
                        {
                            // Bytes that do not decode as an image, for example from a closed
                            // port, end the upload here with UploadRet false.
                            UploadRet = bUploadFileRet;
                            m_bUploadCompleted = true;
                            return;
                        }
                    }
                    break;

                case MellaRa.DeviceType.device_epochltcolor:
                case MellaRa.DeviceType.device_epoch600:
                case MellaRa.DeviceType.device_epoch650:
                case MellaRa.DeviceType.device_epoch6lt:
                    // Same decode and failure handling as the Epoch 4 group, fed from the compact
                    // flaw detector capture.
                    byteReturn = CompactFlawDetectorSnapShot();
                    if (byteReturn.Length != 0)
                    {
                        System.IO.MemoryStream ms;
                        ms = new System.IO.MemoryStream(byteReturn, true);
                        ms.Write(byteReturn, 0, byteReturn.Length);
                        try
                        {
                            m_screenshotBitmap = new Bitmap(ms);
                            bUploadFileRet = true;
                        }
                        catch
                        {
                            UploadRet = bUploadFileRet;
                            m_bUploadCompleted = true;
                            return;
                        }
                    }
                    break;

                case MellaRa.DeviceType.device_mg2:
                case MellaRa.DeviceType.device_38dlp:
                case MellaRa.DeviceType.device_45mg:
                case MellaRa.DeviceType.device_27mg:
                case MellaRa.DeviceType.device_35:
                case MellaRa.DeviceType.device_35dl:
                case MellaRa.DeviceType.device_35dlhp:
                case MellaRa.DeviceType.device_38dlp_rs232:
                    // Same decode and failure handling again, fed from ThkNewSnapShot; in SnapShot
                    // the 38, 45 and rs232 types expect 308282 bytes and the mg2, 27mg and 35
                    // types expect 2066.
                    byteReturn = ThkNewSnapShot();
                    if (byteReturn.Length != 0)
                    {
                        System.IO.MemoryStream ms;
                        ms = new System.IO.MemoryStream(byteReturn, true);
                        ms.Write(byteReturn, 0, byteReturn.Length);
                        try
                        {
                            m_screenshotBitmap = new Bitmap(ms);
                            bUploadFileRet = true;
                        }
                        catch
                        {
                            UploadRet = bUploadFileRet;
                            m_bUploadCompleted = true;
                            return;
                        }
                    }
                    break;
            }

            // The epochxt is excluded, so for that type SnapShot's m_bUploadCompleted = false is
            // never followed by a completion.
            if (!(m_deviceType == MellaRa.DeviceType.device_epochxt))
            {
                UploadRet = bUploadFileRet;
                m_bUploadCompleted = true;
            }
        }

        /// <summary>
        /// Stores the file name and resets the file counter for UploadLanguageFile, then returns
        /// true before the upload has done anything.
        /// </summary>
        public bool WriteLanguageFile(string strFileName)
        {
            m_bUploadCompleted = false;
            m_strUploadFile = strFileName;
            m_nUploadFileNum = 0;
            Thread thread = new Thread(new ThreadStart(UploadLanguageFile));
            thread.Start();
            return true;
        }

        private bool WriteThkLanguageFile(StreamReader sr)
        {
            // The language text is handed to WriteFileToThkGage with the "LANGUAGEFILEWRITE="
            // prefix and the value 15.
            return WriteFileToThkGage(sr, "LANGUAGEFILEWRITE=", 15);
        }

        /// <summary>
        /// Like WriteLanguageFile, but the background thread runs UploadAppSetup; completion shows
        /// only through the shared upload fields.
        /// </summary>
        public bool WriteAppSetup(string strFileName)
        {
            m_bUploadCompleted = false;
            m_strUploadFile = strFileName;
            m_nUploadFileNum = 0;
            Thread thread = new Thread(new ThreadStart(UploadAppSetup));
            thread.Start();
            return true;
        }

        /// <summary>
        /// Sends the whole setup text line by line after an "APPSUWRITE=" header. The header goes
        /// out with an empty terminator and each line with CRLF. Device types not listed return
        /// false with m_error still NO_ERROR, and so does a failed header send.
        /// </summary>
        private bool WriteThkAppSetup(StreamReader sr)
        {
            bool bReturn = false;
            m_nUploadedLength = 0;

            Clear38Port();
            deviceCommPointer.Clear();
            deviceCommPointer.CmdTerminator = "";	// needed by new pan_usb_communication.Comm class
            deviceCommPointer.Clear();

            Regex oEnterRegex = new Regex("\r\n");
            m_error = DeviceErrorFlag.NO_ERROR;
            int iOldTimeOut = deviceCommPointer.TimeOut;
            string strReadBuffer = "";

            string strData = sr.ReadToEnd();
            // The last split element is never sent, so the text has to end with CRLF for its final
            // line to go out. For "A\r\nB\r\n" the split gives "A", "B" and "", and only A and B
            // are sent.
            string[] strArray = oEnterRegex.Split(strData);

            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_38dlp:
                case MellaRa.DeviceType.device_45mg:
                case MellaRa.DeviceType.device_35:
                case MellaRa.DeviceType.device_35dl:
                case MellaRa.DeviceType.device_35dlhp:
                case MellaRa.DeviceType.device_38dlp_rs232:
                    if (deviceCommPointer.Send("APPSUWRITE="))
                    {
                        deviceCommPointer.CmdTerminator = "\r\n";	// needed by new pan_usb_communication.Comm class
                        Thread.Sleep(1000);
                        bReturn = true;

                        for (int i = 0; i < strArray.Length - 1; i += 1)
                        {
                            if (!deviceCommPointer.Send(strArray[i])) break;
                            // Over USB each line's reply is read with a 20 ms timeout and one
                            // retry. An "ER" reply stops the upload with ERROR_WRITING, and the
                            // normal timeout is put back on both paths.
                            if (m_eCommType == MellaRa.DeviceCommType.USB)
                            {
                                deviceCommPointer.TimeOut = 20;
                                deviceCommPointer.ReadingRetray = 1;
                                strReadBuffer = deviceCommPointer.RxBuffer();
                                if (strReadBuffer.Length != 0)
                                {
                                    if (strReadBuffer.IndexOf("ER") >= 0)
                                    {
                                        m_error = DeviceErrorFlag.ERROR_WRITING;
                                        bReturn = false;
                                        deviceCommPointer.TimeOut = iOldTimeOut;
                                        break;
                                    }
                                }
                                deviceCommPointer.TimeOut = iOldTimeOut;
                            }
                            Thread.Sleep(100);
                            // Progress counts line characters without the CRLF; lines "AB" and
                            // "CDE" give 5.
                            m_nUploadedLength += strArray[i].Length;
                        }
                        // A failed line send only stops the loop; success still depends on this
                        // final reply containing "OK", and an empty reply also counts as
                        // ERROR_WRITING.
                        strReadBuffer = deviceCommPointer.RxBuffer();
                        if (strReadBuffer.Length != 0)
                        {
                            if (strReadBuffer.IndexOf("OK") < 0)
                            {
                                m_error = DeviceErrorFlag.ERROR_WRITING;
                                bReturn = false;
                            }
                        }
                        else
                        {
                            m_error = DeviceErrorFlag.ERROR_WRITING;
                            bReturn = false;
                        }
                    }
                    break;
                case MellaRa.DeviceType.device_37dlp:
                case MellaRa.DeviceType.device_25p:
                case MellaRa.DeviceType.device_25dlp:
                case MellaRa.DeviceType.device_25hpdlp:
                case MellaRa.DeviceType.device_25mmdlp:
                case MellaRa.DeviceType.device_25mxdlp:
                    if (deviceCommPointer.Send("APPSUWRITE="))
                    {
                        deviceCommPointer.CmdTerminator = "\r\n";	// needed by new pan_usb_communication.Comm class
                        Thread.Sleep(1000);
                        bReturn = true;

                        // These gages get no reply check per line, only 25 ms between lines and a
                        // 1.5 s wait before the final "OK" check, which also fails on an empty
                        // reply.
                        for (int i = 0; i < strArray.Length - 1; i += 1)
                        {
                            if (!deviceCommPointer.Send(strArray[i])) break;
                            Thread.Sleep(25);
                            m_nUploadedLength += strArray[i].Length;
                        }
                        Thread.Sleep(1500);
                        strReadBuffer = deviceCommPointer.RxBuffer();
                        if (strReadBuffer.IndexOf("OK") < 0)
                        {
                            m_error = DeviceErrorFlag.ERROR_WRITING;
                            bReturn = false;
                        }
                    }
                    break;
            }

            if (m_deviceType == MellaRa.DeviceType.device_38dlp_rs232)
            {
                Thread.Sleep(100);
            }
            return bReturn;
        }

        /// <summary>
        /// When the table has an entry under the device type's name, that value is the file path
        /// and memory is checked first; otherwise the whole table goes to WriteDatabase. A missing
        /// or non-numeric "FileIDCount" throws before the try.
        /// </summary>
        public bool WriteDeviceFile(Hashtable htFile)
        {
            bool bResult = true;
            string strDevice = m_deviceType.ToString();
            if (htFile.ContainsKey(strDevice))
            {
                bool bCreateFile = htFile.ContainsKey("CreateFile") ? (bool)htFile["CreateFile"] : false;
                string strPath = htFile[strDevice].ToString();
                m_nFileSize = System.Convert.ToInt32(htFile["FileIDCount"].ToString());
                try
                {
                    // For the 36dlp and 8500 the device count is overwritten with the file count
                    // plus one, so the memory check always passes for them. The write changes the
                    // int array stored in htFile itself.
                    int[] anMemory = (int[])htFile["DeviceMemoryCount"];
                    int iFileMemory = System.Convert.ToInt32(htFile["FileMemoryCount"].ToString());
                    if (m_deviceType == MellaRa.DeviceType.device_36dlp || m_deviceType == MellaRa.DeviceType.device_8500)
                    {
                        anMemory[0] = iFileMemory + 1;
                    }
                    // For FileMemoryCount 120 against DeviceMemoryCount[0] of 100, the write is
                    // refused with NOT_ENOUGH_MEM; equal counts are allowed.
                    if (iFileMemory <= anMemory[0])
                    {
                        // The optional "CreateFile" flag picks CreateFile over WriteFile and
                        // counts as false when absent.
                        bResult = bCreateFile ? CreateFile(strPath) : WriteFile(strPath);
                    }
                    else
                    {
                        m_error = DeviceErrorFlag.NOT_ENOUGH_MEM;
                        m_bUploadCompleted = true;
                        UploadRet = false;
                        bResult = false;
                    }
                }
                catch
                {
                    // Any exception in this block, such as a missing key or a value that is not an
                    // int array, is reported as ERROR_WRITING and ends the upload with UploadRet
                    // false.
                    m_error = DeviceErrorFlag.ERROR_WRITING;
                    m_bUploadCompleted = true;
                    UploadRet = false;
                    bResult = false;
                }
            }
            else
            {
                bResult = this.WriteDatabase(htFile);
            }
            return bResult;
        }
    }
}
