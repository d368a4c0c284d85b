/*
 * Sends data and settings to gauges and flaw detectors through deviceCommPointer, and builds a
 * checksummed boiler survey file on disk. Binary uploads (a colour file from m_strUploadFile and
 * monitor READ/DUMP/WRIT commands) go out as byte frames with a 4-character command and a 4-byte
 * big-endian word address, and the address advances after each payload. The survey file is a
 * sequence of fixed-width text records grouped into SOB…EOB blocks, and each block ends with a
 * checksum record from WriteEOB. The public Write* methods check the device family flags and route
 * each request to a helper for that family, or return false when no family matches. Several
 * helpers report through the shared UploadRet, m_bUploadCompleted and m_error fields, and several
 * change the link's CmdTerminator, TimeOut and m_strEndRec before sending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using OpenNETCF.Desktop.Communication;


using MellaRa;
using ObtaLio;
using LormeFen;
using System.Management;
using Microsoft.Win32;

namespace Hardware
{
    public partial class Device:Device_Interface
    {
        /// <summary>
        /// Result codes kept in m_error. ERROR_WRITING is the only value this code assigns, and it
        /// does so when a colour upload throws or when a hashtable DGS library send fails.
        /// </summary>
        public enum DeviceErrorFlag
        {
            NO_ERROR = 0,
            NOT_ENOUGH_MEM = 1,
            ERROR_WRITING = 2,
            ERROR_INIT_DEVICE = 3,
            ERROR_OPEN_PORT = 4,
            ERROR_OPEN_FILE = 5,
            ERROR_UNSPORTED = 6,
            ERROR_READING_FILE_OVER_12HOURS = 7,
            ERROR_FILE_NOT_COMPATIBLE_WITH_GAGE_VERSION = 8,
            ERROR_OEM_TYPES_DO_NOT_MATCH = 9,
            ERROR_UPDATE_FILE_LIST = 10,
            ERROR_UPDATE_PROBE_LIST = 11,
            ERROR_READING_APPLICATION_SETUP_DIR = 12,
            ERROR_DELETE_FILE = 13,
        }

        /// <summary>
        /// Uploads m_strUploadFile in frames of at most 62 bytes. Each frame has "LOAD" in bytes
        /// 0–3, a big-endian word address in bytes 4–7 and up to 54 data bytes. Each data frame
        /// must be acknowledged through WaitResponseEPLTColor. A final 8-byte header-only frame
        /// carries the next address and is acknowledged through WaitResponseEPLTColorLast. Every
        /// exit path sets m_bUploadCompleted, and UploadRet carries the outcome. For example, a
        /// 130-byte file goes out as 54, 54 and 22 bytes at base, base+27 and base+54, and the
        /// closing header carries base+65.
        /// </summary>
        private void WriteEPLTColorFile()
        {
            // Total frame size: an 8-byte header plus a payload of up to 54 bytes.
            int nPerCharCounts = 62;
            int BytesRead;

            long nResult, left;

            // Only element 0 is used, as the running count of bytes sent, padding included.
            long[] sum = new long[2];

            int iCommand = 0;
            int i_nUploadFile = 1;

            try
            {
                // An empty path skips the transfer entirely but still falls through to report
                // success.
                if (this.m_strUploadFile != "")
                {

                    System.IO.FileStream sourceFile = new FileStream(this.m_strUploadFile, FileMode.Open, FileAccess.Read);

                    System.IO.BinaryReader reader = new System.IO.BinaryReader(sourceFile);
                    reader.BaseStream.Seek(0, SeekOrigin.Begin);



                    nResult = reader.BaseStream.Length;
                    // m_nUploadFileLength holds the total size. m_nUploadedLength grows with each
                    // chunk, pad byte included, and is set to the exact size once the upload ends.
                    this.m_nUploadFileLength = nResult;

                    byte[] upload_character_color = new byte[nPerCharCounts];
                    byte[] array = new byte[nPerCharCounts - 8];

                    // Binary frames are sent with an empty command terminator and a cleared link.
                    deviceCommPointer.Clear();
                    deviceCommPointer.CmdTerminator = "";
                    //write bin file.
                    upload_character_color[0] = 76; //L
                    upload_character_color[1] = 79; //O
                    upload_character_color[2] = 65; //A
                    upload_character_color[3] = 68; //D
                    // The starting word address depends on m_iMonitorFlag (1–4). Any other value
                    // leaves the address at 0.
                    switch (m_iMonitorFlag)
                    {
                        case 1:
                            iCommand = 0x200000;
                            break;
                        case 2:
                            iCommand = 0x210000;
                            break;
                        case 3:
                            iCommand = 0x800000;
                            break;
                        case 4:
                            iCommand = 0x2f9000;
                            break;
                        default: break;
                    }
                    // The address is written big-endian, so 0x210000 becomes the bytes 00 21 00
                    // 00.
                    upload_character_color[4] = (byte)((iCommand >> 24) & 0xff);
                    upload_character_color[5] = (byte)((iCommand >> 16) & 0xff);
                    upload_character_color[6] = (byte)((iCommand >> 8) & 0xff);
                    upload_character_color[7] = (byte)(iCommand & 0xff);
                    // The whole file fits in one frame, so one data frame and then the closing
                    // header are sent.
                    if (nResult <= (nPerCharCounts - 8))
                    {
                        BytesRead = (int)nResult;

                        array = reader.ReadBytes(BytesRead);
                        // An odd chunk gets a trailing zero byte so the payload is made of whole
                        // 16-bit words. BytesRead is bumped so the frame length and the progress
                        // count include the pad. A 7-byte file, for example, goes out as a 16-byte
                        // frame.
                        if (BytesRead % 2 != 0)
                        {
                            byte[] tmpArray = new byte[1];
                            tmpArray[0] = 0;
                            array.CopyTo(upload_character_color, 8);
                            tmpArray.CopyTo(upload_character_color, 8 + BytesRead);
                            BytesRead++;
                            deviceCommPointer.SendByte(upload_character_color, BytesRead + 8);
                        }
                        else
                        {
                            array.CopyTo(upload_character_color, 8);
                            deviceCommPointer.SendByte(upload_character_color, BytesRead + 8);
                        }
                        m_nUploadedLength = m_nUploadedLength + BytesRead;


                        // If the acknowledgement fails, the source file is closed, a failed but
                        // completed upload is reported, and the link is cleared before returning.
                        if (!WaitResponseEPLTColor())
                        {
                            sourceFile.Close();
                            UploadRet = false;
                            m_bUploadCompleted = true;
                            Clear();
                            return;
                        }
                        Clear();

                        i_nUploadFile++;
                        // Addresses count 16-bit words, so the address moves on by half the bytes
                        // sent. 54 bytes move it by 27.
                        iCommand = iCommand + BytesRead / 2;
                        upload_character_color[4] = (byte)((iCommand >> 24) & 0xff);
                        upload_character_color[5] = (byte)((iCommand >> 16) & 0xff);
                        upload_character_color[6] = (byte)((iCommand >> 8) & 0xff);
                        upload_character_color[7] = (byte)(iCommand & 0xff);

                        // The closing frame is header only, and its address points one word past
                        // the last data written.
                        deviceCommPointer.SendByte(upload_character_color, 8);

                        if (!WaitResponseEPLTColorLast())
                        {
                            sourceFile.Close();
                            UploadRet = false;
                            m_bUploadCompleted = true;
                            Clear();
                            return;
                        }
                        Clear();
                    }
                    else
                    {
                        // Sends chunks of at most 54 bytes until the sent count reaches the file
                        // length. With a padded last chunk the count passes the length by one, and
                        // that also ends the loop.
                        for (sum[0] = 0, left = nResult; sum[0] < nResult; )
                        {
                            if (left >= (nPerCharCounts - 8))
                                BytesRead = (nPerCharCounts - 8);
                            else
                                BytesRead = (int)(left);

                            array = reader.ReadBytes(BytesRead);
                            if (BytesRead % 2 != 0)
                            {
                                byte[] tmpArray = new byte[1];
                                tmpArray[0] = 0;
                                array.CopyTo(upload_character_color, 8);
                                tmpArray.CopyTo(upload_character_color, 8 + BytesRead);
                                BytesRead++;
                                deviceCommPointer.SendByte(upload_character_color, BytesRead + 8);
                            }
                            else
                            {
                                array.CopyTo(upload_character_color, 8);
                                deviceCommPointer.SendByte(upload_character_color, BytesRead + 8);
                            }
                            m_nUploadedLength = m_nUploadedLength + BytesRead;

                            if (!WaitResponseEPLTColor())
                            {
                                sourceFile.Close();
                                UploadRet = false;
                                m_bUploadCompleted = true;
                                Clear();
                                return;
                            }
                            Clear();

                            i_nUploadFile++;
                            // The counters use the padded size, so they stay in step with the word
                            // address used in the next header.
                            sum[0] = sum[0] + BytesRead;
                            left = left - BytesRead;
                            iCommand = iCommand + BytesRead / 2;
                            upload_character_color[4] = (byte)((iCommand >> 24) & 0xff);
                            upload_character_color[5] = (byte)((iCommand >> 16) & 0xff);
                            upload_character_color[6] = (byte)((iCommand >> 8) & 0xff);
                            upload_character_color[7] = (byte)(iCommand & 0xff);
                        }
                        // After the loop, the header-only frame carries the address just past the
                        // last chunk.
                        deviceCommPointer.SendByte(upload_character_color, 8);

                        if (!WaitResponseEPLTColorLast())
                        {
                            sourceFile.Close();
                            UploadRet = false;
                            m_bUploadCompleted = true;
                            Clear();
                            return;
                        }
                        Clear();
                    }
                    Clear();
                    sourceFile.Close();


                    // Overwrites the padded running count with the exact file length.
                    m_nUploadedLength = nResult;
                }

                UploadRet = true;
                m_bUploadCompleted = true;
            }
            catch (Exception ex)
            {
                // Any exception while opening, reading or sending marks the upload as completed
                // and failed, and sets m_error to ERROR_WRITING.
                string strErrorLog = "Error: ";
                strErrorLog += ex.Message;
                strErrorLog += " Line: ";
                strErrorLog += ex.Source;
                m_error = DeviceErrorFlag.ERROR_WRITING;
                UploadRet = false;
                m_bUploadCompleted = true;
            }
        }

        /// <summary>
        /// Closes a block. The summed checksum is cut to its low 13 bits (0–8191), written as at
        /// least four digits after "EOB", and the record is padded to the packet size. A masked sum
        /// of 37, for example, gives "EOB0037". WriteLine applies the writer's CR LF ending.
        /// </summary>
        private void WriteEOB(StreamWriter sw, long dwBlockChecksum)
        {
            string csBuffer;
            long dwBlockCheckSum = dwBlockChecksum & CPacketCheckSum.LOW_13_BIT;

            csBuffer = "EOB" + dwBlockCheckSum.ToString("0000");
            csBuffer = csBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);

            sw.WriteLine(csBuffer);
        }

        #region Write-Flaw-FTP-file functions
        /// <summary>
        /// Writes a 38DLP boiler survey file. The inputs are checked first, and the first failure
        /// shows a message and returns false before the file is created. The output is an STX line,
        /// then the TXI, FILE_HEADER, IDI_BOILER and NOTE_TABLE blocks, each closed by an EOB
        /// checksum of its records, then an ETX line. Each record is padded to
        /// CPacketCheckSum.PACKET_SIZE. The increment types map to fixed codes, and if they map to
        /// the same code the file is closed part-written and false is returned.
        /// </summary>
        public bool CreateSurveyBoilerFTPFile(
            string strFileName,
            string strSurveyName,
            string StrStartTube,
            string strEndTube,
            string[] CustomPoints,
            string[] CustomElevations,
            int iIncFirstBy,
            int iIncSecondBy,
            int iPatternType)
        {
            int iCustomPoints, iElevationPoints;

            // Null arrays throw here, before any check runs.
            iCustomPoints = CustomPoints.Length;
            iElevationPoints = CustomElevations.Length;

            if (m_deviceType != DeviceType.device_38dlp_rs232 &&
                m_deviceType != DeviceType.device_38dlp)
            {
                MessageBox.Show("This function does not have support for this Gage.");
                return false;
            }

            // Field limits keep each value within the fixed-width space it has after its record
            // prefix.
            if (strSurveyName.Length > 32)
            {
                MessageBox.Show("Survey Filename Length cannot greater than 32.");
                return false;
            }
            if (StrStartTube.Length > 20)
            {
                MessageBox.Show("Start Tube Length cannot greater than 20.");
                return false;
            }
            if (strEndTube.Length > 20)
            {
                MessageBox.Show("Start Tube Length cannot greater than 20.");
                return false;
            }
            // Counts are written left-aligned in 3 characters in the EI0 record, so at most 999
            // fit. A fourth digit would shift every later field.
            if (iCustomPoints >= 1000)
            {
                MessageBox.Show("Number of Custom Points cannot greater than 1000.");
                return false;
            }
            if (iElevationPoints >= 1000)
            {
                MessageBox.Show("Number of Elebations cannot greater than 1000.");
                return false;
            }
            // This compares the raw values. The codes they map to are compared again after mapping
            // further down.
            if (iIncFirstBy == iIncSecondBy)
            {
                MessageBox.Show("Increment 1st By cannot equal to Increment End By.");
                return false;
            }
            for (int i = 0; i < iCustomPoints; i++)
            {
                if (CustomPoints[i].Length > 20)
                {
                    MessageBox.Show("Custom ID Length cannot greater than 20.");
                    return false;
                }
            }
            for (int i = 0; i < iElevationPoints; i++)
            {
                if (CustomElevations[i].Length > 20)
                {
                    MessageBox.Show("Elevation ID Length cannot greater than 20.");
                    return false;
                }
            }

            char ETX = CPacketCheckSum.ETX;

            long dwCheckSum = 0;
            string strBuffer = "";

            // StreamWriter(path) creates the file or overwrites one that exists.
            StreamWriter sw = new StreamWriter(strFileName);
            // Records end in CR LF on every platform, as the gauge reads them.
            sw.NewLine = "\r\n";

            /////////////////////////////////////////////////////////////////////

            strBuffer = CPacketCheckSum.STX.ToString() + "\r\n";
            // The STX line lies outside any block and is not part of any checksum.
            sw.Write(strBuffer);
            

            /////////////////////////////////////////////////////////////////////

            dwCheckSum = 0;
            // The TXI block has only its header record. Its checksum is taken over the padded text
            // with CR LF included, and Write is used because the line ending is already in the
            // text.
            strBuffer = "SOBTXI"; strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE) + "\r\n";
            dwCheckSum = CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.Write(strBuffer);
            WriteEOB(sw, dwCheckSum);

            /////////////////////////////////////////////////////////////////////

            dwCheckSum = 0;
            // In the FILE_HEADER block, each record's checksum is added to the block sum and then
            // the record is written. FDE, FIN and FLO carry no value.
            strBuffer = "SOBFILE_HEADER";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

	        strBuffer = "FNA";
	        // The survey name is stored upper-cased and can be up to 32 characters after "FNA".
	        strBuffer += strSurveyName.ToUpper();
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "FTY";
	        // "BOILER" fills a 20-character field and "38DLP " a 6-character field, so the fields
	        // after them start at fixed columns.
	        strBuffer += "BOILER              ";
	        strBuffer += "THK";
	        strBuffer += "38DLP ";
	        strBuffer += "0";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "FDE";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "FIN";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "FLO";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "FDP";
	        strBuffer += "OFF";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            WriteEOB(sw, dwCheckSum);

            /////////////////////////////////////////////////////////////////////

            dwCheckSum = 0;
            // Padding to 35 before appending places "05" in zero-based columns 35–36 of the block
            // header.
            strBuffer = "SOBIDI_BOILER";
            strBuffer = strBuffer.PadRight(35);
            strBuffer += "05";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            // The CO, RO and PO start/end records are written empty.
            strBuffer = "CO1";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "CO2";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "RO1";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "RO2";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "PO1";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "PO2";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            // The start and end tube IDs follow their prefixes, and each is limited to 20
            // characters by the checks above.
            strBuffer = "TU1";
            strBuffer += StrStartTube;
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            strBuffer = "TU2";
            strBuffer += strEndTube;
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            string strIncFirstBy, strIncSecondBy, strPatternType;
            strIncFirstBy = "TUB";
            // The first increment type becomes a 3-character code. Values that are not in the enum
            // keep the default "TUB", and "PT" is padded to "PT ".
            switch ((DATASET_INCREMENTS_TYPE)iIncFirstBy)
            {
                case DATASET_INCREMENTS_TYPE.CustomPoint:
                    strIncFirstBy = "PT";
                    break;
                case DATASET_INCREMENTS_TYPE.Elevation:
                    strIncFirstBy = "ELE";
                    break;
                case DATASET_INCREMENTS_TYPE.Tube:
                    strIncFirstBy = "TUB";
                    break;
                default:
                    break;
            }
            strIncFirstBy = strIncFirstBy.PadRight(3);

            // The second increment defaults to "PT" when the value is not a known type.
            strIncSecondBy = "PT";
            switch ((DATASET_INCREMENTS_TYPE)iIncSecondBy)
            {
                case DATASET_INCREMENTS_TYPE.CustomPoint:
                    strIncSecondBy = "PT";
                    break;
                case DATASET_INCREMENTS_TYPE.Elevation:
                    strIncSecondBy = "ELE";
                    break;
                case DATASET_INCREMENTS_TYPE.Tube:
                    strIncSecondBy = "TUB";
                    break;
                default:
                    break;
            }
            strIncSecondBy = strIncSecondBy.PadRight(3);

            // Two different inputs can map to the same code. For example, an unknown first value
            // becomes "TUB" and clashes with a second value of Tube. The blocks written so far
            // stay in the closed file.
            if (strIncSecondBy == strIncFirstBy)
            {
                MessageBox.Show("Increment 1st By cannot equal to Increment End By.");
                sw.Close();
                return false;
            }

            // A pattern type that is not in the enum leaves six blanks in its field.
            strPatternType = "";
            switch ((DATASET_PATTERN_TYPE)iPatternType)
            {
                case DATASET_PATTERN_TYPE.STANDARD:
                    strPatternType = "SS";
                    break;
                case DATASET_PATTERN_TYPE.ZIGZAG:
                    strPatternType = "SZ";
                    break;
                default:
                    break;
            }
            strPatternType = strPatternType.PadRight(6);

            string strCustomPoints, strElevationPoints;
            // A count of 7, for example, is written as "7  ".
            strCustomPoints = iCustomPoints.ToString().PadRight(3);
            strElevationPoints = iElevationPoints.ToString().PadRight(3);

            // The EI0 layout is counts(3)+(3), increment codes(3)+(3), pattern(6), then axial
            // point and direction(3 each). For 7 points, 12 elevations, Tube then CustomPoint and
            // STANDARD, the record is "EI07  12 TUBPT SS    1  1  ".
            strBuffer = "EI0";
            strBuffer += strCustomPoints;
            strBuffer += strElevationPoints;
            strBuffer += strIncFirstBy;
            strBuffer += strIncSecondBy;
            strBuffer += strPatternType;
            strBuffer += "1  "; //axial point
            strBuffer += "1  "; //axial dir
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            // One CPO record is written for each custom point in array order, then one EPO record
            // for each elevation. All of them count toward the IDI_BOILER checksum.
            for (int i = 0; i < iCustomPoints; i++)
            {

                strBuffer = "CPO";
                strBuffer += CustomPoints[i];
                strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
                dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
                sw.WriteLine(strBuffer);
            }

            for (int i = 0; i < iElevationPoints; i++)
            {
                strBuffer = "EPO";
                strBuffer += CustomElevations[i];
                strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
                dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
                sw.WriteLine(strBuffer);
            }

            WriteEOB(sw, dwCheckSum);


            /////////////////////////////////////////////////////////////////////

            dwCheckSum = 0;
            // The NOTE_TABLE block holds only its header record.
            strBuffer = "SOB";
            strBuffer += "NOTE_TABLE";
            strBuffer = strBuffer.PadRight(CPacketCheckSum.PACKET_SIZE);
            dwCheckSum += CPacketCheckSum.CalcPacketCheckSum(strBuffer);
            sw.WriteLine(strBuffer);

            WriteEOB(sw, dwCheckSum);


            // The ETX line closes the file and is outside every checksum.
            strBuffer = ETX.ToString();
            sw.WriteLine(strBuffer);

            sw.Flush();
            sw.Close();

            return true;
        }
        #endregion

        /// <summary>
        /// Only Windows CE flaw detectors are handled: the hashtable is sent as HEADERSWRITE. The
        /// splash-screen field parameter is then refreshed whatever the send returned. Other
        /// devices get false and nothing is sent.
        /// </summary>
        public bool WriteReportHeaders(Hashtable htUpload)
        {
            bool baRetValue = false;

            if (DeviceProperty.IsWindowsCeFlawDetector(m_deviceType))
            {
                Hashtable htDownload = new Hashtable();

                baRetValue = deviceCommPointer.Send("HEADERSWRITE", htUpload);

                deviceCommPointer.Update("param_SplashScreenField1");

            }
            return baRetValue;
        }

        /// <summary>
        /// For a Windows CE unit the hashtable is sent as SPLASHWRITE and a parameter refresh
        /// follows. For a compact unit, the string stored under the device type's name is sent as
        /// "OWNERINFOWRITE=…". After 100 ms the reply is read and sent back with "OK" as the end
        /// record, and the result is true whatever the reply. Other devices return false.
        /// </summary>
        public bool WriteSplashScreen(Hashtable htUpload)
        {
            bool baRetValue = false;

            if (IsWindowsCeFlawDetector)
            {
                Hashtable htDownload = new Hashtable();

                baRetValue = deviceCommPointer.Send("SPLASHWRITE", htUpload);

                deviceCommPointer.Update("param_SplashScreenField1");

            }
            else if (IsCompactFlawDetector)
            {
                // A missing key yields null, and concatenating null gives just "OWNERINFOWRITE=".
                string strData = (string)htUpload[m_deviceType.ToString()];

                deviceCommPointer.CmdTerminator = "";
                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                deviceCommPointer.Send("OWNERINFOWRITE=" + strData);
                System.Threading.Thread.Sleep(100);
                strData = deviceCommPointer.RxBuffer();
                System.Threading.Thread.Sleep(50);
                deviceCommPointer.m_strEndRec = "OK";
                deviceCommPointer.Send(strData);
                baRetValue = true;
            }

            return baRetValue;
        }

        /// <summary>
        /// The string overload serves Epoch 4 units only. Other families return false.
        /// </summary>
        public bool WriteDGSProbeLibrary(string strData)
        {
            bool baRetValue = false;
            if (IsEpoch4FlawDetector)
            {
                baRetValue = WriteEPDGSProbeLibrary(strData);
            }
            return baRetValue;
        }

        /// <summary>
        /// The hashtable overload serves Windows CE units only. Other families return false.
        /// </summary>
        public bool WriteDGSProbeLibrary(Hashtable ht)
        {
            bool baRetValue = false;
            if (IsWindowsCeFlawDetector)
            {
                baRetValue = WriteXTDGSProbeLibrary(ht);
            }

            return baRetValue;
        }


        /// <summary>
        /// The result comes from WriteXTDGSProbe. The probe list parameter is refreshed afterwards
        /// whatever that result.
        /// </summary>
        public bool WriteDGSProbe(Hashtable ht)
        {
            bool baRetValue = false;
            if (IsWindowsCeFlawDetector)
            {
                baRetValue = WriteXTDGSProbe(ht);
                deviceCommPointer.Update("param_ProbeList");
            }
            return baRetValue;
        }

        private bool WriteXTDGSProbe(Hashtable ht)
        {
            return true;
        }

        /// <summary>
        /// Sends the library as DGSPROBELIBRARY. On failure, m_error is set. On success, the probe
        /// list is refreshed. Either way, the outcome is published through UploadRet and a
        /// completed flag.
        /// </summary>
        private bool WriteXTDGSProbeLibrary(Hashtable htData)
        {
            bool baRetValue = deviceCommPointer.Send("DGSPROBELIBRARY", htData);
            if (!baRetValue)
                m_error = DeviceErrorFlag.ERROR_WRITING;
            else
                deviceCommPointer.Update("param_ProbeList");

            UploadRet = baRetValue;
            m_bUploadCompleted = true;
            return baRetValue;
        }

        /// <summary>
        /// Streams a text library to an Epoch 4 unit line by line after a "PE " command. Lines
        /// starting with "UNIT" are skipped, and each line sent is followed by a 10 ms pause. An
        /// "OK" line padded to 87 characters is appended as the last line. The result is true only
        /// when the buffered reply contains "OK". If the port is closed, nothing is sent and false
        /// is returned.
        /// </summary>
        private bool WriteEPDGSProbeLibrary(string strData)
        {
            bool baRetValue = false;
            string strEndRec = "OK";

            string strExpectData = "OK";
            strExpectData = strExpectData.PadRight(87);
            strExpectData += "\r\n";
            strData += strExpectData;
            // Removing the final CR LF keeps Split from producing an empty last entry. For
            // example, "A\r\nB\r\n" plus the OK line splits into A, B and the OK line.
            int i = strData.LastIndexOf("\r\n");
            if (i == (strData.Length - 2))
                strData = strData.Substring(0, strData.Length - 2);

            Regex regex = new Regex("\r\n");
            string[] aStr = regex.Split(strData);

            // The caller's timeout is saved before it is set to 200, and restored after the reply
            // is read. When the port is closed, no restore happens.
            int iOldTimeOut = deviceCommPointer.TimeOut;
            // The 200 set here is replaced by 50 once the port is found open.
            deviceCommPointer.TimeOut = 200;
            if (deviceCommPointer.IsOpen)
            {
                deviceCommPointer.TimeOut = 50;

                deviceCommPointer.RxDataUpdate("");
                deviceCommPointer.Clear();
                deviceCommPointer.Send("PE ");
                System.Threading.Thread.Sleep(100);

                bool bFlag = true;
                foreach (string str in aStr)
                {
                    if (!str.StartsWith("UNIT"))
                    {
                        deviceCommPointer.Send(str);
                        System.Threading.Thread.Sleep(10);
                    }

                }

                if (bFlag)
                {
                    // The reply is read until the "OK" end record, and it must contain "OK" for
                    // success.
                    deviceCommPointer.m_strEndRec = strEndRec;
                    strData = deviceCommPointer.RxBuffer();

                    baRetValue = (strData.IndexOf("OK") > -1);
                    string strStatus = deviceCommPointer.GetStatus();

                    deviceCommPointer.TimeOut = iOldTimeOut;
                }

            }
            return baRetValue;
        }


        /// <summary>
        /// Routes by device family, checked in this order with the first match winning. Epoch 4
        /// sends the "EP" string under the "EP " command. Windows CE sends the hashtable and
        /// refreshes the selection parameter. Compact units send the same string after
        /// "EDITPARWRITE=". Other devices return false.
        /// </summary>
        public bool WriteEditableParameter(Hashtable htData)
        {
            bool baRetValue = false;
            if (IsEpoch4FlawDetector)
            {
                baRetValue = WriteEPEditableParameter("EP ", (string)htData["EP"]);
            }
            else if (IsWindowsCeFlawDetector)
            {
                baRetValue = WriteXTEditableParameter(htData);
                deviceCommPointer.Update("param_EditparaSelection1");
            }
            else if (IsCompactFlawDetector)
            {
                baRetValue = WriteEPEditableParameter("EDITPARWRITE=", (string)htData["EP"]);
            }

            return baRetValue;
        }

        /// <summary>
        /// The outcome of the hashtable send is published through UploadRet and m_bUploadCompleted.
        /// </summary>
        private bool WriteXTEditableParameter(Hashtable htData)
        {
            bool baRetValue = deviceCommPointer.Send("EP", htData);
            UploadRet = baRetValue;
            m_bUploadCompleted = true;
            return baRetValue;
        }

        /// <summary>
        /// Sends an editable-parameter string and treats a reply containing "OK" as success.
        /// Compact units get the command and data as one message, with an empty terminator. Other
        /// units get the command first and then each line of the data, 50 ms apart, followed by an
        /// appended "OK" line padded to 45 characters. The saved timeout is restored on every path.
        /// If the port is closed, only the final buffer read decides the result.
        /// </summary>
        private bool WriteEPEditableParameter(string strCmd, string strData)
        {
            bool baRetValue = false;
            string strEndRec = "OK";
            int iOldTimeOut = deviceCommPointer.TimeOut;
            deviceCommPointer.TimeOut = 200;
            string strCmdTerminator = deviceCommPointer.CmdTerminator;

            Regex regex = new Regex("\r\n");

            if (deviceCommPointer.IsOpen)
            {
                if (IsCompactFlawDetector)
                {
                    deviceCommPointer.CmdTerminator = "";
                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    deviceCommPointer.Send(strCmd + strData);
                    System.Threading.Thread.Sleep(100);
                    strData = deviceCommPointer.RxBuffer();
                    System.Threading.Thread.Sleep(50);
                    deviceCommPointer.m_strEndRec = strEndRec;
                }
                else
                {
                    string strExpectData = "OK";
                    strExpectData = strExpectData.PadRight(45);
                    strExpectData += "\r\n";
                    strData += strExpectData;
                    // Removing the final CR LF keeps Split from producing an empty last entry.
                    int i = strData.LastIndexOf("\r\n");
                    if (i == (strData.Length - 2))
                        strData = strData.Substring(0, strData.Length - 2);

                    string[] aStr = regex.Split(strData);

                    deviceCommPointer.RxDataUpdate("");
                    deviceCommPointer.Clear();
                    deviceCommPointer.Send(strCmd);
                    System.Threading.Thread.Sleep(100);
                    // The reply to the command alone is read here. This text is replaced by the
                    // read after the block, so only that later reply decides the result.
                    strData = deviceCommPointer.RxBuffer();

                    foreach (string str in aStr)
                    {
                        deviceCommPointer.Send(str);
                        System.Threading.Thread.Sleep(50);
                    }
                    System.Threading.Thread.Sleep(50);
                    deviceCommPointer.m_strEndRec = strEndRec;
                }

            }
            // The final read runs whether or not the port was open.
            strData = deviceCommPointer.RxBuffer();
            baRetValue = (strData.IndexOf("OK") >= 0);

            deviceCommPointer.TimeOut = iOldTimeOut;

            return baRetValue;
        }

        /// <summary>
        /// Windows CE units only: the hashtable is sent as MEASSCHEMES, the scheme parameter is
        /// refreshed, and the outcome is published. Other devices return false.
        /// </summary>
        public bool WriteMeasurementSchemes(Hashtable htData)
        {
            bool baRetValue = false;
            if (IsWindowsCeFlawDetector)
            {
                baRetValue = deviceCommPointer.Send("MEASSCHEMES", htData);
                deviceCommPointer.Update("param_MeasurementScheme");
                UploadRet = baRetValue;
                m_bUploadCompleted = true;
            }
            return baRetValue;
        }

        /// <summary>
        /// Builds raw monitor frames from a 4-character command and a hex address; a command of any
        /// other length sends nothing and returns false. READ sends just the 8-byte header. DUMP
        /// adds a 2-byte big-endian length. WRIT sends space-separated hex words, 2 big-endian
        /// bytes each, in frames of at most 252 bytes (122 words). The value returned is the result
        /// of the last SendByte call.
        /// </summary>
        private bool WriteMonitorCommandMG2(string strComm, string strAddr, string strLen, string strData)
        {
            int nStrLen;
            long i, buffer_length, left;
            int BytesRead = strData.Length;
            int MAXIMUM_BUFFER = 252;
            int hardware_move = 4;
            int address, nAddress;
            int k;
            bool baRetValue = false;
            byte[] upload_data = new byte[MAXIMUM_BUFFER];
            byte[] array = new byte[MAXIMUM_BUFFER - 8];
            char[] upload_data_char = new char[strComm.Length + 1];
            char[] upload_data_char2 = new char[BytesRead];

            if (strComm.Length == 4)
            {
                deviceCommPointer.Clear();
                deviceCommPointer.CmdTerminator = "";
                upload_data_char = strComm.ToCharArray();
                upload_data[0] = (byte)upload_data_char[0];  //R
                upload_data[1] = (byte)upload_data_char[1];  //E
                upload_data[2] = (byte)upload_data_char[2];  //A
                upload_data[3] = (byte)upload_data_char[3];  //D 
                // The address is parsed as hex, so "1A00" gives 0x1A00. Non-hex text throws
                // FormatException, which is not caught here.
                address = int.Parse(strAddr, System.Globalization.NumberStyles.HexNumber);
                upload_data[4] = (byte)((address >> 24) & 0xff); //HI HI
                upload_data[5] = (byte)((address >> 16) & 0xff); //LO HI
                upload_data[6] = (byte)((address >> 8) & 0xff); //HI LO
                upload_data[7] = (byte)((address) & 0xff);  //LO LO

                switch (strComm)
                {
                    case "READ":
                        baRetValue = deviceCommPointer.SendByte(upload_data, 8);
                        break;

                    case "DUMP":
                        // Only the low 16 bits of the hex length are sent.
                        i = long.Parse(strLen, System.Globalization.NumberStyles.HexNumber);
                        upload_data[8] = (byte)((i >> 8) & 0xff); //LO LO
                        upload_data[9] = (byte)((i) & 0xff);  //LO HI
                        baRetValue = deviceCommPointer.SendByte(upload_data, 10);
                        break;

                    case "WRIT":
                        Regex regex = new Regex(" ");
                        // Splitting on single spaces means that two spaces in a row give an empty
                        // entry, and int.Parse throws on it.
                        string[] aStr = regex.Split(strData);
                        nStrLen = aStr.Length;

                        i = aStr.Length * 2;

                        if (i <= (MAXIMUM_BUFFER - 8))
                        {
                            BytesRead = (int)i;
                            // A frame whose total length is a multiple of 64 bytes is not sent
                            // whole. Its last 4 bytes (two words) go in a separate 12-byte frame
                            // at the address that follows. For example, 28 words make 56+8=64
                            // bytes, so 26 words go in a 60-byte frame and 2 words go at
                            // address+26.
                            if (((BytesRead + 8) % 64) != 0)
                            {
                                for (int j = 0, k1 = 0; k1 < BytesRead; k1 += 2, j++)
                                {
                                    // Each entry keeps only its low 16 bits, high byte first.
                                    k = int.Parse(aStr[j], System.Globalization.NumberStyles.HexNumber);
                                    array[k1] = (byte)((k >> 8) & 0xff);  //LO LO
                                    array[k1 + 1] = (byte)((k) & 0xff);  //LO HI
                                }
                                array.CopyTo(upload_data, 8);
                                baRetValue = deviceCommPointer.SendByte(upload_data, BytesRead + 8);
                            }
                            else //make it more 4 bytes
                            {
                                int j = 0;
                                for (int k1 = 0; k1 < (BytesRead - hardware_move); k1 += 2, j++)
                                {
                                    k = int.Parse(aStr[j], System.Globalization.NumberStyles.HexNumber);
                                    array[k1] = (byte)((k >> 8) & 0xff);  //LO LO
                                    array[k1 + 1] = (byte)((k) & 0xff);  //LO HI
                                }

                                array.CopyTo(upload_data, 8);
                                baRetValue = deviceCommPointer.SendByte(upload_data, BytesRead - hardware_move + 8);

                                // The tail frame's address skips the words already sent in this
                                // frame.
                                nAddress = address + ((BytesRead - hardware_move) / 2);

                                upload_data[4] = (byte)((nAddress >> 24) & 0xff); //HI HI
                                upload_data[5] = (byte)((nAddress >> 16) & 0xff); //LO HI
                                upload_data[6] = (byte)((nAddress >> 8) & 0xff); //HI LO
                                upload_data[7] = (byte)((nAddress) & 0xff);  //LO LO

                                for (int k1 = 0; k1 < hardware_move; k1 += 2, j++)
                                {
                                    k = int.Parse(aStr[j], System.Globalization.NumberStyles.HexNumber);
                                    array[k1] = (byte)((k >> 8) & 0xff);  //LO LO
                                    array[k1 + 1] = (byte)((k) & 0xff);  //LO HI
                                }
                                array.CopyTo(upload_data, 8);
                                baRetValue = deviceCommPointer.SendByte(upload_data, hardware_move + 8);

                            }
                        }
                        else
                        {
                            int j = 0;
                            // Data longer than one frame goes out in chunks of up to 244 bytes.
                            // Each chunk gets the same multiple-of-64 split check, and j keeps
                            // counting through aStr across chunks. For example, 150 words go as a
                            // 252-byte frame, then 56 bytes that are split into 26 words and 2
                            // words.
                            for (buffer_length = 0, left = i; buffer_length < i; )
                            {
                                if (left >= (MAXIMUM_BUFFER - 8))
                                    BytesRead = (MAXIMUM_BUFFER - 8);
                                else
                                    BytesRead = (int)left;

                                if (((BytesRead + 8) % 64) != 0)
                                {
                                    for (int k1 = 0; k1 < BytesRead; k1 += 2, j++)
                                    {
                                        k = int.Parse(aStr[j], System.Globalization.NumberStyles.HexNumber);
                                        array[k1] = (byte)((k >> 8) & 0xff);  //LO LO
                                        array[k1 + 1] = (byte)((k) & 0xff);  //LO HI
                                    }

                                    array.CopyTo(upload_data, 8);
                                    baRetValue = deviceCommPointer.SendByte(upload_data, BytesRead + 8);
                                }
                                else //make it more 4 bytes
                                {
                                    for (int k1 = 0; k1 < (BytesRead - hardware_move); k1 += 2, j++)
                                    {
                                        k = int.Parse(aStr[j], System.Globalization.NumberStyles.HexNumber);
                                        array[k1] = (byte)((k >> 8) & 0xff);  //LO LO
                                        array[k1 + 1] = (byte)((k) & 0xff);  //LO HI
                                    }

                                    array.CopyTo(upload_data, 8);
                                    baRetValue = deviceCommPointer.SendByte(upload_data, BytesRead - hardware_move + 8);

                                    nAddress = address + ((BytesRead - hardware_move) / 2);

                                    upload_data[4] = (byte)((nAddress >> 24) & 0xff); //HI HI
                                    upload_data[5] = (byte)((nAddress >> 16) & 0xff); //LO HI
                                    upload_data[6] = (byte)((nAddress >> 8) & 0xff); //HI LO
                                    upload_data[7] = (byte)((nAddress) & 0xff);  //LO LO

                                    for (int k1 = 0; k1 < hardware_move; k1 += 2, j++)
                                    {
                                        k = int.Parse(aStr[j], System.Globalization.NumberStyles.HexNumber);
                                        array[k1] = (byte)((k >> 8) & 0xff);  //LO LO
                                        array[k1 + 1] = (byte)((k) & 0xff);  //LO HI
                                    }
                                    array.CopyTo(upload_data, 8);
                                    baRetValue = deviceCommPointer.SendByte(upload_data, hardware_move + 8);

                                }

                                buffer_length = buffer_length + BytesRead;
                                left = left - BytesRead;
                                // After each chunk the base address moves on by its word count,
                                // split or not. Because of this, the next header follows on from
                                // the last word written.
                                address = address + (BytesRead / 2);

                                upload_data[4] = (byte)((address >> 24) & 0xff); //HI HI
                                upload_data[5] = (byte)((address >> 16) & 0xff); //LO HI
                                upload_data[6] = (byte)((address >> 8) & 0xff); //HI LO
                                upload_data[7] = (byte)((address) & 0xff);  //LO LO
                            }

                        }

                        break;

                    default:
                        break;
                }
            }


            return baRetValue;
        }


    }
}
