/*
 * Uploads a host file, or a database hashtable, to the connected instrument through
 * deviceCommPointer, using one of several transfer protocols. The public WriteFile, CreateFile and
 * CreateSurveyFile overloads store the path, file number and a cleared completion flag in shared
 * fields, then run UploadFile or UploadCreateFile. That call runs on a new thread, except for
 * IsEpoch4FlawDetector, where UploadFile runs on the caller's thread. The private writers send
 * text lines or binary blocks, change the port's terminator, timeout and retry settings for the
 * transfer and restore them, and set m_error to ERROR_WRITING when a reply contains an error
 * marker. The line-based gage writers and the two block writers report their outcome through
 * m_UploadRet or UploadRet and m_bUploadCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections;
using ObtaLio;
namespace Hardware
{
    public partial class Device : Device_Interface
    {
        /// <summary>
        /// Looks up the entry keyed by the current device type's string form. If the entry exists,
        /// its value is uploaded as a file path, as file number 0 and without create. If it is
        /// missing, the whole table is handed to WriteDatabase instead.
        /// </summary>
        private bool WriteFile(Hashtable htFile)
        {
             bool bRet = false;
            if (htFile.ContainsKey(m_deviceType.ToString()))
                bRet = WriteFile(htFile[m_deviceType.ToString()].ToString(), 0);
            else
                bRet = WriteDatabase(htFile);
            return bRet;
        }

        /// <summary>
        /// Stores the table in m_hashtableUploadFile, clears the completion flag and file number,
        /// then calls UploadDatabase on the caller's thread. It always returns true, so a caller
        /// has to judge the result from the upload state, not from this value.
        /// </summary>
        public bool WriteDatabase(Hashtable htFile)
        {
            m_hashtableUploadFile = htFile;
            m_bUploadCompleted = false;
            m_nUploadFileNum = 0;
            UploadDatabase();
            return true;
        }

        /// <summary>
        /// Uploads to file number 0 without create, which makes UploadFile the worker.
        /// </summary>
        public bool WriteFile(string strFileName)
        {
            return WriteFile(strFileName, 0);            
        }

        /// <summary>
        /// Same as WriteFile(string) except that bCreate is true, so UploadCreateFile runs on a new
        /// thread instead of UploadFile.
        /// </summary>
        public bool CreateFile(string strFileName)
        {
            return WriteFile(strFileName, 0, true);
        }

        public bool WriteFile(string strFileName, int nFile)
        {
            return WriteFile(strFileName, nFile, false);
        }

        /// <summary>
        /// The three shared fields are set before any worker starts because the workers read them
        /// rather than taking parameters. The method returns true as soon as the work is started,
        /// so true does not mean the upload succeeded; completion is signalled later through
        /// m_bUploadCompleted.
        /// </summary>
        public bool WriteFile(string strFileName, int nFile, bool bCreate)
        {            
            m_bUploadCompleted = false;
            m_strUploadFile = strFileName;
            m_nUploadFileNum = nFile;
            if (bCreate)
            {
                Thread t1 = new Thread(new ThreadStart(this.UploadCreateFile));
                t1.Start();
            }
            else
            {
                // On this device UploadFile runs on the caller's thread, so WriteFile blocks until
                // it returns. Every other non-create upload runs in the background.
                if (IsEpoch4FlawDetector)
                { 
                    UploadFile();
                }
                else
                {
                    Thread t1 = new Thread(new ThreadStart(this.UploadFile));
                    t1.Start();
                }
            }
           
            return true;
        }

        /// <summary>
        /// Behaves exactly like CreateFile(string): file number 0 with the create path.
        /// </summary>
        public bool CreateSurveyFile(string strFileName)
        {
            return WriteFile(strFileName, 0, true);
        }

        public bool CreateFile(string strFileName, int nFile)
        {
            return WriteFile(strFileName, nFile, true);
        }

        /// <summary>
        /// Text overload with file number 0, which always takes the "FWE " branch.
        /// </summary>
        private bool WriteEpochFile(StreamReader sr, bool bEP4Plus)
        {
            return WriteEpochFile(sr, bEP4Plus, 0);
        }

        /// <summary>
        /// Sends a text file line by line after an opening command, then reads one final reply.
        /// Only that final reply decides the result: a line that fails to send ends the loop but
        /// does not by itself set an error.
        /// </summary>
        private bool WriteEpochFile(StreamReader sr, bool bEP4Plus, int nFileNumber)
        {
            bool bRet = true;
            m_nUploadedLength = 0;
            string strBuffer = "";

            // Only file numbers 1 to 9 use the overwrite command. For example, 3 sends
            // "FILEOVERWRITE 3", while 0, a negative number or 10 sends "FWE ".
            if (nFileNumber < 10 && nFileNumber > 0)
                deviceCommPointer.Send("FILEOVERWRITE " + nFileNumber.ToString());
            else
                deviceCommPointer.Send("FWE ");

            strBuffer = sr.ReadLine();
            // When the first line holds an XML declaration, it is replaced by a fixed declaration.
            // The fixed text is 21 characters and the loop adds 59 spaces, so the header is always
            // 80 characters long, the same as in the binary version.
            int iEP = strBuffer.IndexOf("<?xml version");
            if( iEP >= 0)
            {
                strBuffer = "<?xml version=\"1.0\"?>";
                for(int i=0;i<59;i++)
                    strBuffer += " ";

            
            }
            deviceCommPointer.Send(strBuffer);
            m_nUploadedLength = strBuffer.Length;
            // Pauses 500 ms after the header before the body lines start.
            Thread.Sleep(500);
            // Peek returns -1 at the end of the stream, which ends the loop. Each line is sent
            // separately and followed by a 5 ms pause.
            while (sr.Peek() > 0)
            {
                strBuffer = sr.ReadLine();
                if (!deviceCommPointer.Send(strBuffer))
                {                    
                    break;
                }
                m_nUploadedLength = m_nUploadedLength + strBuffer.Length;
                Thread.Sleep(5);
            }
            string strRet = "";
            string strOKEnd = "OK";
            // The final reply is read with "OK" as the end marker and a 200 timeout. The caller's
            // timeout is saved and restored afterwards.
            deviceCommPointer.m_strEndRec = strOKEnd;
            int nTimeOut = deviceCommPointer.TimeOut;
            deviceCommPointer.TimeOut = 200;
            strRet = deviceCommPointer.RxBuffer();
            // Unlike the compact and gage writers, this one treats an empty reply as a failure, as
            // well as any reply that contains "ER".
            if (strRet.Length == 0 || strRet.IndexOf("ER") >= 0)
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
                bRet = false;
            }
            deviceCommPointer.TimeOut = nTimeOut;
            return bRet;
        }

        private bool WriteEpochFile(BinaryReader br, bool bEP4Plus)
        {
            return WriteEpochFile(br, bEP4Plus, 0);
        }

        /// <summary>
        /// Sets nMaxCal to 10, so the overwrite command is used only for file numbers 1 to 9, as in
        /// the text version.
        /// </summary>
        private bool WriteEpochFile(BinaryReader br, bool bEP4Plus, int nFileNumber)
        {
            return WriteEpochFile(br, bEP4Plus, 10, nFileNumber);
        }

        /// <summary>
        /// Binary variant: file numbers from 1 to nMaxCal−1 are overwritten and anything else sends
        /// "FWE ". The body is sent as raw 82-byte records.
        /// </summary>
        private bool WriteEpochFile(BinaryReader br, bool bEP4Plus, int nMaxCal, int nFileNumber)
        {
            bool bRet = true;
            m_nUploadedLength = 0;
            string strBuffer = "";
            if (nFileNumber < nMaxCal && nFileNumber > 0)
                deviceCommPointer.Send("FILEOVERWRITE " + nFileNumber.ToString());
            else
                deviceCommPointer.Send("FWE ");
            // Skips the file's first 82 bytes and sends a fixed XML declaration padded to 80
            // characters in their place.
            br.ReadBytes(82);
            strBuffer = "<?xml version=\"1.0\"?>";
            strBuffer = strBuffer.PadRight(80, ' ');
            deviceCommPointer.Send(strBuffer);
            m_nUploadedLength = strBuffer.Length;
            Thread.Sleep(500);
            // Clears the command terminator so that raw records go out without one. The terminator
            // is restored right after the loop, before the final reply is read.
            string strOldTerminator = deviceCommPointer.CmdTerminator;
            deviceCommPointer.CmdTerminator = "";
            int nSaveTimeOut = deviceCommPointer.TimeOut;
            deviceCommPointer.TimeOut = 200;
            string strRet = "";
            string strOKEnd = "OK";
            deviceCommPointer.m_strEndRec = strOKEnd;
            // The records are raw bytes, so the loop runs to the end of the stream by position.
            while (br.BaseStream.Position < br.BaseStream.Length)
            {
                // ReadBytes returns fewer bytes at the end of the stream, so the last record can
                // be short. For a 256-byte file, the first 82 bytes are skipped, then records of
                // 82, 82 and 10 bytes follow, and m_nUploadedLength ends at 80+82+82+10 = 254.
                byte[] ar = br.ReadBytes(82);
                if (!deviceCommPointer.SendByte(ar, ar.Length))
                {
                    break;
                }
                m_nUploadedLength = m_nUploadedLength + ar.Length;
                // Reports the running byte count through DelegateManager after every record. The
                // call with ("", -1, -1) after the loop clears that progress report.
                DelegateManager.InvokeExplorer("@", (int)m_nUploadedLength, 0);
                Thread.Sleep(50);
            }
            deviceCommPointer.CmdTerminator = strOldTerminator;
            strRet = deviceCommPointer.RxBuffer();
            if (strRet.Length == 0 || strRet.IndexOf("ER") >= 0)
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
                bRet = false;
            }
            deviceCommPointer.TimeOut = nSaveTimeOut;
            DelegateManager.InvokeExplorer("", -1, -1);
            return bRet;
        }

        /// <summary>
        /// Sends a text file line by line to a compact flaw detector after strCommand. It checks
        /// device replies as it goes and reads a final reply at the end. Before returning, it
        /// restores the port's timeout and read-retry count and publishes the result in m_UploadRet
        /// and m_bUploadCompleted.
        /// </summary>
        private bool WriteFileToCompactFlawDetector(StreamReader sr, string strCommand, int iUsbReadTimeout)
        {
            string strRet;
            bool bRet = false;            
            m_nUploadedLength = 0;
            deviceCommPointer.Clear();
            deviceCommPointer.CmdTerminator = "";
            int iSaveTimeOut = deviceCommPointer.TimeOut;
            int iSaveRetry = deviceCommPointer.ReadingRetray;
            deviceCommPointer.Clear();  
            // Splits the whole text on CRLF, and the loop below stops one element short of the
            // end. For "A\r\nB\r\n" the split gives A, B and an empty string, so A and B are sent.
            // For "A\r\nB" only A is sent.
            Regex regLine = new Regex("\r\n");
            string strData = sr.ReadToEnd();
            string[] strInformationList = regLine.Split(strData);
           
            // The command goes out while CmdTerminator is empty. CmdTerminator becomes CRLF only
            // for the data lines that follow, after a 2 s pause.
            if (deviceCommPointer.Send(strCommand))
            {
                deviceCommPointer.CmdTerminator = "\r\n";
                Thread.Sleep(2000);
                bRet = true;
                deviceCommPointer.WritingRetry = 20;
                // Sets how often replies are checked on RS232: every tenth of the element count,
                // with at least 1. With 250 elements, replies are read at i = 0, 25, 50 and so on.
                // With 5 elements, Convert.ToInt32(0.5) rounds to 0, Math.Max raises it to 1, and
                // every line is checked.
                int iInterval = Math.Max(1, Convert.ToInt32(0.1f * (strInformationList.Length)));
                // Adds a 20 ms pause after each line only when IsCompactFlawDetector is true.
                int iFileWriteLineWaitTime = IsCompactFlawDetector ? 20 : 0;                
                int iFileWriteLineWaitTime_38DL = IsCompactFlawDetector ? 0 : 0;
                int iLength = 0;    // Line terminator doesn't sent being for terminator.
                for (int i = 0; i < strInformationList.Length - 1; i++)
                {
                    if (!deviceCommPointer.Send(strInformationList[i]))
                    {                        
                        m_error = DeviceErrorFlag.ERROR_WRITING;
                        bRet = false;
                        break;
                    }
                    iLength += strInformationList[i].Length;
                    Thread.Sleep(iFileWriteLineWaitTime);
                    iLength = 0;
                    // The device_38dlp_rs232 type gets an extra 50 ms after every line, on top of
                    // iFileWriteLineWaitTime.
                    if (m_deviceType == MellaRa.DeviceType.device_38dlp_rs232) Thread.Sleep(50);
                    m_nUploadedLength = m_nUploadedLength + strInformationList[i].Length;
                    // On RS232, replies are read only at the interval, with one read retry. On
                    // other connection types, a reply is read after every line using
                    // iUsbReadTimeout, and then the saved timeout is put back. In both cases only
                    // a non-empty reply containing "ER" counts as a failure, so silence is
                    // accepted.
                    if (m_eCommType == MellaRa.DeviceCommType.RS232)
                    {
                        if (i % iInterval == 0)
                        {
                            deviceCommPointer.ReadingRetray = 1;
                            strRet = deviceCommPointer.RxBuffer();
                            if (strRet.Length != 0 && strRet.IndexOf("ER") >= 0)
                            {
                                m_error = DeviceErrorFlag.ERROR_WRITING;
                                bRet = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        deviceCommPointer.TimeOut = iUsbReadTimeout;
                        deviceCommPointer.ReadingRetray = 1;
                        strRet = deviceCommPointer.RxBuffer();
                        if (strRet.Length != 0 && strRet.IndexOf("ER") >= 0)
                        {
                            m_error = DeviceErrorFlag.ERROR_WRITING;
                            bRet = false;
                            break;
                        }
                        deviceCommPointer.TimeOut = iSaveTimeOut;
                    }
                    if (strInformationList[i].StartsWith("ID0"))
                    {                        
                        Thread.Sleep(iFileWriteLineWaitTime_38DL);
                    }
                }
                // The settling time before the final reply is 2000 ms when the port name contains
                // "COM" and 1000 ms otherwise.
                int iWaitResponseTime = deviceCommPointer.PortName.IndexOf("COM") > -1 ? 2000 : 1000;
                // The final check runs only while m_error is NO_ERROR. This method does not reset
                // m_error, so any error already set when the upload ends skips the check.
                if (m_error == DeviceErrorFlag.NO_ERROR)
                {
                    Thread.Sleep(iWaitResponseTime);
                    deviceCommPointer.TimeOut = iUsbReadTimeout;
                    deviceCommPointer.ReadingRetray = 10;
                    // The final read allows 10 retries, uses "OK" as the end marker and waits
                    // another second first. Again, only an "ER" reply fails the upload.
                    deviceCommPointer.m_strEndRec = "OK";
                    Thread.Sleep(1000);
                    strRet = deviceCommPointer.RxBuffer();
                    if (strRet.Length != 0 && strRet.IndexOf("ER") >= 0)
                    {
                        m_error = DeviceErrorFlag.ERROR_WRITING;
                        bRet = false;
                    }
                }
                deviceCommPointer.TimeOut = iSaveTimeOut;
                deviceCommPointer.ReadingRetray = iSaveRetry;
            }
            else
            {                
                // If the opening command fails to send, no lines are sent and bRet stays false.
                m_error = DeviceErrorFlag.ERROR_WRITING;
            }
            deviceCommPointer.TimeOut = iSaveTimeOut;
            deviceCommPointer.ReadingRetray = iSaveRetry;
            // These two fields are the result seen by code that waits for the upload.
            // m_bUploadCompleted is set last, after the result.
            m_UploadRet = bRet;
            m_bUploadCompleted = true;
            return bRet;
        }

        private bool WriteCompactFlawDetectorFile(StreamReader sr, bool bCreate)
        {
            // Picks the create or write command and uses a USB reply timeout of 15.
            return bCreate ? WriteFileToCompactFlawDetector(sr, "FILECREATE=", 15) : WriteFileToCompactFlawDetector(sr, "FILEWRITE=", 15);
        }

        private bool WriteFileToThkGage(StreamReader sr, string strCmd)
        {
            // Defaults the USB reply timeout to 20. The WriteThkFile wrapper passes 15 instead.
            return WriteFileToThkGage(sr, strCmd, 20);
        }

        /// <summary>
        /// Works like WriteFileToCompactFlawDetector, with three differences: each line is retried,
        /// the line pause and write-retry count depend on the device type, and 38-type create
        /// commands wait for the gage before the final reply is read.
        /// </summary>
        private bool WriteFileToThkGage(StreamReader sr, string strCmd, int iUsbReadTimeout)
        {
            string strRet;
            bool bRet = false;
            int iForceWrite = 10;
            m_nUploadedLength = 0;
            deviceCommPointer.Clear();
            deviceCommPointer.CmdTerminator = "";
            int iSaveTimeOut = deviceCommPointer.TimeOut;
            int iSaveRetry = deviceCommPointer.ReadingRetray;
            deviceCommPointer.Clear();
            Regex regLine = new Regex("\r\n");
            string strData = sr.ReadToEnd();
            string[] strInformationList = regLine.Split(strData);
            if (deviceCommPointer.Send(strCmd))
            {
                deviceCommPointer.CmdTerminator = "\r\n";
                Thread.Sleep(2000);
                bRet = true;
                // 38-type devices get 50 write retries and all other devices get 20.
                if (MellaRa.DeviceProperty.Is38Device(m_deviceType)) deviceCommPointer.WritingRetry = 50;
                else deviceCommPointer.WritingRetry = 20;
                int iInterval = Math.Max(1, Convert.ToInt32(0.1f * (strInformationList.Length)));
                int iFileWriteLineWaitTime = MellaRa.DeviceProperty.FileWriteLineWaitTime(m_deviceType);
                // 38-type devices pause another 100 ms after any line that starts with "ID0". For
                // other devices this extra pause is zero.
                int iFileWriteLineWaitTime_38DL = MellaRa.DeviceProperty.Is38Device(m_deviceType) ? 100 : 0;
                int iLength = 0;    // Line terminator doesn't sent being for terminator.
                bool t38CVisibilityDataStart = false;
                for (int i = 0; i < strInformationList.Length - 1; i++)
                {
                    int sendCount = 0;
                    bool bSendRet = false;
                    int iFailCount = 0;
                    if (MellaRa.DeviceProperty.Is38Device(m_deviceType) && !t38CVisibilityDataStart)
                    {
                        if (strInformationList[i].StartsWith("ID0"))
                        {
                            t38CVisibilityDataStart = true;
                        }
                    }
                    // Each line is tried up to iForceWrite (10) times, with a 25 ms pause after
                    // every attempt. For example, three failures followed by a success leave
                    // sendCount at 4 and iFailCount at 3, and the upload goes on.
                    do
                    {
                        bSendRet = deviceCommPointer.Send(strInformationList[i]);
                        Thread.Sleep(25);
                        sendCount++;
                        if (!bSendRet)
                        {
                            iFailCount++;
                        }
                    } while (!bSendRet && sendCount < iForceWrite);
                    // The upload stops when all iForceWrite attempts failed.
                    if (!bSendRet)
                    {
                        m_error = DeviceErrorFlag.ERROR_WRITING;
                        bRet = false;
                        break;
                    }
                    iLength += strInformationList[i].Length;
                    Thread.Sleep(iFileWriteLineWaitTime);
                    iLength = 0;
                    m_nUploadedLength = m_nUploadedLength + strInformationList[i].Length;
                    if (m_eCommType == MellaRa.DeviceCommType.RS232)
                    {
                        if (i % iInterval == 0)
                        {
                            deviceCommPointer.ReadingRetray = 1;
                            strRet = deviceCommPointer.RxBuffer();
                            if (strRet.Length != 0 && strRet.IndexOf("ER") >= 0)
                            {
                                m_error = DeviceErrorFlag.ERROR_WRITING;
                                bRet = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        deviceCommPointer.TimeOut = iUsbReadTimeout;
                        deviceCommPointer.ReadingRetray = 1;
                        strRet = deviceCommPointer.RxBuffer();
                        if (strRet.Length != 0 && strRet.IndexOf("ER") >= 0)
                        {
                            m_error = DeviceErrorFlag.ERROR_WRITING;
                            bRet = false;
                            break;
                        }
                        deviceCommPointer.TimeOut = iSaveTimeOut;
                    }
                    if (strInformationList[i].StartsWith("ID0"))
                    {
                        Thread.Sleep(iFileWriteLineWaitTime_38DL);
                    }
                }
                // Unlike the compact writer, this version chooses the wait time from m_eCommType
                // rather than from the port name: 2000 ms for RS232 and 1000 ms otherwise.
                int iWaitResponseTime = m_eCommType == MellaRa.DeviceCommType.RS232 ? 2000 : 1000;
                // For a 38-type device with a create command, a "Waiting-Gage Creating File"
                // status is shown and RxBuffer is polled until it returns any text or 90 seconds
                // pass. The reply's content is not checked here, and the status is cleared
                // afterwards.
                if (MellaRa.DeviceProperty.Is38Device(m_deviceType) && strCmd.IndexOf("CREATE") > -1)
                {
                    string strResponse4_38CL = "";
                     DelegateManager.InvokeExplorer("Waiting-Gage Creating File", 0, 1);
                     TimeSpan timeStart = new TimeSpan(System.DateTime.Now.Ticks);
                     TimeSpan timeDiff = new TimeSpan(System.DateTime.Now.Ticks) - timeStart;
                     while (timeDiff.TotalSeconds < 90 && strResponse4_38CL == "")
                     {
                         strResponse4_38CL = deviceCommPointer.RxBuffer();
                         timeDiff = new TimeSpan(System.DateTime.Now.Ticks) - timeStart;
                     }
                     DelegateManager.InvokeExplorer("", -1, -1);
                }
                if (m_error == DeviceErrorFlag.NO_ERROR)
                {
                    // The wait runs twice around the setting changes. For example, on RS232 about
                    // 4 seconds pass before the final reply is read.
                    Thread.Sleep(iWaitResponseTime);
                    deviceCommPointer.TimeOut = iUsbReadTimeout;
                    deviceCommPointer.ReadingRetray = 10;
                    deviceCommPointer.m_strEndRec = "OK";
                    Thread.Sleep(iWaitResponseTime);
                    strRet = deviceCommPointer.RxBuffer();
                    if (strRet.Length != 0 && strRet.IndexOf("ER") >= 0)
                    {
                        m_error = DeviceErrorFlag.ERROR_WRITING;
                        bRet = false;
                    }
                }
                deviceCommPointer.TimeOut = iSaveTimeOut;
                deviceCommPointer.ReadingRetray = iSaveRetry;
            }
            else
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
            }
            // Clear38Port runs whether or not the upload succeeded. It runs before the saved
            // timeout and retry settings are restored.
            Clear38Port();
            deviceCommPointer.TimeOut = iSaveTimeOut;
            deviceCommPointer.ReadingRetray = iSaveRetry;
            m_UploadRet = bRet;
            m_bUploadCompleted = true;

            return bRet;
        }

        private bool WriteThkFileRS232(StreamReader sr)
        {
            // Write-only form. It sends "FILEWRITE=".
            return WriteThkFileRS232(sr, false);
        }

        /// <summary>
        /// RS232 text upload that goes through SendRS232Command, which hands back each line's reply
        /// in strRet. The send results are not checked, so a line fails the upload only when its
        /// reply contains "ER:" with the colon.
        /// </summary>
        private bool WriteThkFileRS232(StreamReader sr, bool bCreate)
        {
            string strRet = "";
            bool bRet = false;
            string strCmd = (bCreate) ? "FILECREATE=" : "FILEWRITE=";
            m_nUploadedLength = 0;
            deviceCommPointer.Clear();
            deviceCommPointer.CmdTerminator = "";
            int iSaveTimeOut = deviceCommPointer.TimeOut;
            int iSaveRetry = deviceCommPointer.ReadingRetray;
            deviceCommPointer.Clear();
            Regex regLine = new Regex("\r\n");
            string strData = sr.ReadToEnd();
            string[] strInformationList = regLine.Split(strData);
            SendRS232Command(strCmd);
            deviceCommPointer.CmdTerminator = "\r\n" ;
            // A device_38dlp_rs232 gets 500 ms after the command before the lines start. Every
            // other device type gets 2000 ms.
            switch (m_deviceType)
            {
                case MellaRa.DeviceType.device_38dlp_rs232:
                    // For 38DL+ reponse need much time
                    Thread.Sleep(500);
                    break;
                default:
                    Thread.Sleep(2000);
                    break;
            }
            bRet = true;
            deviceCommPointer.WritingRetry = 20;
            int iInterval = Convert.ToInt32(0.1f * (strInformationList.Length));
            for (int i = 0; i < strInformationList.Length - 1; i++)
            {
                // strRet is reset for each line so that an earlier reply cannot be checked again.
                // m_nUploadedLength is increased before the check, so after a failure it includes
                // the rejected line.
                strRet = "";
                SendRS232Command(strInformationList[i], ref strRet);
                m_nUploadedLength = m_nUploadedLength + strInformationList[i].Length;
                if (strRet.IndexOf("ER:") >= 0)
                {
                    m_error = DeviceErrorFlag.ERROR_WRITING;
                    bRet = false;
                    break;
                }
            }
            deviceCommPointer.TimeOut = iSaveTimeOut;
            deviceCommPointer.ReadingRetray = iSaveRetry;
            deviceCommPointer.TimeOut = iSaveTimeOut;
            deviceCommPointer.ReadingRetray = iSaveRetry;
            m_UploadRet = bRet;
            m_bUploadCompleted = true;
            return bRet;
        }

        /// <summary>
        /// Same command choice as the compact wrapper, with a USB reply timeout of 15.
        /// </summary>
        private bool WriteThkFile(StreamReader sr, bool bCreate)
        {
            return bCreate ? WriteFileToThkGage(sr, "FILECREATE=", 15) : WriteFileToThkGage(sr, "FILEWRITE=", 15);
        }
    

        /// <summary>
        /// Sends the file in m_strUploadFile as addressed binary packets. Each packet is 4 fixed
        /// bytes, a 4-byte big-endian address and up to 244 data bytes. Each block is acknowledged
        /// through WaitResponseMG2 and then Clear is called. An empty path skips the transfer but
        /// still reports UploadRet as true.
        /// </summary>
        private void WriteMG2File()
        {
            long lTotalLength;
            long lFileLength;
            long lFileLoaded;
            int iReadLength;
            int iTempAddress;
            int iDataSize = 252;
            int iSyncByte = 4;
            int iStartAddress = 0x80000;
            byte[] arBuffer = new byte[iDataSize];
            byte[] arData = new byte[iDataSize - 8];
            try
            {
                if (m_strUploadFile.Equals("") == false)
                {
                    FileStream fs = new FileStream(m_strUploadFile, FileMode.Open, FileAccess.Read);
                    BinaryReader br = new BinaryReader(fs);
                    br.BaseStream.Seek(0, SeekOrigin.Begin);
                    lTotalLength = br.BaseStream.Length;
                    m_nUploadFileLength = lTotalLength; // Store File Length;
                    deviceCommPointer.Clear();
                    deviceCommPointer.CmdTerminator = "";
                    arBuffer[0] = 0x4C;
                    arBuffer[1] = 0x4F;
                    arBuffer[2] = 0x41;
                    arBuffer[3] = 0x44;
                    // m_bMonitorFlag chooses the start address. Later it also chooses how the
                    // final acknowledgement is awaited.
                    if (m_bMonitorFlag == true)
                    {
                        iStartAddress = 0x200000;
                    }
                    else
                    {
                        iStartAddress = 0x210000;
                    }
                    // The address is written most significant byte first. For example, 0x200000
                    // becomes 00 20 00 00 in bytes 4 to 7.
                    arBuffer[4] = (byte)((iStartAddress >> 24) & 0x000000FF);
                    arBuffer[5] = (byte)((iStartAddress >> 16) & 0x000000FF);
                    arBuffer[6] = (byte)((iStartAddress >> 8) & 0x000000FF);
                    arBuffer[7] = (byte)((iStartAddress) & 0x000000FF);
                    // A file of 244 bytes or fewer fits in one packet. Larger files go through the
                    // block loop in the else branch.
                    if (lTotalLength <= (iDataSize - 8))
                    {
                        iReadLength = (int)lTotalLength;
                        m_nUploadedLength = m_nUploadedLength + iReadLength;
                        // A packet whose total length is a multiple of 64 is split in two. For 56
                        // data bytes, 56+8 = 64, so 52 data bytes are sent first. The last 4 bytes
                        // then follow at the start address plus 52/2 = 26. Only 56, 120 and 184
                        // data bytes trigger the split, because a full 244-byte block makes 252.
                        if (((iReadLength + 8) % 64) != 0)
                        {
                            arData = br.ReadBytes(iReadLength);
                            arData.CopyTo(arBuffer, 8);
                            deviceCommPointer.SendByte(arBuffer, iReadLength + 8);
                        }
                        else
                        {
                            arData = br.ReadBytes(iReadLength - iSyncByte);
                            arData.CopyTo(arBuffer, 8);
                            deviceCommPointer.SendByte(arBuffer, iReadLength + 8 - iSyncByte);
                            // In this branch the result of the first acknowledgement only decides
                            // whether Clear runs. The second packet is sent either way.
                            if (WaitResponseMG2())
                            {
                                Clear();
                            }
                            iTempAddress = iStartAddress + ((iReadLength - iSyncByte) / 2);
                            arBuffer[4] = (byte)((iTempAddress >> 24) & 0x000000FF);
                            arBuffer[5] = (byte)((iTempAddress >> 16) & 0x000000FF);
                            arBuffer[6] = (byte)((iTempAddress >> 8) & 0x000000FF);
                            arBuffer[7] = (byte)((iTempAddress) & 0x000000FF);
                            arData = br.ReadBytes(iSyncByte);
                            arData.CopyTo(arBuffer, 8);
                            deviceCommPointer.SendByte(arBuffer, iSyncByte + 8);
                        }
                        // When an acknowledgement fails, the file is closed, the failure is
                        // published and the method returns. This path does not change m_error.
                        if (WaitResponseMG2() == false)
                        {
                            fs.Close();
                            UploadRet = false;
                            m_bUploadCompleted = true;
                            Clear();
                            return;
                        }
                        Clear();
                        // The device address advances by half the byte count. For example, after
                        // 244 bytes from 0x200000, the next address is 0x200000 + 122 = 0x20007A.
                        iStartAddress = iStartAddress + (iReadLength / 2);
                        arBuffer[4] = (byte)((iStartAddress >> 24) & 0x000000FF);
                        arBuffer[5] = (byte)((iStartAddress >> 16) & 0x000000FF);
                        arBuffer[6] = (byte)((iStartAddress >> 8) & 0x000000FF);
                        arBuffer[7] = (byte)((iStartAddress) & 0x000000FF);
                        // A header-only packet of 8 bytes, holding the next address and no data,
                        // marks the end of the data.
                        deviceCommPointer.SendByte(arBuffer, 8);

                        // When m_bMonitorFlag is true, the last acknowledgement is read with
                        // WaitResponseMG2 after 2 seconds. Otherwise WaitResponseMG2Last is used.
                        if (m_bMonitorFlag == true)
                        {
                            Thread.Sleep(2000);
                            if (WaitResponseMG2() == false)
                            {
                                fs.Close();
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                return;
                            }
                            Clear();
                        }
                        else
                        {
                            if (WaitResponseMG2Last() == false)
                            {
                                fs.Close();
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                return;
                            }
                            Clear();
                        }
                    }
                    else
                    {
                        // lFileLength counts the bytes still to send and lFileLoaded the bytes
                        // already sent. For a 500-byte file the blocks are 244, 244 and 12. For
                        // 300 bytes the blocks are 244 and 56, and the final 56-byte block takes
                        // the split path.
                        lFileLoaded = 0;
                        lFileLength = lTotalLength;
                        while (lFileLoaded < lTotalLength)
                        {
                            iReadLength = (lFileLength >= (iDataSize - 8)) ? (iDataSize - 8) : (int)lFileLength;
                            m_nUploadedLength = m_nUploadedLength + iReadLength;
                            if (((iReadLength + 8) % 64) != 0)
                            {
                                arData = br.ReadBytes(iReadLength);
                                arData.CopyTo(arBuffer, 8);
                                deviceCommPointer.SendByte(arBuffer, iReadLength + 8);
                            }
                            else
                            {
                                // Split path inside the loop. Unlike the single-packet branch, a
                                // failed acknowledgement of the first half stops the upload here.
                                arData = br.ReadBytes(iReadLength - iSyncByte);
                                arData.CopyTo(arBuffer, 8);
                                deviceCommPointer.SendByte(arBuffer, iReadLength - iSyncByte + 8);
                                if (WaitResponseMG2() == false)
                                {
                                    fs.Close();
                                    UploadRet = false;
                                    m_bUploadCompleted = true;
                                    Clear();
                                    return;
                                }
                                Clear();
                                iTempAddress = iStartAddress + ((iReadLength - iSyncByte) / 2);
                                arBuffer[4] = (byte)((iTempAddress >> 24) & 0x000000FF);
                                arBuffer[5] = (byte)((iTempAddress >> 16) & 0x000000FF);
                                arBuffer[6] = (byte)((iTempAddress >> 8) & 0x000000FF);
                                arBuffer[7] = (byte)((iTempAddress) & 0x000000FF);
                                arData = br.ReadBytes(iSyncByte);
                                arData.CopyTo(arBuffer, 8);
                                deviceCommPointer.SendByte(arBuffer, iSyncByte + 8);
                            }
                            // A 10 ms pause follows each block before its acknowledgement is
                            // awaited. The counters are updated before the wait, so they already
                            // include this block.
                            Thread.Sleep(10);
                            lFileLoaded = lFileLoaded + iReadLength;
                            lFileLength = lFileLength - iReadLength;
                            if (WaitResponseMG2() == false)
                            {
                                fs.Close();
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                return;
                            }
                            Clear();
                            iStartAddress = iStartAddress + (iReadLength / 2);
                            arBuffer[4] = (byte)((iStartAddress >> 24) & 0x000000FF);
                            arBuffer[5] = (byte)((iStartAddress >> 16) & 0x000000FF);
                            arBuffer[6] = (byte)((iStartAddress >> 8) & 0x000000FF);
                            arBuffer[7] = (byte)((iStartAddress) & 0x000000FF);

                        }
                        // Sends the closing header-only packet at the address after the last
                        // block. The final acknowledgement is then chosen by m_bMonitorFlag, as in
                        // the single-packet branch.
                        deviceCommPointer.SendByte(arBuffer, 8);
                        if (m_bMonitorFlag == true)
                        {
                            Thread.Sleep(2000);
                            if (WaitResponseMG2() == false)
                            {
                                fs.Close();
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                return;
                            }
                            Clear();
                        }
                        else
                        {
                            if (WaitResponseMG2Last() == false)
                            {
                                fs.Close();
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                return;
                            }
                            Clear();
                        }
                    }
                    Clear();
                    fs.Close();
                    m_nUploadedLength = lTotalLength;       // Let UploadFile know end of uploading
                }
                UploadRet = true;
                m_bUploadCompleted = true;
            }
            catch (Exception e)
            {
                // Any exception, such as the file failing to open, ends up here. Setting m_error,
                // UploadRet and m_bUploadCompleted makes sure a waiting caller still sees a
                // finished, failed upload.
                string strError = "Error: ";
                strError += e.Message;
                strError += " Line: ";
                strError += e.Source;
                m_error = DeviceErrorFlag.ERROR_WRITING;

                UploadRet = false;
                m_bUploadCompleted = true;
            }
        }

        /// <summary>
        /// Uses the same addressed-packet protocol as WriteMG2File. The start address comes from
        /// m_iMonitorFlag, and the reader and stream are declared outside the try so they can be
        /// closed after success or an exception.
        /// </summary>
        private void Write38DLPFile()
        {
            long lTotalLength;
            long lFileLength;
            long lFileLoaded;
            int iReadLength;
            int iTempAddress;
            int iDataSize = 252;
            int iSyncByte = 4;
            int iStartAddress = 0x00;
            byte[] arBuffer = new byte[iDataSize];
            byte[] arData = new byte[iDataSize - 8];
            FileStream fs = null;
            BinaryReader br = null;
            try
            {
                if (m_strUploadFile.Equals("") == false)
                {
                    fs = new FileStream(m_strUploadFile, FileMode.Open, FileAccess.Read);
                    br = new BinaryReader(fs);
                    br.BaseStream.Seek(0, SeekOrigin.Begin);
                    lTotalLength = br.BaseStream.Length;
                    m_nUploadFileLength = lTotalLength; // Store File Length;
                    deviceCommPointer.Clear();
                    deviceCommPointer.CmdTerminator = "";
                    arBuffer[0] = 0x4C;
                    arBuffer[1] = 0x4F;
                    arBuffer[2] = 0x41;
                    arBuffer[3] = 0x44;

                    // Values 1 to 4 each select their own start address. Any other value leaves
                    // the address at 0x00.
                    switch (m_iMonitorFlag)
                    {
                        case 1: //Thickness
                            iStartAddress = 0x200000;
                            break;
                        case 2: //Visibility
                            iStartAddress = 0x210000;
                            break;
                        case 3: //Base Config
                            iStartAddress = 0x800000;
                            break;
                        case 4: //MeasureParameter
                            iStartAddress = 0x2F9000;
                            break;
                    }

                    arBuffer[4] = (byte)((iStartAddress >> 24) & 0x000000FF);
                    arBuffer[5] = (byte)((iStartAddress >> 16) & 0x000000FF);
                    arBuffer[6] = (byte)((iStartAddress >> 8) & 0x000000FF);
                    arBuffer[7] = (byte)((iStartAddress) & 0x000000FF);
                    if (lTotalLength <= (iDataSize - 8))
                    {
                        iReadLength = (int)lTotalLength;
                        m_nUploadedLength = m_nUploadedLength + iReadLength;
                        if (((iReadLength + 8) % 64) != 0)
                        {
                            arData = br.ReadBytes(iReadLength);
                            arData.CopyTo(arBuffer, 8);
                            deviceCommPointer.SendByte(arBuffer, iReadLength + 8);
                        }
                        else
                        {
                            arData = br.ReadBytes(iReadLength - iSyncByte);
                            arData.CopyTo(arBuffer, 8);
                            deviceCommPointer.SendByte(arBuffer, iReadLength + 8 - iSyncByte);
                            // As in WriteMG2File, a failed first-half acknowledgement here does
                            // not stop the second packet.
                            if (WaitResponseMG2())
                            {
                                Clear();
                            }
                            iTempAddress = iStartAddress + ((iReadLength - iSyncByte) / 2);
                            arBuffer[4] = (byte)((iTempAddress >> 24) & 0x000000FF);
                            arBuffer[5] = (byte)((iTempAddress >> 16) & 0x000000FF);
                            arBuffer[6] = (byte)((iTempAddress >> 8) & 0x000000FF);
                            arBuffer[7] = (byte)((iTempAddress) & 0x000000FF);
                            arData = br.ReadBytes(iSyncByte);
                            arData.CopyTo(arBuffer, 8);
                            deviceCommPointer.SendByte(arBuffer, iSyncByte + 8);
                        }
                        if (WaitResponseMG2() == false)
                        {
                            UploadRet = false;
                            m_bUploadCompleted = true;
                            Clear();
                            // Each early return closes the reader itself, because returning skips
                            // the closing block at the end of the method.
                            if (fs != null && br != null) br.Close();
                            return;
                        }
                        Clear();
                        iStartAddress = iStartAddress + (iReadLength / 2);
                        arBuffer[4] = (byte)((iStartAddress >> 24) & 0x000000FF);
                        arBuffer[5] = (byte)((iStartAddress >> 16) & 0x000000FF);
                        arBuffer[6] = (byte)((iStartAddress >> 8) & 0x000000FF);
                        arBuffer[7] = (byte)((iStartAddress) & 0x000000FF);
                        deviceCommPointer.SendByte(arBuffer, 8);

                        // Only flag 1 waits 2 seconds and uses WaitResponseMG2 for the last
                        // acknowledgement. Flags 2 to 4, and any other value, use
                        // WaitResponseMG2Last.
                        if (m_iMonitorFlag == 1)
                        {
                            Thread.Sleep(2000);
                            if (WaitResponseMG2() == false)
                            {
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                if (fs != null && br != null) br.Close();
                                return;
                            }
                            Clear();
                        }
                        else
                        {
                            if (WaitResponseMG2Last() == false)
                            {
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                if (fs != null && br != null) br.Close();
                                return;
                            }
                            Clear();
                        }
                    }
                    else
                    {
                        lFileLoaded = 0;
                        lFileLength = lTotalLength;
                        while (lFileLoaded < lTotalLength)
                        {
                            // Block sizing and address stepping follow the same rules as in
                            // WriteMG2File. For example, a 300-byte file is sent as 244 bytes and
                            // then 56 bytes, and the 56-byte block is split into 52 and 4.
                            iReadLength = (lFileLength >= (iDataSize - 8)) ? (iDataSize - 8) : (int)lFileLength;
                            m_nUploadedLength = m_nUploadedLength + iReadLength;
                            if (((iReadLength + 8) % 64) != 0)
                            {
                                arData = br.ReadBytes(iReadLength);
                                arData.CopyTo(arBuffer, 8);
                                deviceCommPointer.SendByte(arBuffer, iReadLength + 8);
                            }
                            else
                            {
                                arData = br.ReadBytes(iReadLength - iSyncByte);
                                arData.CopyTo(arBuffer, 8);
                                deviceCommPointer.SendByte(arBuffer, iReadLength - iSyncByte + 8);
                                if (WaitResponseMG2() == false)
                                {
                                    UploadRet = false;
                                    m_bUploadCompleted = true;
                                    Clear();
                                    if (fs != null && br != null) br.Close();
                                    return;
                                }
                                Clear();
                                iTempAddress = iStartAddress + ((iReadLength - iSyncByte) / 2);
                                arBuffer[4] = (byte)((iTempAddress >> 24) & 0x000000FF);
                                arBuffer[5] = (byte)((iTempAddress >> 16) & 0x000000FF);
                                arBuffer[6] = (byte)((iTempAddress >> 8) & 0x000000FF);
                                arBuffer[7] = (byte)((iTempAddress) & 0x000000FF);
                                arData = br.ReadBytes(iSyncByte);
                                arData.CopyTo(arBuffer, 8);
                                deviceCommPointer.SendByte(arBuffer, iSyncByte + 8);
                            }
                            Thread.Sleep(10);
                            lFileLoaded = lFileLoaded + iReadLength;
                            lFileLength = lFileLength - iReadLength;
                            if (WaitResponseMG2() == false)
                            {
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                if (fs != null && br != null) br.Close();
                                return;
                            }
                            Clear();
                            iStartAddress = iStartAddress + (iReadLength / 2);
                            arBuffer[4] = (byte)((iStartAddress >> 24) & 0x000000FF);
                            arBuffer[5] = (byte)((iStartAddress >> 16) & 0x000000FF);
                            arBuffer[6] = (byte)((iStartAddress >> 8) & 0x000000FF);
                            arBuffer[7] = (byte)((iStartAddress) & 0x000000FF);

                        }
                        // Closing header-only packet at the address after the last block.
                        deviceCommPointer.SendByte(arBuffer, 8);
                        if (m_iMonitorFlag == 1)
                        {
                            Thread.Sleep(2000);
                            if (WaitResponseMG2() == false)
                            {
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                if (fs != null && br != null) br.Close();
                                return;
                            }
                            Clear();
                        }
                        else
                        {
                            if (WaitResponseMG2Last() == false)
                            {
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                if (fs != null && br != null) br.Close();
                                return;
                            }
                            Clear();
                        }
                    }
                    Clear();
                    m_nUploadedLength = lTotalLength;       // Let UploadFile know end of uploading
                }
                UploadRet = true;
                m_bUploadCompleted = true;
            }
            catch (Exception e)
            {
                string strError = "Error: ";
                strError += e.Message;
                strError += " Line: ";
                strError += e.Source;
                m_error = DeviceErrorFlag.ERROR_WRITING;

                UploadRet = false;
                m_bUploadCompleted = true;
            }
            // Runs after both normal completion and a caught exception. It closes the reader and
            // the stream when both were opened.
            if (fs != null && br != null)
            {
                br.Close();
                fs.Close();
            }
        }
    }
}
