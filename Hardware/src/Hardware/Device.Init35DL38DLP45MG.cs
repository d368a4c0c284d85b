/*
 * Identifies gauges over serial or USB links and fills in their name and line list. The Configure
 * methods build the comm object, SerialComm or WinUsbComm, and the capability variants also
 * register tool entries. The Initialize methods need that object open; they send GAGEINFO? or TYPE
 * queries in a bounded retry loop and match the reply text to identify the device. Most of them
 * then send FTPINFO?, split the reply on CRLF into m_strFTPInfo, and report through both the bool
 * they return and m_error. The ClearNNPort methods drain pending input under a short timeout and
 * then restore the saved timeout and retry count.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using MellaRa;
using System.Threading;
using OpenNETCF.Desktop.Communication;

namespace Hardware
{
	public partial class Device : Device_Interface
	{
		/// <summary>
		/// Polls up to six times for an identification reply. With bCheckSingle set, +GAGEINFO? is
		/// tried first, and plain GAGEINFO? is sent only when that reply contains "ER:". Without
		/// it, iCheckSingle stays 0, which passes the &gt; -1 test, so GAGEINFO? is sent every
		/// time. Replies are classified in a fixed order: 35RDC gives "35BO", then deviceName gives
		/// the name after GI0, then ECHOSEEK gives "35ES". Any match sends FTPINFO? and ends the
		/// loop.
		/// </summary>
		private bool InitializeApplicationMode_35DL(string deviceName, bool bCheckSingle)
		{
			bool bInitialized = false;
			if(deviceCommPointer.IsOpen)
			{
				for (int t=0; t<6; t++)
				{
					deviceCommPointer.Clear();
					string strReceive;
					int iCheckSingle=0;
					if (bCheckSingle)
					{
						deviceCommPointer.Send ("+GAGEINFO?");
						// This read takes in the +GAGEINFO? reply; only its "ER:" check is kept,
						// because strReceive is read again below.
						strReceive = deviceCommPointer.RxBuffer();
						iCheckSingle= strReceive.IndexOf("ER:");
					}
					if (iCheckSingle > -1)
					{
						deviceCommPointer.Send("GAGEINFO?");
					}
					// There is a fixed 500 pause between sending and reading, so six missed
					// attempts add up to at least 3000 of sleeps.
					Thread.Sleep (500);
					string toRec="OK";
					string strBackLite = "";
					deviceCommPointer.m_strEndRec =toRec;
					strReceive = deviceCommPointer.RxBuffer ();
					int iGageInfo = strReceive.IndexOf (deviceName,0);
					int iInGageInfo = strReceive.IndexOf ("GI0");
					int iBackLite = strReceive.IndexOf ("ECHOSEEK");
					int iDLDeviceCode = strReceive.IndexOf ("35RDC");
					// A one-character field sits 38 characters past the start of "GI0" and is
					// taken only when the reply is long enough. Example: GI0 at index 10 needs
					// Length > 48 and yields the character at index 48. A GI0 at index 0 fails the
					// > 0 test, so strBackLite stays empty.
					if (iInGageInfo >0)
					{
						if(strReceive.Length>38+iInGageInfo)
							strBackLite = strReceive.Substring(iInGageInfo+38,1);
					}
					// 35RDC is tested before deviceName, so a reply that holds both is named
					// "35BO".
					if (iDLDeviceCode >= 0)
					{
						m_strDeviceName = "35BO";
						deviceCommPointer.Send("FTPINFO?");
						Thread.Sleep (500);
						strReceive = deviceCommPointer.RxBuffer();
						// Replies of 1140 characters or fewer leave m_strFTPInfo and
						// m_boolFTPClass as they were before the call, but the attempt still
						// counts as a success.
						if (strReceive .Length > 1140)
						{
							// The marker has to appear past index 0; a match at the very start
							// leaves m_boolFTPClass false, because the test is > 0.
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							// Splitting on CRLF gives one entry per reply line. Entry 0 is then
							// overwritten with the GI0 field read above, which may be empty.
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					if (iGageInfo >= 0)
					{
						// The name is the 12 characters after "GI0", trimmed, and "35HPDL" is
						// stored as "35DLHP".
						m_strDeviceName = strReceive.Substring(iInGageInfo + 3, 12).Trim();
						if (m_strDeviceName == "35HPDL") m_strDeviceName = "35DLHP";
						deviceCommPointer.Send("FTPINFO?");
						Thread.Sleep (500);
						strReceive  = deviceCommPointer.RxBuffer();
						if (strReceive .Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					// ECHOSEEK is the last marker checked; a reply that matches none of the three
					// falls through to ERROR_INIT_DEVICE and the next attempt.
					if (iBackLite >= 0)
					{
						m_strDeviceName =  "35ES";
						deviceCommPointer.Send("FTPINFO?");
						Thread.Sleep (500);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive.Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					// This is set on every attempt that matches nothing, so after six misses the
					// method returns false with this flag.
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
				}
			}
			else
			{
				// A closed port skips every query; the method returns false with ERROR_OPEN_PORT.
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}
		/// <summary>
		/// Shorthand that never sends the +GAGEINFO? probe.
		/// </summary>
		private bool Initialize_35DL(string strType)
		{
			return Initialize_35DL(strType, false);
		}
		/// <summary>
		/// Alternates queries over six attempts. Even attempts (0, 2, 4) send GAGEINFO?, with the
		/// same optional +GAGEINFO? probe as the application-mode method. Odd attempts (1, 3, 5)
		/// send TYPE. Besides the three recognised replies, a bare TYPE echo on an odd attempt is
		/// accepted as a fallback name.
		/// </summary>
		private bool Initialize_35DL(string strType, bool bCheckSingle)
		{
			bool bInitialized = false;
			if(deviceCommPointer.IsOpen)
			{
				for (int t=0; t<6; t++)
				{
					deviceCommPointer.Clear();
					string strReceive="", strSpecChar="OK", strBackLite= "";
					int iInGageInfo;
					int iBackLite,iDLDeviceCode;
					int iGageInfo;
					if (t % 2 == 0)
					{						
						int iCheckSingle = 0;
						if (bCheckSingle)
						{
							deviceCommPointer.Send ("+GAGEINFO?");
							strReceive = deviceCommPointer.RxBuffer();
							iCheckSingle= strReceive.IndexOf("ER:");
						}
						if (iCheckSingle > -1)
						{
							deviceCommPointer.Send("GAGEINFO?");
						}
					}
					else
					{
						deviceCommPointer.Send("TYPE");
					}
					Thread.Sleep (500);
					strSpecChar="OK";
					strBackLite = "";
					deviceCommPointer.m_strEndRec = strSpecChar;
					strReceive = deviceCommPointer.RxBuffer ();
					iGageInfo = strReceive.IndexOf (strType,0, strReceive.Length);
					iInGageInfo = strReceive.IndexOf ("GI0");
					iBackLite = strReceive.IndexOf ("ECHOSEEK");
					iDLDeviceCode = strReceive.IndexOf ("35RDC");
					// Either 35RDC or 35DL selects "35BO", and this check runs before the strType
					// test. A reply containing "35DL" anywhere is therefore named "35BO" even when
					// strType also matches.
					if (iDLDeviceCode == -1)
						iDLDeviceCode = strReceive.IndexOf ("35DL");
					if (iInGageInfo >0)
					{
						if(strReceive.Length>38+iInGageInfo)
							strBackLite = strReceive.Substring(iInGageInfo+38,1);
					}

					if (iDLDeviceCode >= 0)
					{
						m_strDeviceName = "35BO";
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep (500);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive .Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					// Unlike the application-mode variant, a name match here also needs "GI0" past
					// index 0, because the name is cut from the text after it.
					if (iGageInfo >= 0 && iInGageInfo > 0)
					{
						m_strDeviceName = strReceive.Substring(iInGageInfo + 3, 12).Trim();
						if (m_strDeviceName == "35HPDL") m_strDeviceName = "35DLHP";
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep (500);
						strReceive  = deviceCommPointer.RxBuffer();
						if (strReceive .Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					if (iBackLite >= 0)
					{
						m_strDeviceName = "35ES";
						deviceCommPointer.Send("FTPINFO?");
						Thread.Sleep (500);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive.Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					// This fallback applies on odd attempts only. A reply that starts with "TYPE"
					// and has more characters names the device by everything after those four
					// letters, e.g. "TYPE38DLP" gives "38DLP". It returns true while m_error stays
					// ERROR_INIT_DEVICE. That is the one outcome that pairs the two, so callers
					// can tell it apart from a full identification by the flag.
					if (strReceive.Length > 4 && t % 2 != 0 && strReceive.IndexOf ("TYPE",0)==0)
					{
						m_strDeviceName = strReceive.Substring (4);
						bInitialized = true;
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
						break;
					}
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}

		/// <summary>
		/// Drains pending input on 35-series devices by reading with a timeout of 25 and 2 retries.
		/// It then restores the saved values, so later commands keep their usual timing; other
		/// device types are left untouched.
		/// </summary>
		public void Clear35Port()
		{
			if (DeviceProperty.Is35Device(m_deviceType))
			{
				int iSavedTO, iSavedRetry;
				iSavedTO = deviceCommPointer.TimeOut;
				iSavedRetry = deviceCommPointer.ReadingRetray;
				deviceCommPointer.TimeOut = 25;
				deviceCommPointer.ReadingRetray = 2;
				// clean the input buffer in preparation for 
				// the new command
				string strBuffer = deviceCommPointer.RxBuffer();
				deviceCommPointer.TimeOut = iSavedTO;
				deviceCommPointer.ReadingRetray = iSavedRetry;
			}
		}

		// Functions for 38DL+
		protected bool ConfigureDeviceCapability_38DLP_RS232(DeviceType eDeviceType, string strComm, string strTerm, string strProfile)
		{
			// Sets up an RS232 link with a default of 19200 baud and the caller's terminator, then
			// registers five tool entries in the capability table. eDeviceType and strProfile are
			// not read. Any exception returns false, but fields assigned before the failure keep
			// their new values.
			bool bDone = true;
			try
			{
				m_eCommType = DeviceCommType.RS232;
				m_DefaultBaudRate = 19200;
				// The comm object is replaced before the table entries are written, so if the
				// constructor throws, none of the five entries is registered.
				deviceCommPointer = new SerialComm (strComm);
				deviceCommPointer.CmdTerminator = strTerm;
				m_hashtableDeviceCapability["Screen Capture"] = DeviceTools.DevTools_ScreenCapture;
				m_hashtableDeviceCapability["Update Transducer Table"] = DeviceTools.DevTools_UpdateTransducerTable;
				m_hashtableDeviceCapability["WinXL"] = DeviceTools.DevTools_WinXL;
				m_hashtableDeviceCapability["Terminal"] = DeviceTools.DevTools_Terminal;
				m_hashtableDeviceCapability["Text File Import"] = DeviceTools.DevTools_TextFileImport;
			}
			catch
			{
				bDone = false;
			}
			return bDone;
		}

		/// <summary>
		/// Builds the serial comm object, passing strProfile only when it is non-empty. It then
		/// applies the port settings, XonXoff handshake and product ID 0. Unlike the capability
		/// variant, it sets neither m_eCommType nor CmdTerminator. Any exception yields false.
		/// </summary>
		private bool ConfigureDevice_38DLP_RS232(long deviceType, string strComm, string strCommSettings, string strProfile)
		{
			bool bConfigured = true;
			try
			{
				deviceCommPointer = strProfile == string.Empty ?
                    new SerialComm (strComm)
                    : new SerialComm(strComm, strProfile);

				// An empty settings string falls back to the built-in default string.
				if (strCommSettings == string.Empty) strCommSettings = "COM1:,19200,8,0,0";
				deviceCommPointer.PortSettings = (strCommSettings);
				deviceCommPointer.HandShakeType = "XonXoff";
				deviceCommPointer.ProductID = 0;
			}
			catch
			{
				bConfigured = false;
			}
			return bConfigured;
		}
		/// <summary>
		/// Makes up to six GAGEINFO? attempts through SendRS232Command, which fills strReceive by
		/// reference. A reply containing "38DLP" names the device from the 12 characters after
		/// "GI0". FTPINFO? is then read the same way, with no pause after that query.
		/// </summary>
		private bool InitializeApplicationMode_38DLP_RS232()
		{
			bool bInitialized = false;
			string strRxType = "38DLP";
			if(deviceCommPointer.IsOpen)
			{
				for (int t=0; t<6; t++)
				{
					string strReceive = "";
					deviceCommPointer.Clear();
					SendRS232Command("GAGEINFO?", ref strReceive);
					// The pause comes after SendRS232Command has already returned the reply, so it
					// only spaces out the attempts.
					System.Threading.Thread.Sleep(500);
					string strBackLite = "";
					// m_strEndRec is set only after the reply has been gathered.
					deviceCommPointer.m_strEndRec = "OK";
					int iDeviceType = strReceive.IndexOf (strRxType,0, strReceive.Length);
					int iInGageInfo = strReceive.IndexOf ("GI0");
					if (iInGageInfo >0)
					{
						if(strReceive.Length>38+iInGageInfo)
							strBackLite = strReceive.Substring(iInGageInfo+38,1);
					}
					if (iDeviceType >=0)
					{
						m_strDeviceName = strReceive.Substring(iInGageInfo + 3, 12).Trim();
						strReceive ="";
						SendRS232Command("FTPINFO?", ref strReceive);
						if (strReceive.Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP>0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}
		/// <summary>
		/// RS232 counterpart of Initialize_35DL. Even attempts send GAGEINFO? and odd ones TYPE,
		/// all through SendRS232Command. Only two replies are recognised: a strType match together
		/// with "GI0" past index 0, or the TYPE echo fallback. No 35RDC, 35DL or ECHOSEEK checks
		/// are made here.
		/// </summary>
		private bool Initialize_35DLRS232(string strType)
		{
			bool bInitialized = false;
			if(deviceCommPointer.IsOpen)
			{
				string strReceive;
				int t=0;
				for (; t<6; t++)
				{
					strReceive ="";
					deviceCommPointer.Clear();
					string strSpecChar="", strBackLite= "";
					if (t % 2 == 0)
					{
						SendRS232Command("GAGEINFO?", ref strReceive);						
					}
					else
					{
						SendRS232Command("TYPE", ref strReceive);
					}
					System.Threading.Thread.Sleep(500);
					strSpecChar="OK";
					strBackLite = "";
					deviceCommPointer.m_strEndRec = strSpecChar;
					int iGageInfo = strReceive.IndexOf (strType,0, strReceive.Length);
					int iInGageInfo = strReceive.IndexOf ("GI0");
					if (iInGageInfo >0)
					{
						if(strReceive.Length>38+iInGageInfo)
							strBackLite = strReceive.Substring(iInGageInfo+38,1);
					}
					if (iGageInfo >= 0 && iInGageInfo > 0)
					{
						m_strDeviceName = strReceive.Substring(iInGageInfo + 3, 12).Trim();
						if (m_strDeviceName == "35HPDL") m_strDeviceName = "35DLHP";
						strReceive ="";
						SendRS232Command("FTPINFO?", ref strReceive);
						if (strReceive.Length > 1140)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					// Same TYPE fallback as Initialize_35DL: true is returned with m_error left at
					// ERROR_INIT_DEVICE.
					if (strReceive.Length > 4 && t % 2 != 0 && strReceive.IndexOf ("TYPE",0)==0)
					{
						m_strDeviceName = strReceive.Substring (4);
						bInitialized = true;
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
						break;
					}
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}

		// Functions for 38DL+
		protected bool ConfigureDeviceCapability_38DLP_USB(DeviceType eDeviceType, string strComm, string strTerm, string strProfile)
		{
			// USB setup for the 38DLP product ID, with a CRLF terminator and 9600 as the default
			// baud. strComm, strTerm, eDeviceType and strProfile are not read. It registers the
			// same five tool entries as the RS232 variant.
			bool bDone = true;
			try
			{
				m_eCommType = DeviceCommType.USB;
				m_DefaultBaudRate = 9600;
				deviceCommPointer = new WinUsbComm ((int)MellaRa.DeviceID.D38DLP_PRODUCT_ID, 300);
				deviceCommPointer.CmdTerminator = "\r\n";
				m_hashtableDeviceCapability["Screen Capture"] = DeviceTools.DevTools_ScreenCapture;
				m_hashtableDeviceCapability["Update Transducer Table"] = DeviceTools.DevTools_UpdateTransducerTable;
				m_hashtableDeviceCapability["WinXL"] = DeviceTools.DevTools_WinXL;
				m_hashtableDeviceCapability["Terminal"] = DeviceTools.DevTools_Terminal;
				m_hashtableDeviceCapability["Text File Import"] = DeviceTools.DevTools_TextFileImport;
			}
			catch
			{
				bDone = false;
			}
			return bDone;
		}

		/// <summary>
		/// Creates only the WinUsbComm object and sets the comm type and default baud; no
		/// terminator or capability entries are set here.
		/// </summary>
		private bool ConfigureDevice_38DLP_USB(long deviceType, string strComm, string strCommSettings, string strProfile)
		{
			bool bConfigured = true;
			try
			{
				m_eCommType = DeviceCommType.USB;
				m_DefaultBaudRate = 9600;
				deviceCommPointer = new WinUsbComm ((int)MellaRa.DeviceID.D38DLP_PRODUCT_ID, 300);
			}
			catch
			{
				bConfigured = false;
			}
			return bConfigured;
		}
		/// <summary>
		/// Sends up to three TYPE queries with TimeOut set to 200, and that timeout is not restored
		/// afterwards. Success needs both "38DLP" and the echoed "TYPE" in the reply. The name is
		/// the two characters at index 4, e.g. "TYPE38DLP" gives "38". The loop ends on the first
		/// success; if the final attempt fails, ERROR_INIT_DEVICE is left set.
		/// </summary>
		private bool InitializeMonitorMode_38DLP()
		{
			bool bInitialized = false;
			string strRxType = "38DLP";
			if(deviceCommPointer.IsOpen)
			{
				int t= 3;
				bool done = false;
				deviceCommPointer.TimeOut = 200;
				string strReceive;
				// The non-short-circuit & evaluates both operands, which gives the same result as
				// && here.
				for (int i = 0; i < t & !done; i++)
				{
					deviceCommPointer.Clear();
					string strGetTypeCmd = "TYPE";
					deviceCommPointer.Send(strGetTypeCmd);
					System.Threading.Thread.Sleep(200);
					deviceCommPointer.m_strEndRec = "OK";
					strReceive = deviceCommPointer.RxBuffer();
					int iDeviceType = strReceive.IndexOf (strRxType,0);
					int iOkPos = strReceive.IndexOf(strGetTypeCmd);
					if (iDeviceType > -1 && iOkPos > -1)
					{
						m_strDeviceName = strReceive.Substring(4, 2);
						m_error = DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						done = true;
					}
					else
					{
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
						bInitialized = false;
					}
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}
		/// <summary>
		/// Makes up to three attempts, and GAGEINFO? must return "GI0". If GI0 is missing, the
		/// method stops at once with ERROR_INIT_DEVICE instead of retrying. When it is present,
		/// FTPINFO? is read after a 750 pause and must exceed 930 characters. A shorter reply sets
		/// m_strFTPInfo to a one-element array, and the loop tries again.
		/// </summary>
		private bool InitializeApplicationMode_38DLP()
		{
			bool bInitialized = false;
			if (!deviceCommPointer.IsOpen)
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
				return bInitialized;
			}	
			int iToRet = 3;
			bool bDone = false;
			string strRxType = "38DLP";
			for (int t= 0; t < iToRet & !bDone; t++)
			{
				deviceCommPointer.Clear();
				string strResponse;
				string strBackLite = "";
				deviceCommPointer.TimeOut = 200;
				deviceCommPointer.Send("GAGEINFO?");
				// strBackLite first holds the search text "GI0". It is overwritten with the field
				// 38 characters past it only when the reply is long enough; otherwise it keeps
				// "GI0".
				strBackLite = "GI0";

				System.Threading.Thread.Sleep(200);
				strResponse = "";
				deviceCommPointer.m_strEndRec = "OK";
				strResponse = deviceCommPointer.RxBuffer();
				int iDeviceType = strResponse.IndexOf (strRxType,0, strResponse.Length);
				int iInGageInfo = strResponse.IndexOf (strBackLite);
				// A GI0 at index 0 is accepted here (>= 0), unlike the 35-series methods, which
				// require > 0.
				if (iInGageInfo >= 0)
				{
					if(strResponse.Length>38+iInGageInfo)
						strBackLite = strResponse.Substring(iInGageInfo+38,1);
				}
				else
				{
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
					bInitialized = false;
					break;
				}

				// This is always true at this point, since the missing-GI0 case has already left
				// the loop.
				if (iInGageInfo >= 0) 
				{
					// For 38DL+
					deviceCommPointer.Clear();
					ClearPort();
					deviceCommPointer.Send("FTPINFO?");
					System.Threading.Thread.Sleep(750);
					strResponse = deviceCommPointer.RxBuffer();
					if (strResponse.Length > 930) 
					{
						// Only "FTPFREAD" is searched for, without the trailing spaces and field
						// that the 35-series checks include.
						int iCheckFTP = strResponse.IndexOf ("FTPFREAD", 0, strResponse.Length);
						m_boolFTPClass = iCheckFTP>0;
						Regex regexSplit = new Regex("\r\n");
						m_strFTPInfo =  regexSplit.Split(strResponse);
						// Entry 0 of the split reply is replaced with entry 0 of the list
						// DeviceProperty.FTPClass returns for m_deviceType, not with the GI0
						// field.
						string[] strFTP = DeviceProperty.FTPClass(m_deviceType);
						if (m_strFTPInfo.Length > 0) 
						{
							m_strFTPInfo[0] = strFTP[0];
						}
						m_error = DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						bDone = true;
					}
					else 
					{
						// A short reply leaves a one-element array whose entry is null, and the
						// method returns false unless a later attempt succeeds.
						m_strFTPInfo = new string[1];
						bInitialized = false;
						bDone = false;
					}
				}
			}
			return bInitialized;
		}
		/// <summary>
		/// Makes six attempts that alternate GAGEINFO? and TYPE with 200 pauses, for MG2, 27MG,
		/// 38-series and 45-series types. strName must be found past index 0. The first branch
		/// whose check matches m_deviceType then handles FTPINFO?. The 38 and 45 branches drain the
		/// port first and wait 750.
		/// </summary>
		private bool Initialize_38DLP(string strName)
		{
			bool bInitialized = false;
			if(deviceCommPointer.IsOpen)
			{
				for (int t=0; t<6; t++)
				{
					deviceCommPointer.Clear();
					string strReceive;
					Boolean result;
					if (t % 2 == 0)
					{
						result = deviceCommPointer.Send ("GAGEINFO?");
					}
					else
					{
						result = deviceCommPointer.Send("TYPE");
					}
					System.Threading.Thread.Sleep(200);
					string strSpecChar="OK", strBackLite= "";
					deviceCommPointer.m_strEndRec =strSpecChar;
					strReceive = deviceCommPointer.RxBuffer();
					int iGageInfo = strReceive.IndexOf (strName,0);
					int iInGageInfo = strReceive.IndexOf ("GI0");
					if (iInGageInfo >0)
					{
						if(strReceive.Length>38+iInGageInfo)
							strBackLite = strReceive.Substring(iInGageInfo+38,1);
					}
					// device_mg2 and device_27mg take identical paths: both name the device "MG2"
					// and accept any FTPINFO? reply longer than 36 characters.
					if (iGageInfo >0 && m_deviceType == DeviceType.device_mg2)
					{
						m_strDeviceName = "MG2";
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep (200);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive .Length > 36)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					if (iGageInfo >0 && m_deviceType == DeviceType.device_27mg)
					{
						m_strDeviceName = "MG2";
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep (200);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive .Length > 36)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD                           01", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
							if (m_strFTPInfo.Length > 0) m_strFTPInfo[0]=strBackLite;
						}
						m_error =  DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						break;
					}
					// m_strDeviceName is not set in this branch, so it keeps whatever value it had
					// before the call.
					if (iGageInfo >0 && DeviceProperty.Is38Device(m_deviceType))
					{
						deviceCommPointer.Clear();
						Clear38Port();
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep(750);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive.Length > 930)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
						}
						else
						{
							m_strFTPInfo = new string[1];
						}
						// Entry 0 always comes from DeviceProperty.FTPClass, whether or not the
						// reply was split.
						string[] strFTP = DeviceProperty.FTPClass(m_deviceType);
						if (m_strFTPInfo.Length > 0)
						{
							m_strFTPInfo[0] = strFTP[0];
						}
						bInitialized = true;
						break;
					}
					if (iGageInfo >0 && DeviceProperty.Is45Device(m_deviceType))
					{
						deviceCommPointer.Clear();
						Clear45Port();
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep(750);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive.Length > 930)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
						}
						else
						{
							m_strFTPInfo = new string[1];
						}
						string[] strFTP = DeviceProperty.FTPClass(m_deviceType);
						if (m_strFTPInfo.Length > 0)
						{
							m_strFTPInfo[0] = strFTP[0];
						}
						bInitialized = true;
						break;
					}
					// On odd attempts only, the two characters after "TYPE" become the name, e.g.
					// "TYPE45MG" gives "45". True is returned with m_error left at
					// ERROR_INIT_DEVICE.
					if (strReceive.Length > 4 && t % 2 != 0 && strReceive.IndexOf ("TYPE",0)==0)
					{
						m_strDeviceName = strReceive.Substring (4,2);
						bInitialized = true;
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
						break;
					}
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}
		/// <summary>
		/// Same drain as Clear35Port, but gated on the 38-series check; the saved timeout and retry
		/// count are restored after the discarded read.
		/// </summary>
		public void Clear38Port()
		{
			if (DeviceProperty.Is38Device(m_deviceType))
			{
				int iSavedTO, iSavedRetry;
				iSavedTO = deviceCommPointer.TimeOut;
				iSavedRetry = deviceCommPointer.ReadingRetray;
				deviceCommPointer.TimeOut = 25;
				deviceCommPointer.ReadingRetray = 2;
				// clean the input buffer in preparation for 
				// the new command
				string strBuffer = deviceCommPointer.RxBuffer();
				deviceCommPointer.TimeOut = iSavedTO;
				deviceCommPointer.ReadingRetray = iSavedRetry;
			}
		}

		// Functions for 45MG
		protected bool ConfigureDeviceCapability_45MG_USB(DeviceType eDeviceType, string strComm, string strTerm, string strProfile)
		{
			// 45MG USB setup that mirrors the 38DLP capability method, using the 45MG product ID.
			// The exception is caught into ex, but only the false result is kept.
			bool bDone = true;
			try
			{
				m_eCommType = DeviceCommType.USB;
				m_DefaultBaudRate = 9600;
				deviceCommPointer = new WinUsbComm ((int)MellaRa.DeviceID.D45MG_PRODUCT_ID, 300);
				deviceCommPointer.CmdTerminator = "\r\n";
				m_hashtableDeviceCapability["Screen Capture"] = DeviceTools.DevTools_ScreenCapture;
				m_hashtableDeviceCapability["Update Transducer Table"] = DeviceTools.DevTools_UpdateTransducerTable;
				m_hashtableDeviceCapability["WinXL"] = DeviceTools.DevTools_WinXL;
				m_hashtableDeviceCapability["Terminal"] = DeviceTools.DevTools_Terminal;
				m_hashtableDeviceCapability["Text File Import"] = DeviceTools.DevTools_TextFileImport;
			}
			catch (Exception ex)
			{
				bDone = false;
			}
			return bDone;
		}

		/// <summary>
		/// Creates the 45MG WinUsbComm object and sets the comm type and default baud, with no
		/// terminator or capability entries.
		/// </summary>
		private bool ConfigureDevice_45MG_USB(long deviceType, string strComm, string strCommSettings, string strProfile)
		{
			bool bConfigured = true;
			try
			{
				m_eCommType = DeviceCommType.USB;
				m_DefaultBaudRate = 9600;
				deviceCommPointer = new WinUsbComm ((int)MellaRa.DeviceID.D45MG_PRODUCT_ID, 300);
			}
			catch
			{
				bConfigured = false;
			}
			return bConfigured;
		}
		/// <summary>
		/// Same three-attempt TYPE probe as the 38DLP monitor mode, but it requires "45MG" and
		/// "TYPE" in the reply. The name is again the two characters at index 4, e.g. "TYPE45MG"
		/// gives "45".
		/// </summary>
		private bool InitializeMonitorMode_45MG()
		{
			bool bInitialized = false;
			string strRxType = "45MG";
			if(deviceCommPointer.IsOpen)
			{
				int t= 3;
				bool done = false;
				deviceCommPointer.TimeOut = 200;
				string strReceive;
				for (int i = 0; i < t & !done; i++)
				{
					deviceCommPointer.Clear();
					string strGetTypeCmd = "TYPE";
					deviceCommPointer.Send(strGetTypeCmd);
					System.Threading.Thread.Sleep(200);
					deviceCommPointer.m_strEndRec = "OK";
					strReceive = deviceCommPointer.RxBuffer();
					int iDeviceType = strReceive.IndexOf (strRxType,0);
					int iOkPos = strReceive.IndexOf(strGetTypeCmd);
					if (iDeviceType > -1 && iOkPos > -1)
					{
						m_strDeviceName = strReceive.Substring(4, 2);
						m_error = DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						done = true;
					}
					else
					{
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
						bInitialized = false;
					}
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}
		/// <summary>
		/// Mirrors InitializeApplicationMode_38DLP for the 45MG. A missing "GI0" ends the attempts
		/// immediately. Only an FTPINFO? reply longer than 930 characters counts as success, and
		/// its entry 0 is replaced from DeviceProperty.FTPClass.
		/// </summary>
		private bool InitializeApplicationMode_45MG()
		{
			bool bInitialized = false;
			if (!deviceCommPointer.IsOpen)
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
				return bInitialized;
			}	
			int iToRet = 3;
			bool bDone = false;
			string strRxType = "45MG";
			for (int t= 0; t < iToRet & !bDone; t++)
			{
				deviceCommPointer.Clear();
				string strResponse;
				string strBackLite = "";
				deviceCommPointer.TimeOut = 200;
				deviceCommPointer.Send("GAGEINFO?");
				strBackLite = "GI0";

				System.Threading.Thread.Sleep(200);
				strResponse = "";
				deviceCommPointer.m_strEndRec = "OK";
				strResponse = deviceCommPointer.RxBuffer();
				int iDeviceType = strResponse.IndexOf (strRxType,0, strResponse.Length);
				int iInGageInfo = strResponse.IndexOf (strBackLite);
				if (iInGageInfo >= 0)
				{
					if(strResponse.Length>38+iInGageInfo)
						strBackLite = strResponse.Substring(iInGageInfo+38,1);
				}
				else
				{
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
					bInitialized = false;
					break;
				}

				if (iInGageInfo >= 0) 
				{
					deviceCommPointer.Clear();
					ClearPort();
					deviceCommPointer.Send("FTPINFO?");
					System.Threading.Thread.Sleep(750);
					strResponse = deviceCommPointer.RxBuffer();
					if (strResponse.Length > 930) 
					{
						int iCheckFTP = strResponse.IndexOf ("FTPFREAD", 0, strResponse.Length);
						m_boolFTPClass = iCheckFTP>0;
						Regex regexSplit = new Regex("\r\n");
						m_strFTPInfo =  regexSplit.Split(strResponse);
						string[] strFTP = DeviceProperty.FTPClass(m_deviceType);
						if (m_strFTPInfo.Length > 0) 
						{
							m_strFTPInfo[0] = strFTP[0];
						}
						m_error = DeviceErrorFlag.NO_ERROR;
						bInitialized = true;
						bDone = true;
					}
					else 
					{
						m_strFTPInfo = new string[1];
						bInitialized = false;
						bDone = false;
					}
				}
			}
			return bInitialized;
		}
		/// <summary>
		/// 45-series-only form of Initialize_38DLP, making six attempts that alternate GAGEINFO?
		/// and TYPE. It succeeds when strName appears past index 0 and m_deviceType passes
		/// Is45Device, or through the TYPE echo fallback on odd attempts.
		/// </summary>
		private bool Initialize_45MG(string strName)
		{
			bool bInitialized = false;
			if(deviceCommPointer.IsOpen)
			{
				for (int t=0; t<6; t++)
				{
					deviceCommPointer.Clear();
					string strReceive;
					Boolean result;
					if (t % 2 == 0)
					{
						result = deviceCommPointer.Send ("GAGEINFO?");
					}
					else
					{
						result = deviceCommPointer.Send("TYPE");
					}
					System.Threading.Thread.Sleep(200);
					string strSpecChar="OK", strBackLite= "";
					deviceCommPointer.m_strEndRec =strSpecChar;
					strReceive = deviceCommPointer.RxBuffer();
					int iGageInfo = strReceive.IndexOf (strName,0);
					int iInGageInfo = strReceive.IndexOf ("GI0");
					if (iInGageInfo >0)
					{
						if(strReceive.Length>38+iInGageInfo)
							strBackLite = strReceive.Substring(iInGageInfo+38,1);
					}
					// When m_deviceType is not a 45-series type this branch never runs, so only
					// the TYPE fallback can succeed.
					if (iGageInfo >0 && DeviceProperty.Is45Device(m_deviceType))
					{
						deviceCommPointer.Clear();
						Clear45Port();
						deviceCommPointer.Send("FTPINFO?");
						System.Threading.Thread.Sleep(750);
						strReceive = deviceCommPointer.RxBuffer();
						if (strReceive.Length > 930)
						{
							int iCheckFTP = strReceive.IndexOf ("FTPFREAD", 0, strReceive.Length);
							m_boolFTPClass = iCheckFTP > 0;
							Regex regexSplit = new Regex("\r\n");
							m_strFTPInfo =  regexSplit.Split(strReceive);
						}
						else
						{
							m_strFTPInfo = new string[1];
						}
						string[] strFTP = DeviceProperty.FTPClass(m_deviceType);
						if (m_strFTPInfo.Length > 0)
						{
							m_strFTPInfo[0] = strFTP[0];
						}
						bInitialized = true;
						break;
					}
					if (strReceive.Length > 4 && t % 2 != 0 && strReceive.IndexOf ("TYPE",0)==0)
					{
						m_strDeviceName = strReceive.Substring (4,2);
						bInitialized = true;
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
						break;
					}
					m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_PORT;
			}
			return bInitialized;
		}
		/// <summary>
		/// Drain for 45-series devices, using the same save, read and restore order as the other
		/// ClearNNPort methods.
		/// </summary>
		public void Clear45Port()
		{
			if (DeviceProperty.Is45Device(m_deviceType))
			{
				int iSavedTO, iSavedRetry;
				iSavedTO = deviceCommPointer.TimeOut;
				iSavedRetry = deviceCommPointer.ReadingRetray;
				deviceCommPointer.TimeOut = 25;
				deviceCommPointer.ReadingRetray = 2;
				// clean the input buffer in preparation for 
				// the new command
				string strBuffer = deviceCommPointer.RxBuffer();
				deviceCommPointer.TimeOut = iSavedTO;
				deviceCommPointer.ReadingRetray = iSavedRetry;
			}
		}

		// Functions for EPOCH
		private bool ConfigureDevice_EPOCH_LT_USB(long deviceType, string strComm, string strCommSettings, string strProfile)
		{
			// Creates the USB comm object for the EPOCHLT product ID and sets the comm type and
			// default baud. None of the parameters is read, and false is returned only if
			// something in the try block throws.
			bool bConfigured = true;
			try
			{
				m_eCommType = DeviceCommType.USB;
				m_DefaultBaudRate = 9600;
				deviceCommPointer = new WinUsbComm ((int)MellaRa.DeviceID.EPOCHLT_PRODUCT_ID, 300);
			}
			catch
			{
				bConfigured = false;
			}
			return bConfigured;
		}
	}
}
