/*
 * Sends commands, files and monitor commands to the connected instrument and reads its replies,
 * choosing the wire format and read method from m_deviceType. All traffic goes through
 * deviceCommPointer, and many methods set its CmdTerminator or m_strEndRec before a send or read;
 * those values stay set for later calls that don't set their own. The upload starters store the
 * file name and flags in shared fields, clear m_bUploadCompleted and start a thread on a writer
 * method; UploadFile is one such writer, and it ends by storing UploadRet and then setting
 * m_bUploadCompleted. Read helpers return "Failed", an empty string, a two-byte array or null when
 * nothing arrives or the device type isn't handled, so callers must check for these.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections;
using System.Linq;
using Ext = System.Data;
using System.Threading;
using LormeFen;
using Microsoft.Win32;
using Primeworks.DesktopSqlCe;
using Hardware;
using CEAdapter;

using ObtaLio;

using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;
using System.Windows.Forms;
using System.Configuration.Install;
            
namespace Hardware
{
    public partial class Device : Device_Interface
    {
		#region " Multi Thread"
		/// <summary>
		/// Thread body for an upload of m_strUploadFile: checks that the file exists and the device
		/// has room, hands the open file to the writer that matches the device type, and reports
		/// through UploadRet and m_bUploadCompleted instead of a return value.
		/// </summary>
		public void UploadFile()
		{
			// Stays false when the file is missing, memory is short, or the device type matches
			// none of the branches below.
			bool bRet = false;
			int nSizeBuff = 0;
			// Retry count passed only to WriteEpochFile; other writers don't use it.
			int nCountForRetry = 10;
			
			FileInfo fi = new FileInfo(m_strUploadFile);
  		
  			if( fi.Exists )
				{
						
				// Only Epoch 4 units are asked for free memory. Every other type gets its own file
				// size here, so the memory test below passes for them.
				if( IsEpoch4FlawDetector )
				{
					// Instruments that report "VER C" get 101 retries instead of 10.
					if( ValidateVersion("VER C") )
						nCountForRetry = 101;
						
					// The argument is true when the link is USB.
					nSizeBuff = ReadEpochAvailableMem( (m_eCommType == MellaRa.DeviceCommType.USB) );
				}
				else
					nSizeBuff = (int)m_nFileSize;
				
        			  // Records the file's length on disk; the memory test compares against
        			  // m_nFileSize, not this value.
        			  m_nUploadFileLength = fi.Length;
          				  
            		//if enough memory
            		if( nSizeBuff >= m_nFileSize )
            		{
            			// One stream is shared by whichever writer runs; text writers wrap it in a
            			// StreamReader and binary ones in this BinaryReader.
            			FileStream fs = new FileStream(m_strUploadFile,FileMode.Open,FileAccess.Read);
            		BinaryReader br = new BinaryReader(fs);
            		
            		// Epoch 4 family: binary upload of file number m_nUploadFileNum.
            		if( m_deviceType == MellaRa.DeviceType.device_epoch4 ||
							m_deviceType == MellaRa.DeviceType.device_epoch4plus ||
							m_deviceType == MellaRa.DeviceType.device_epochlt ||
							m_deviceType == MellaRa.DeviceType.device_epoch4b )
					{
						// Passes the file name without its directory, with two zero arguments,
						// before the write starts.
						ObtaLio.DelegateManager.InvokeExplorer(Path.GetFileName( m_strUploadFile ), 0, 0);
						
						bRet = WriteEpochFile( br, 
												(m_eCommType == MellaRa.DeviceCommType.USB),
												nCountForRetry,
												m_nUploadFileNum );
					}
					else if( m_deviceType == MellaRa.DeviceType.device_epochltcolor
						|| m_deviceType == MellaRa.DeviceType.device_epoch600
						|| m_deviceType == MellaRa.DeviceType.device_epoch650
						|| m_deviceType == MellaRa.DeviceType.device_epoch6lt)
					{
						// Compact flaw detectors get the file as text.
						StreamReader sr = new StreamReader(fs);
						bRet = WriteCompactFlawDetectorFile(sr, false);
						// Closing the StreamReader also closes fs, so the fs.Close below then acts
						// on an already closed stream, which FileStream allows.
						sr.Close();
					}
					else if( m_deviceType == MellaRa.DeviceType.device_36dlp ||
							m_deviceType == MellaRa.DeviceType.device_37dlp ||
							m_deviceType == MellaRa.DeviceType.device_mg2 ||
							m_deviceType == MellaRa.DeviceType.device_38dlp ||
							m_deviceType == MellaRa.DeviceType.device_45mg  ||
							m_deviceType == MellaRa.DeviceType.device_27mg  ||
							m_deviceType == MellaRa.DeviceType.device_35 ||
							m_deviceType == MellaRa.DeviceType.device_35dl  ||
							m_deviceType == MellaRa.DeviceType.device_35dlhp  ||
							m_deviceType == MellaRa.DeviceType.device_25p   ||
							m_deviceType == MellaRa.DeviceType.device_25dlp ||
							m_deviceType == MellaRa.DeviceType.device_25hpdlp ||
							m_deviceType == MellaRa.DeviceType.device_25mmdlp ||
							m_deviceType == MellaRa.DeviceType.device_25mxdlp ||
							m_deviceType == MellaRa.DeviceType.device_8500 ||
							m_deviceType == MellaRa.DeviceType.device_38dlp_rs232)
					{
						// Thickness gauges on the standard link get the text writer.
						StreamReader sr = new StreamReader(fs);
						bRet = WriteThkFile(sr, false);
						sr.Close();
					}
					else if( m_deviceType == MellaRa.DeviceType.device_35dl_rs232 ||
							m_deviceType == MellaRa.DeviceType.device_35dlhp_rs232 )
					{
						// The RS-232 variants of the 35 DL models use their own text writer.
						StreamReader sr = new StreamReader( fs );
						bRet = WriteThkFileRS232( sr );
						sr.Close();
					}
            		
					fs.Close();
				}
				else
					m_error = DeviceErrorFlag.NOT_ENOUGH_MEM;
			}
			else
				m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
		
			// UploadRet is assigned before m_bUploadCompleted, and both are set on every path,
			// including a missing file or too little memory (those paths also set m_error).
			UploadRet = bRet;
			m_bUploadCompleted = true;
			// Short pause after signalling completion, before the thread ends.
			Thread.Sleep( 100 );
        }
		#endregion
		
		
		public void Clear()
		{
			deviceCommPointer.Clear();
		}
		
		/// <summary>
		/// Empties CmdTerminator so the bytes go out exactly as given; the empty terminator stays
		/// in place for later sends until another method sets one.
		/// </summary>
		public bool SendByte( byte[] bBuffer, int nSize )
		{
			deviceCommPointer.CmdTerminator = "";
			return (deviceCommPointer.SendByte( bBuffer, nSize ));
		}


        /// <summary>
        /// Only MG2 and 27MG units accept this. The state is trimmed and upper-cased, so " on "
        /// becomes "ON" and is sent as "INACTTIME=ON\r\n". Any other text, or any other device
        /// type, returns false without sending anything.
        /// </summary>
        public bool SetDeviceInactiveState(string strState)
        {
            bool bIsSendOK = false;

            switch (m_deviceType)
			{
				case MellaRa.DeviceType.device_mg2:
                case MellaRa.DeviceType.device_27mg:
                    {
                        strState = strState.ToUpper().Trim();

                        if (strState == "ON" || strState == "OFF")
                        {
                            string strSend = "INACTTIME=" + strState + "\r\n";
                            // For these types SingleSend reads until "OK" and returns the raw
                            // reply.
                            string strResponse = SingleSend(strSend);

                            // Success means "OK" appears anywhere in the reply.
                            bIsSendOK = (strResponse.IndexOf("OK") > -1);
                        }

                    }
                    break;
			}

            return bIsSendOK;
        }

        /// <summary>
        /// Queries the inactivity setting on MG2 and 27MG units and strips "OK" and CRLF from the
        /// reply; for example "ON\r\nOK" becomes "ON". Other device types get an empty string and
        /// nothing is sent.
        /// </summary>
        public string GetDeviceInactiveState()
        {
            string strCmdState = "";

            switch (m_deviceType)
			{
				case MellaRa.DeviceType.device_mg2:
                case MellaRa.DeviceType.device_27mg:
                    {
                        string strSend = "INACTTIME?\r\n";
                        strCmdState = SingleSend(strSend);

                        strCmdState = strCmdState.Replace("OK", "");
                        strCmdState = strCmdState.Replace("\r\n", "");
                    }
                    break;
			}

            return strCmdState;
        }
		
		/// <summary>
		/// Sends a command or data string to the flaw detector.
		/// </summary>
		/// <param name="strBuffer">Command or data string.</param>
		/// <returns>True if success or false if failed.</returns>
		public bool SendString( string strBuffer )
		{
			// Clear runs before the send. The terminator is emptied, so the caller must put any
			// line ending in strBuffer itself, as the INACTTIME commands above do.
			deviceCommPointer.Clear();			
			deviceCommPointer.CmdTerminator = "";
			return(deviceCommPointer.Send( strBuffer ));
		}
		
		/// <summary>
		/// Sends the default command "t" and returns its reply.
		/// </summary>
		public string SingleSend()
        {
            return SingleSend("t");
        }

        /// <summary>
        /// Sends one raw command and reads the reply in a way that depends on the device type.
        /// Epoch 4 family types return an empty string without sending.
        /// </summary>
        public string SingleSend(string strCmd)
        {
            string strResponce = "";
            switch (m_deviceType)
            {
				case MellaRa.DeviceType.device_epoch4:
				case MellaRa.DeviceType.device_epoch4plus:
				case MellaRa.DeviceType.device_epochlt:
				case MellaRa.DeviceType.device_epoch4b:
					break;

				case MellaRa.DeviceType.device_mg2:
                case MellaRa.DeviceType.device_38dlp:
                case MellaRa.DeviceType.device_45mg:
                case MellaRa.DeviceType.device_27mg:
                case MellaRa.DeviceType.device_25p:
                case MellaRa.DeviceType.device_25dlp:
                    {
                        // Retries is lowered to 2 only for this exchange and restored afterwards.
                        int nTempRetriesSetting = Retries;
                        Retries = 2;

                        SendString(strCmd);

                        Thread.Sleep(50);
                        // These units end replies with "OK", so the read stops there; the setting
                        // stays on deviceCommPointer after return.
                        deviceCommPointer.m_strEndRec = "OK";
                        // If nothing arrives, the reply is whatever RxBuffer returns, not "Failed"
                        // as with GetResponce.
                        strResponce = deviceCommPointer.RxBuffer();

                        Retries = nTempRetriesSetting;
                    }
                    break;

				default:
					{
						// All other types read up to CRLF through GetResponce, which turns an
						// empty reply into "Failed".
						SendString(strCmd);
						strResponce = GetResponce("\r\n");
					}
					break;
			}		
    		
            return strResponce;
        }

        /// <summary>
        /// Sends through SendCommand without clearing first, waits 500 ms and reads with the LTC
        /// reader. Returns an empty string if SendCommand fails and "Failed" if no reply arrives.
        /// </summary>
        public string GetResponseFromCommandLTC(string strCmd)
        {
            string strResponce = "";
            string strSent;
            if (SendCommand(strCmd, out strSent, false, false))
            {
                Thread.Sleep(500);
                strResponce = GetResponceLTC("\r\n");
            }

            return strResponce;
        }

        /// <summary>
        /// Clears, sends through SendCommand, then waits 500 ms and uses the LTC reader for the
        /// colour and 600/650/6LT models, or waits 1000 ms and uses GetResponce for everything
        /// else. An empty string means the send failed; "Failed" means nothing came back.
        /// </summary>
        public string GetResponseFromCommand(string strCmd)
        {
            string strResponce = "";
            string strSent;
            Clear();
            if (SendCommand(strCmd, out strSent, false, false))
            {
                switch (m_deviceType)
                {
                    case MellaRa.DeviceType.device_epochltcolor:
                    case MellaRa.DeviceType.device_epoch6lt:
                    case MellaRa.DeviceType.device_epoch600:
                    case MellaRa.DeviceType.device_epoch650:
                        Thread.Sleep(500);
                        strResponce = GetResponceLTC("\r\n");
                        break;
                    default:
                        Thread.Sleep(1000);
                        strResponce = GetResponce("\r\n");
                        break;
                }
            }
            return strResponce;
        }

        /// <summary>
        /// Same as the overload above, but the caller chooses the wait in milliseconds and
        /// GetResponce is used for every device type.
        /// </summary>
        public string GetResponseFromCommand(string strCmd, int iWait)
        {
            string strResponce = "";
            string strSent;
            Clear();
            if (SendCommand(strCmd, out strSent, false, false))
            {
                Thread.Sleep(iWait);
                strResponce = GetResponce("\r\n");
            }

            return strResponce;
        }

        /// <summary>
        /// Closes the port and waits for it to close, then opens it and polls until IsOpen is true.
        /// Returns the final IsOpen value, or false after an exception.
        /// </summary>
        public bool OpenDevice()
        {
            bool bRet = false;
            // The same count limits both polling loops. With a count of 3, each loop sleeps at
            // most three times: i_loop values 1, 2 and 3 pass the test and 4 > 3 breaks.
            int nWaitCount = CommOpenRetries();

            try
            {
                deviceCommPointer.ClosePort();

                int i_loop = 1;
                // Waits up to count × 100 ms for the close to take effect. If the port is still
                // open after that, the code goes on and opens it anyway.
                while (deviceCommPointer.IsOpen == true)
                {
                    if (i_loop++ > nWaitCount)
                        break;

                    Thread.Sleep(100);
                }

				// Receive mode is switched off before the port is opened.
				deviceCommPointer.ReceiveMode = false;
	            deviceCommPointer.OpenPort();

				i_loop = 1;
				// bRet takes the current IsOpen value on every check, so a successful open leaves
				// it true.
				while( (bRet=deviceCommPointer.IsOpen) != true )
				{
					if( i_loop++ > nWaitCount )
	                {
	                    // Only this timeout sets an error flag; the catch below returns false
	                    // without setting m_error.
	                    m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
	                    break;
	                }
	
	                Thread.Sleep(CommOpenWaitTime());
	            }		
			}
			catch( Exception e )
			{
				string strErr = "Error: ";
				strErr += e.Message;
				strErr += " Line: ";
				strErr += e.Source;
				bRet = false;
			}

            return bRet;
        }

        /// <summary>
        /// Sends the start-up keystrokes a data logger model expects: three "T" for the 25DL types,
        /// "r" and then three "T" for the 8000, and three "n" for the 26DL+. The 26XTDL and all
        /// other types send nothing.
        /// </summary>
        public void SendDataLogger()
		{
			ArrayList inits = new ArrayList();
			
			switch(m_deviceType)
			{
				case MellaRa.DeviceType.device_25dl:
				case MellaRa.DeviceType.device_25dlhp:
				case MellaRa.DeviceType.device_25dlrr:
					inits.Add("T");
					inits.Add("T");
					inits.Add("T");
					break;
				case MellaRa.DeviceType.device_8000:
					inits.Add("r");
					inits.Add("T");
					inits.Add("T");
					inits.Add("T");
					break;
				case MellaRa.DeviceType.device_26dlplus:
					inits.Add("n");
					inits.Add("n");
					inits.Add("n");
					break;
				case MellaRa.DeviceType.device_26xtdl:
					break;
		
			}
			
			// Nothing happens on a closed port. CmdTerminator isn't set here, so the keys go out
			// under whatever value an earlier call left.
			if( deviceCommPointer.IsOpen == true )
			{
				deviceCommPointer.RxDataUpdate("");
				deviceCommPointer.Clear();
				
				foreach(string cmd in inits)
				{
					deviceCommPointer.Send(cmd);
					// A 50 ms gap separates the keystrokes.
					Thread.Sleep(50);
				}
				
				// The 1 s pause runs even when the list is empty, provided the port is open.
				Thread.Sleep(1000);
			}
		}
		
		/// <summary>
		/// Saves thickness gage file from device to PC.
		/// </summary>
		/// <param name="devFile">Name of file on device.</param>
		/// <param name="strPath">Pathname and filename of where to save file on PC.</param>
		/// <returns>True if success.</returns>
		public bool SaveThicknessGageFile( string devFile, string strPath )
		{
			// The whole file is read from the device first; the PC file is written afterwards.
			string strData = ReadThicknessGageFile( devFile );
			
			if( strPath == "" )
			{
				// Without a path the file lands beside the process's current directory; for
				// example, device file "ABC" becomes "ABC.txt".
				strPath = devFile + ".txt";
			}
			
			// Any existing file is deleted first, so the save always replaces it.
			if( File.Exists( strPath ) == true )
				File.Delete( strPath );
			
			StreamWriter sw=new StreamWriter( strPath );
			sw.Write( strData );
			sw.Close();
				
			// Returns true on every path that doesn't throw; exceptions from the file calls reach
			// the caller.
			return true;
		}
		
		/// <summary>
		/// Stores the upload settings in shared fields and then starts WriteMG2File on a new
		/// thread, so the worker sees them. Returns true at once; the outcome comes later through
		/// m_bUploadCompleted.
		/// </summary>
		public bool SendMG2File( string fname, bool monFlag )
		{
			m_bUploadCompleted = false;
			m_strUploadFile = fname;
			m_bMonitorFlag = monFlag;			
			m_nUploadedLength = 0;			
			Thread WriteMG2FileThread = new Thread(new ThreadStart(WriteMG2File));
            WriteMG2FileThread.Start();

			return true;
		}
		
		/// <summary>
		/// Same pattern as SendMG2File, but it takes an integer monitor flag and starts
		/// Write38DLPFile.
		/// </summary>
		public bool Send38DLPFile( string fname, int iMonFlag )
		{
			m_bUploadCompleted = false;
			m_strUploadFile = fname;
			m_iMonitorFlag = iMonFlag;			
			m_nUploadedLength = 0;			
			Thread Write38DLPFileThread = new Thread(new ThreadStart(Write38DLPFile));
            Write38DLPFileThread.Start();

			return true;
		}
		
		/// <summary>
		/// Same pattern, starting WriteEPLTColorFile.
		/// </summary>
		public bool SendEPLTColorFile( string fname, int iMonFlag )
		{
			m_bUploadCompleted = false;
			m_strUploadFile = fname;
			m_iMonitorFlag = iMonFlag;			
			m_nUploadedLength = 0;			
			Thread Write38DLPFileThread = new Thread(new ThreadStart(WriteEPLTColorFile));
            Write38DLPFileThread.Start();

			return true;
		}
		
		/// <summary>
		/// Polls GetReceiveBuffer until the reply is not empty, then checks it for "LOAD". m_error
		/// is reset to NO_ERROR first and set to ERROR_WRITING when "LOAD" is missing.
		/// </summary>
		private bool WaitResponseMG2()
        {
            m_error = DeviceErrorFlag.NO_ERROR;

            bool bRet = true;
            // There is no sleep in this loop, so the "seconds" are ten immediate extra reads: the
            // post-decrement test passes for 10 down to 1 and stops at 0.
            int WAIT_SEC = 10;
            string strRes = GetReceiveBuffer();

            while (strRes == "" && (WAIT_SEC--) != 0)
            {
                strRes = GetReceiveBuffer();
            }
            if (strRes.IndexOf("LOAD") < 0)
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
                bRet = false;
            }
            return bRet;
        }

        private bool WaitResponseMG2Last()
        {
            m_error = DeviceErrorFlag.NO_ERROR;

            bool bRet = true;
            // Sleeps 1 s before each of up to 60 extra reads, so it waits at most about a minute
            // for the last block's reply.
            int WAIT_SEC = 60;
            string strRes = GetReceiveBuffer();

            while (strRes == "" && (WAIT_SEC--) != 0)
            {
                Thread.Sleep(1000);
                strRes = GetReceiveBuffer();
            }
            if (strRes.IndexOf("LOAD") < 0)
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
                bRet = false;
            }
            return bRet;
        }

        private bool WaitResponseEPLTColor()
        {
            m_error = DeviceErrorFlag.NO_ERROR;

            bool bRet = true;
            // Up to 999000 immediate reads with no sleep between them.
            long WAIT_SEC = 999000;

            string strRes = GetReceiveBuffer();

            while (strRes == "" && (WAIT_SEC--) != 0)
            {
                strRes = GetReceiveBuffer();
            }
            if (strRes.IndexOf("LOAD") < 0)
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
                bRet = false;
            }
            return bRet;
        }

        private bool WaitResponseEPLTColorLast()
        {
            m_error = DeviceErrorFlag.NO_ERROR;

            bool bRet = true;
            // Up to 80000 reads 100 ms apart, which is at most about 8000 seconds.
            long WAIT_SEC = 80000;

            string strRes = GetReceiveBuffer();

            while (strRes == "" && (WAIT_SEC--) != 0)
            {
                Thread.Sleep(100);
                strRes = GetReceiveBuffer();
            }
            if (strRes.IndexOf("LOAD") < 0)
            {
                m_error = DeviceErrorFlag.ERROR_WRITING;
                bRet = false;
            }
            return bRet;
        }
		
		/// <summary>
		/// Sends command data to the device in specified format.
		/// </summary>
		/// <param name="strCommand">Command to send.</param>
		/// <param name="strSent">Contains the command sent to the device.</param>
		/// <param name="bParse">Not used.</param>
		/// <param name="bMonitorCmd">if true command is in R byte W byte Format of MG2.</param>
		/// <returns>True if command was sent.</returns>
		public bool SendCommand( string strCommand, out string strSent, bool bParse, bool bMonitorCmd )
        {
            bool bRet = false;
            strSent = "";
			// Every call clears the shared completion flag, and this method never sets it back.
			m_bUploadCompleted = false;

            switch (m_deviceType)
            {
        			case MellaRa.DeviceType.device_epochltcolor:
					case MellaRa.DeviceType.device_epoch600:
					case MellaRa.DeviceType.device_epoch650:
					case MellaRa.DeviceType.device_epoch6lt:
					
					case MellaRa.DeviceType.device_36dlp:			// 36 DL+
					case MellaRa.DeviceType.device_37dlp:			// 37 DL+
					case MellaRa.DeviceType.device_mg2:				// 37 DL+, 38 DL+, 45MG++
					case MellaRa.DeviceType.device_38dlp:			// 38 DL+
					case MellaRa.DeviceType.device_45mg:			// 45MG
            	    case MellaRa.DeviceType.device_27mg:
					case MellaRa.DeviceType.device_35:					// 35 DL
					case MellaRa.DeviceType.device_35dl:					// 35 DL
					case MellaRa.DeviceType.device_35dlhp:				// 35 DL HP
					case MellaRa.DeviceType.device_25p:			// 25 DL PL
					case MellaRa.DeviceType.device_25dlp:		// 25 DL+
					case MellaRa.DeviceType.device_25hpdlp:
					case MellaRa.DeviceType.device_25mmdlp:
					case MellaRa.DeviceType.device_25mxdlp:
					case MellaRa.DeviceType.device_8500:
					case MellaRa.DeviceType.device_38dlp_rs232:
							// This group, compact flaw detectors included, gets CRLF as the
							// terminator, and it stays set after return.
							deviceCommPointer.CmdTerminator = "\r\n"; 			// MG2 requires Command Terminated by LF
							// Monitor commands are parsed and sent by SendMonitorCommands; strSent
							// still echoes the original text.
							if( bMonitorCmd )
							{
								strSent = strCommand;
								bRet = SendMonitorCommands( strCommand );
							}
							else
							{
								strSent = strCommand;
								string strCmd = strCommand.ToUpper();

                                // A COMMANDCHAR= command keeps its original case. Compact flaw
                                // detectors also get the text unchanged. Other gauges get the
                                // upper-cased copy, so "thk?" goes out as "THK?".
                                if (strCmd.IndexOf("COMMANDCHAR=") > -1)
                                    bRet = deviceCommPointer.Send(strCommand); //Used for changing the DL command char
                                else
                                    bRet = (IsCompactFlawDetector ? deviceCommPointer.Send(strCommand) : deviceCommPointer.Send(strCmd));
							}
					break;
				// The RS-232 35 DL variants send nothing here and return false with an empty
				// strSent.
				case MellaRa.DeviceType.device_35dl_rs232:					// 35 DL
				case MellaRa.DeviceType.device_35dlhp_rs232:				// 35 DL HP
					break;
				// Each character is cut to its low byte (for example 'A' becomes 0x41) and sent
				// raw with no terminator. The result is true whatever SendByte returns.
				case MellaRa.DeviceType.device_epoch4:
				case MellaRa.DeviceType.device_epoch4plus:
				case MellaRa.DeviceType.device_epochlt:
				case MellaRa.DeviceType.device_epoch4b:
					
					strSent = strCommand;
					int nLen = strCommand.Length;
					char[] tmpB = strCommand.ToCharArray( 0, nLen );
					byte[] sendB = new byte[tmpB.Length];
					
					for( int i=0; i<tmpB.Length; i++ )
						sendB[i] = (byte)tmpB[i];
					
					deviceCommPointer.SendByte( sendB, nLen );// epoch 4 do not need terminator(0x7F)
					bRet = true;
					break;
				// These models send the string as is; strSent stays empty. Types not listed
				// anywhere return false.
				case MellaRa.DeviceType.device_epochxt:
				case MellaRa.DeviceType.device_epochAFD_PA:
				case MellaRa.DeviceType.device_epoch1000:
                case MellaRa.DeviceType.device_epoch1000i:
										bRet = deviceCommPointer.Send( strCommand );
					break;
			}
			return bRet;
        }


		/// <summary>
		/// Sends command data (list of commands) to the device.
		/// </summary>
		/// <param name="strFileData">Commands to send (\r\n to terminate each command).</param>
		/// <param name="strSent">Commands actually sent.</param>
		/// <returns>True if success.</returns>
		public bool SendFile( string strFileData, out string strSent )
		{
			bool bRet = false;
			strSent = "";
			
			// The CRLF terminator is set even when the type below sends nothing, and it stays set.
			deviceCommPointer.Clear();
			deviceCommPointer.CmdTerminator = "\r\n"; 			// MG2 requires Command Terminated by LF
						
			// An empty string returns false and leaves m_bUploadCompleted unchanged.
			if( strFileData.Length > 0 )
			{
				// Only these gauge types are handled. Others, such as the compact flaw detectors
				// and the RS-232 38DL+, return false but still get m_bUploadCompleted set.
				switch( m_deviceType )
				{
					case MellaRa.DeviceType.device_36dlp:			// 36 DL+
					case MellaRa.DeviceType.device_37dlp:			// 37 DL+
					case MellaRa.DeviceType.device_mg2:				// 37 DL+, 38 DL+, 45MG++
					case MellaRa.DeviceType.device_38dlp:			// 38 DL+
					case MellaRa.DeviceType.device_45mg:			// 45MG
            		case MellaRa.DeviceType.device_27mg:
					case MellaRa.DeviceType.device_35:					// 35 DL
					case MellaRa.DeviceType.device_35dl:					// 35 DL
					case MellaRa.DeviceType.device_35dlhp:				// 35 DL HP
					case MellaRa.DeviceType.device_25p:			// 25 DL PL
					case MellaRa.DeviceType.device_25dlp:		// 25 DL+
					case MellaRa.DeviceType.device_25hpdlp:
					case MellaRa.DeviceType.device_25mmdlp:
					case MellaRa.DeviceType.device_25mxdlp:
					case MellaRa.DeviceType.device_8500:
						deviceCommPointer.Clear();
						Regex r = new Regex( "\r\n" );

						// The text after the last CRLF is never sent because the loop stops one
						// short: "A\r\nB\r\n" sends A and B, while "A\r\nB" sends only A.
						string[] strCmds = r.Split( strFileData );
						// If the first line contains "FILEWRITE=", the code pauses 2 s after
						// sending it.
						bool bWaitForInit = (strCmds[0].IndexOf("FILEWRITE=") >= 0);
												
						// Set before the loop so that a data string with no "\r\n" sends nothing and
						// returns true; a failed send stops the loop and returns false.
						bRet = true;//put at here avoid return false when sonthe buffer size is 0;
						
						for( int i=0; i<(strCmds.Length-1); i++ )
						{
							if( deviceCommPointer.Send( strCmds[ i ] ) == false )
							{
								bRet = false;
								break;
							}
							
							// strSent rebuilds only the lines that were sent, each followed by
							// CRLF.
							strSent = strSent + strCmds[ i ] + "\r\n";
							
							if( bWaitForInit && i == 0 ) 
								Thread.Sleep( 2000 );
						}
						break;
						
                    }

            // Set whether or not every line was sent; bRet carries the outcome.
            m_bUploadCompleted = true;
		}
		
		return bRet;
	}

	/// <summary>
	/// Sends a monitor command to the device.
	/// </summary>
	/// <param name="strCommandsData">Monitor command and its arguments separated by spaces.</param>
	/// <returns>True if success.</returns>
	public bool SendMonitorCommands( string strCommandsData )
	{
		// Splits the text on single spaces and upper-cases the first word. READ needs an address,
		// WRIT an address and data, DUMP two arguments. Any other word is sent alone and its
		// arguments are dropped. Unsupported device types return false.
		bool bRet = false;

		deviceCommPointer.Clear();
		// Double spaces create empty parts, which shift the argument positions and the counts
		// checked below.
		deviceCommPointer.CmdTerminator = "\r\n";			// MG2 requires Command Terminated by LF

		if( strCommandsData.Length > 0 )
		{
			switch( m_deviceType )
			{
			case MellaRa.DeviceType.device_epochltcolor:
			case MellaRa.DeviceType.device_epoch600:
			case MellaRa.DeviceType.device_epoch650:
			case MellaRa.DeviceType.device_epoch6lt:
				
			case MellaRa.DeviceType.device_36dlp:			// 36 DL+
			case MellaRa.DeviceType.device_37dlp:			// 37 DL+
			case MellaRa.DeviceType.device_mg2:			// 37 DL+, 38 DL+, 45MG++
			case MellaRa.DeviceType.device_38dlp:			// 38 DL+
			case MellaRa.DeviceType.device_45mg:			// 45MG
			case MellaRa.DeviceType.device_27mg:
				
			case MellaRa.DeviceType.device_35:				// 35 DL
			case MellaRa.DeviceType.device_35dl:				// 35 DL
			case MellaRa.DeviceType.device_35dlhp:			// 35 DL HP
				
			case MellaRa.DeviceType.device_25p:			// 25 DL PL
			case MellaRa.DeviceType.device_25dlp:		// 25 DL+
			case MellaRa.DeviceType.device_25hpdlp:
			case MellaRa.DeviceType.device_25mmdlp:
			case MellaRa.DeviceType.device_25mxdlp:
			case MellaRa.DeviceType.device_8500:
			case MellaRa.DeviceType.device_38dlp_rs232:
				deviceCommPointer.Clear();
				Regex r = new Regex( " " );
				string[] strCmds = r.Split( strCommandsData );
				
				strCmds[0] = strCmds[0].ToUpper();				
				switch( strCmds[0] )
				{
					case "READ":
						if( strCmds.Length < 2 )
						{
							// A short READ, WRIT or DUMP shows a message box and returns false
							// without sending.
							MessageBox.Show( "Error: Wrong Command.", "MG2Upgrade" );
							break;
						}
						else
                        {
                            bRet = WriteMonitorCommandMG2(strCmds[0], strCmds[1], "", "");
                        }
						break;
					case "WRIT":
						if( strCmds.Length < 3 )
						{
							MessageBox.Show( "Error: Wrong Command.", "MG2Upgrade" );
							break;
						}
						else
						{
							// The data is everything after "WRIT", the address and two spaces, so
							// internal spaces survive: "WRIT 1000 AB CD" gives 4 + 4 + 2 = 10, and
							// the data is "AB CD".
							int nSent = strCmds[0].Length + strCmds[1].Length + 2;
							string strFile = strCommandsData.Substring(nSent, strCommandsData.Length-nSent ); 
							bRet = WriteMonitorCommandMG2( strCmds[0], strCmds[1], "", strFile );
						}
						break;
					case "DUMP":
						if( strCmds.Length < 3 )
						{
							MessageBox.Show( "Error: Wrong Command.", "MG2Upgrade" );
							break;
						}
						else
							bRet = WriteMonitorCommandMG2( strCmds[0], strCmds[1], strCmds[2], "" );
						break;
					default:
						// The first word goes out upper-cased, with the CRLF terminator set above.
						bRet = deviceCommPointer.Send(strCmds[0]);
						break;
				}

			break;
		}
			
		}

		return bRet;
	}


		/// <summary>
		/// Gets the response string from the serial communications port. 
		/// Typically responce to 't' command.
		/// </summary>
		/// <returns>Flaw Detector thickness response string.</returns>
		public string GetResponce( String strTerm )
		{
			// The end marker stays set on deviceCommPointer after return. An empty read becomes
			// "Failed", so callers should test for that text rather than for empty.
			deviceCommPointer.m_strEndRec = strTerm;
			string response = "Failed";
			string strResponse = deviceCommPointer.RxBuffer();

			if( strResponse.Length > 0 )
				 response = strResponse;

			return response;
		}
		
		/// <summary>
		/// Same as GetResponce, but it reads through the RxBuffer overload that takes 0.
		/// </summary>
		public string GetResponceLTC( String strTerm )
		{
			deviceCommPointer.m_strEndRec = strTerm;
			string response = "Failed";
			string strResponse = deviceCommPointer.RxBuffer(0);

			if( strResponse.Length > 0 )
				 response = strResponse;

			return response;
		}
		
		/// <summary>
		/// Returns a two-byte zeroed array when nothing is received or the type isn't listed (plain
		/// Epoch 4 isn't). The two branches read the same way.
		/// </summary>
		public byte[] GetByteResponce( String strTerm )
		{
			deviceCommPointer.m_strEndRec = strTerm;
			byte[] response = new byte[2];

			switch(m_deviceType)
			{
				case MellaRa.DeviceType.device_36dlp:			// 36 DL+
				case MellaRa.DeviceType.device_37dlp:			// 37 DL+
				case MellaRa.DeviceType.device_mg2:			// 37 DL+, 38 DL+, 45MG++
				case MellaRa.DeviceType.device_38dlp:			// 38 DL+
				case MellaRa.DeviceType.device_45mg:			// 45MG
            		case MellaRa.DeviceType.device_27mg:
				
				case MellaRa.DeviceType.device_35:				// 35 DL
				case MellaRa.DeviceType.device_35dl:				// 35 DL
				case MellaRa.DeviceType.device_35dlhp:			// 35 DL HP
								
				case MellaRa.DeviceType.device_25p:			// 25 DL PL
				case MellaRa.DeviceType.device_25dlp:		// 25 DL+
				case MellaRa.DeviceType.device_25hpdlp:
				case MellaRa.DeviceType.device_25mmdlp:
				case MellaRa.DeviceType.device_25mxdlp:
				case MellaRa.DeviceType.device_8500:
				case MellaRa.DeviceType.device_38dlp_rs232:
					byte[] strBytes = deviceCommPointer.RxByteBuffer();
					
					if( strBytes.Length > 0 )
						 response = strBytes;
					break;
					
					case MellaRa.DeviceType.device_epoch4plus:	
					case MellaRa.DeviceType.device_epochlt:
					case MellaRa.DeviceType.device_epochltcolor:
					case MellaRa.DeviceType.device_epoch600:
					case MellaRa.DeviceType.device_epoch650:
					case MellaRa.DeviceType.device_epoch6lt:
					strBytes = deviceCommPointer.RxByteBuffer();
					
					if( strBytes.Length > 0 )
						 response = strBytes;
					break;
			}

			return response;
		}

		/// <summary>
		/// Gets the sting received from the flaw detector in response to data sent.
		/// </summary>
		/// <returns>Flaw Detector response string.</returns>
		public string GetReceiveBuffer()
		{
			// Reads with RecieveBuffer and falls back to RxTempBuffer when that is empty, so the
			// result can still be empty. Unlisted types, such as the Epoch XT, get "Failed".
			string response = "Failed";

			switch(m_deviceType)
			{
				case MellaRa.DeviceType.device_epoch4:
				case MellaRa.DeviceType.device_epoch4plus:
				case MellaRa.DeviceType.device_epochlt:
				case MellaRa.DeviceType.device_epoch4b:			   // epoch 4
				case MellaRa.DeviceType.device_epochltcolor:
				case MellaRa.DeviceType.device_epoch600:
				case MellaRa.DeviceType.device_epoch650:
				case MellaRa.DeviceType.device_epoch6lt:
				
				case MellaRa.DeviceType.device_36dlp:			// 36 DL+
				case MellaRa.DeviceType.device_37dlp:			// 37 DL+
				case MellaRa.DeviceType.device_mg2:			// 37 DL+, 38 DL+, 45MG++
				case MellaRa.DeviceType.device_38dlp:			// 38 DL+
				case MellaRa.DeviceType.device_45mg:			// 45MG
            	case MellaRa.DeviceType.device_27mg:
				
				case MellaRa.DeviceType.device_35:
				case MellaRa.DeviceType.device_35dl:
				case MellaRa.DeviceType.device_35dlhp:
				
				case MellaRa.DeviceType.device_25p:			// 25 DL PL
				case MellaRa.DeviceType.device_25dlp:		// 25 DL+
				case MellaRa.DeviceType.device_25hpdlp:
				case MellaRa.DeviceType.device_25mmdlp:
				case MellaRa.DeviceType.device_25mxdlp:
				case MellaRa.DeviceType.device_8500:
				case MellaRa.DeviceType.device_38dlp_rs232:
				case MellaRa.DeviceType.device_25dl:
				case MellaRa.DeviceType.device_25dlhp:
				case MellaRa.DeviceType.device_25dlrr:
				case MellaRa.DeviceType.device_26xtdl:
				case MellaRa.DeviceType.device_26dlplus:
					{
						string strResponce = deviceCommPointer.RecieveBuffer();
						if( strResponce.Length > 0 )
							response = strResponce;
						else
							response = deviceCommPointer.RxTempBuffer;
					}
					break;
			}

			return response;
		}
		
		/// <summary>
		/// Same as GetReceiveBuffer but reads through RxBuffer, which uses whatever m_strEndRec an
		/// earlier call set, because this method doesn't set it.
		/// </summary>
		public string GetReceiveBufferData()
		{
			string response = "Failed";

			switch(m_deviceType)
			{
				case MellaRa.DeviceType.device_epoch4:
				case MellaRa.DeviceType.device_epoch4plus:
				case MellaRa.DeviceType.device_epochlt:
				case MellaRa.DeviceType.device_epoch4b:			   // epoch 4
				case MellaRa.DeviceType.device_epochltcolor:
				case MellaRa.DeviceType.device_epoch600:
				case MellaRa.DeviceType.device_epoch650:
				case MellaRa.DeviceType.device_epoch6lt:
				
				case MellaRa.DeviceType.device_36dlp:			// 36 DL+
				case MellaRa.DeviceType.device_37dlp:			// 37 DL+
				case MellaRa.DeviceType.device_mg2:			// 37 DL+, 38 DL+, 45MG++
				case MellaRa.DeviceType.device_38dlp:			// 38 DL+
				case MellaRa.DeviceType.device_45mg:			// 45MG
            	case MellaRa.DeviceType.device_27mg:
				
				case MellaRa.DeviceType.device_35:
				case MellaRa.DeviceType.device_35dl:
				case MellaRa.DeviceType.device_35dlhp:
				
				case MellaRa.DeviceType.device_25p:			// 25 DL PL
				case MellaRa.DeviceType.device_25dlp:		// 25 DL+
				case MellaRa.DeviceType.device_25hpdlp:
				case MellaRa.DeviceType.device_25mmdlp:
				case MellaRa.DeviceType.device_25mxdlp:
				case MellaRa.DeviceType.device_8500:
				case MellaRa.DeviceType.device_38dlp_rs232:
				case MellaRa.DeviceType.device_25dl:
				case MellaRa.DeviceType.device_25dlhp:
				case MellaRa.DeviceType.device_25dlrr:
				case MellaRa.DeviceType.device_26xtdl:
				case MellaRa.DeviceType.device_26dlplus:
					{
						string strResponce = deviceCommPointer.RxBuffer();
						if( strResponce.Length > 0 )
							response = strResponce;
						else
							response = deviceCommPointer.RxTempBuffer;
					}
					break;
			}

			return response;
		}

		/// <summary>
		/// Returns null for unlisted types, including MG2, 27MG and the 35 DL family, so callers
		/// must check for null.
		/// </summary>
		public byte[] GetReceiveBufferBytes( uint iCount )
		{
			byte[] response = null;
			switch(m_deviceType)
			{
				case MellaRa.DeviceType.device_epochltcolor:
				case MellaRa.DeviceType.device_epoch600:
				case MellaRa.DeviceType.device_epoch650:
				case MellaRa.DeviceType.device_epoch6lt:
				
				case MellaRa.DeviceType.device_36dlp:			// 36 DL+
				case MellaRa.DeviceType.device_37dlp:			// 37 DL+
				case MellaRa.DeviceType.device_38dlp:			// 38 DL+
				case MellaRa.DeviceType.device_45mg:			// 45MG
				
				case MellaRa.DeviceType.device_25p:			// 25 DL PL
				case MellaRa.DeviceType.device_25dlp:		// 25 DL+
				case MellaRa.DeviceType.device_25hpdlp:
				case MellaRa.DeviceType.device_25mmdlp:
				case MellaRa.DeviceType.device_25mxdlp:
				case MellaRa.DeviceType.device_8500:
				case MellaRa.DeviceType.device_38dlp_rs232:
					{
						response = deviceCommPointer.RecieveBufferByCount(iCount);
					}
					break;
			}

			return response;
		}
		
		/// <summary>
		/// Same type list and null result as the counted overload above.
		/// </summary>
		public byte[] GetReceiveBufferBytes()
		{
			byte[] response = null;
			switch(m_deviceType)
			{
				case MellaRa.DeviceType.device_epochltcolor:
				case MellaRa.DeviceType.device_epoch600:
				case MellaRa.DeviceType.device_epoch650:
				case MellaRa.DeviceType.device_epoch6lt:
				
				case MellaRa.DeviceType.device_36dlp:			// 36 DL+
				case MellaRa.DeviceType.device_37dlp:			// 37 DL+
				case MellaRa.DeviceType.device_38dlp:			// 38 DL+
				case MellaRa.DeviceType.device_45mg:			// 45MG
				
				case MellaRa.DeviceType.device_25p:			// 25 DL PL
				case MellaRa.DeviceType.device_25dlp:		// 25 DL+
				case MellaRa.DeviceType.device_25hpdlp:
				case MellaRa.DeviceType.device_25mmdlp:
				case MellaRa.DeviceType.device_25mxdlp:
				case MellaRa.DeviceType.device_8500:
				case MellaRa.DeviceType.device_38dlp_rs232:
					{
						response = deviceCommPointer.RecieveBufferByCount();
					}
					break;
			}

			return response;
		}
		
		public CWinCEAdapter GetCEAdapter()
		{
			return deviceCommPointer.xtAdapter;
		}
		
		public LormeFen.LormeFen GetLormeFen()
		{
			return deviceCommPointer.GetLormeFen();
		}
		
		public LormeFen.LormeFen GetPanCommScanning()
		{
			return deviceCommPointer.PanComScanning;
		}
		
		/// <summary>
		/// Exposes deviceCommPointer's m_RxByteData as it stands after the last byte read.
		/// </summary>
		public byte[] GetByteBuffer()
		{
			return deviceCommPointer.m_RxByteData;
		}
		
		/// <summary>
		/// The index is turned into text; the Epoch 4 path converts it back to a number.
		/// </summary>
		public bool DeleteFile( int nIndex )
		{
			return DeleteFile( nIndex.ToString() );
		}
		
		/// <summary>
		/// Routes by instrument family in the order tested. Unmatched types return false, and any
		/// exception, including a non-numeric name on an Epoch 4, also returns false.
		/// </summary>
		public bool DeleteFile( string strFile )
		{
			bool bRet = false;
			try
			{
				if( IsEpoch4FlawDetector )
				{
					bRet = DeleteEpochFile( Convert.ToInt32(strFile),
											(m_eCommType == MellaRa.DeviceCommType.USB) );
				}
				else if (IsWindowsCeFlawDetector)
                {
					bRet = DeleteEpochXTFile( strFile );
				}
				else if( IsCompactFlawDetector )
				{
					bRet = DeleteThicknessGageFile( strFile );
				}
				else if( IsGageViewSupportedThicknessGage )
				{
					bRet = DeleteThicknessGageFile( strFile );
				}
			}
			catch
			{
				bRet = false;
			}
			
			return bRet;
		}
		

		/// <summary>
		/// Deletes EPOCH XT file FROM device.
		/// </summary>
		/// <param name="strFile">File to delete.</param>
		/// <returns>True if successful.</returns>
		private bool DeleteEpochXTFile( string strFile )
		{
			// Returns true unless an exception occurs; no reply from the device is checked.
			bool bRet = true;
			try
			{ 
					deviceCommPointer.SendRequest("FILEDELETE?" + strFile);
					deviceCommPointer.Update("param_FileName");
					
		
			}
			catch
			{
				bRet = false;
			}
			return bRet;
		}

		private bool DeleteEpochFile( int nIndex, bool bEP4Plus )
		{
			bool bRet = true;

			// CmdTerminator isn't set here, so the command goes out under the last value set.
			deviceCommPointer.Send("FILEDELETE " + nIndex.ToString() );
				
			Thread.Sleep( 1000 );

			string strRet = "";
			string strEnd = "OK";

				deviceCommPointer.m_strEndRec = strEnd;
				strRet = deviceCommPointer.RxBuffer();
				
				// Success is the instrument's "OK".
				bRet = ( strRet.IndexOf(strEnd) > -1 );
			return bRet;
		}
		
		/// <summary>
		/// Deletes thickness gage file FROM device.
		/// </summary>
		/// <param name="strFileName">File to delete.</param>
		/// <returns>True if successful.</returns>
		private bool DeleteThicknessGageFile( string strFileName )
		{
			// The name "NONNAME00" is refused in any case and with surrounding spaces, with
			// ERROR_DELETE_FILE set.
			if (strFileName.Trim().ToUpper()=="NONNAME00") {
				m_error = DeviceErrorFlag.ERROR_DELETE_FILE;
				return false;
			}
			
			bool bRet = true;
			// The delete request is framed between the STX and ETX characters from
			// CPacketCheckSum.
			Char cFID = CPacketCheckSum.STX;
			Char cFDT = CPacketCheckSum.ETX;
			long nCheckSum = 0;
			string strEnd = "OK";

			deviceCommPointer.m_strEndRec = strEnd;
			deviceCommPointer.Clear();
			string strSend = "";
			string strMODEL = "";
			
			// The 36DL+ takes a short frame: the command line, the name padded to 40 characters,
			// and ETX with no checksum and no final CRLF.
			if( m_deviceType == MellaRa.DeviceType.device_36dlp )
			{
				//***************************Delete***************************
				strSend = "FILEDELETE" + cFID.ToString() + "\r\n";

				strMODEL = strFileName;
				strMODEL = strMODEL.PadRight(40);

				strSend = strSend + strMODEL + "\r\n";
				strSend += cFDT.ToString();
			}
			else
			{
				//***************************Delete***************************
				strSend = "FILEDELETE" + cFID.ToString() + "\r\n";

				// Other gauges take 40-character lines: a start line, "FNA" plus the name, and an
				// "EOB" line carrying a checksum of the first two lines.
				strMODEL = "SOBFDELETE".PadRight(40);
				nCheckSum += CPacketCheckSum.CalcPacketCheckSum(strMODEL);

				strSend = strSend + strMODEL + "\r\n";
				strMODEL = "FNA" + strFileName;
				strMODEL = strMODEL.PadRight(40);
				nCheckSum += CPacketCheckSum.CalcPacketCheckSum(strMODEL);

				strSend = strSend + strMODEL + "\r\n";
				// The summed checksum is masked with LOW_13_BIT and written with at least four
				// digits, so a masked value of 37 becomes "EOB0037".
				long nAnswer = nCheckSum & CPacketCheckSum.LOW_13_BIT;
				strMODEL = "EOB" + nAnswer.ToString("0000");
				strMODEL = strMODEL.PadRight(40);

				strSend += strMODEL + "\r\n";//append EDB
				strSend += cFDT.ToString() + "\r\n";
			}
			deviceCommPointer.Send(strSend);

			Thread.Sleep( 200 );
			
			// An empty reply after 200 ms counts as success; only a non-empty reply without "OK"
			// fails.
			string strReceive = deviceCommPointer.RecieveBuffer();
						
			if( strReceive.Length > 0 )
			{
				if( strReceive.IndexOf("OK") < 0 )
				{
					m_error = DeviceErrorFlag.ERROR_DELETE_FILE;
					bRet = false;
				}
			}
			
			// A 500 ms pause follows every delete, whatever the outcome.
			Thread.Sleep( 500 );
			
			return bRet;
		}
		
		/// <summary>
		/// Deletes all files in database/memoryFILE.
		/// </summary>
		/// <returns>Result of clearing an Epoch 4 database, otherwise empty.</returns>
        public string ClearDatabase()
        {
            // Non-flaw-detectors are left alone. Epoch 4 units return ClearEPDatabase's result.
            // Other flaw detectors delete each directory entry by name and return an empty string,
            // ignoring each delete's result.
            string strRet = "";

            if (IsFlawDetector == false)
            {
                return "";
            }

            if (IsEpoch4FlawDetector)
            {
                strRet = ClearEPDatabase();
            }
            else
            {
                // The directory is read once into a local before the loop starts deleting.
                EP4FileInfoCollection deviceDirectory = DeviceDirectory;
                foreach (EP4FileInfo file in deviceDirectory)
                {
                    DeleteFile(file.FullName);
                }
            }
            
            return strRet;
        }
    }
}
