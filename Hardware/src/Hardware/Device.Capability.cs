/*
 * Sets up and uses the device link for one instrument model. ConfigureDeviceCapability maps a
 * device type to a link kind (RS232 serial or ActiveSync), a baud rate and a command terminator,
 * and fills a table that pairs display text with the tools that model offers. The other methods
 * read m_deviceType, m_eCommType and deviceCommPointer, so they depend on that call having run
 * first. The Upload methods each read m_strUploadFile or the upload table, pick a writer by device
 * type, and end by storing UploadRet and then raising m_bUploadCompleted, which callers can watch
 * for the result.
 */
using System;
using System.Collections;

using ObtaLio;

namespace Hardware
{
    public partial class Device : Device_Interface
	{
		private void InitFTPPacket()
		{
		}

		/// <summary>
		/// Returns false only for a type with no branch, and in that case also sets m_error; every
		/// listed type returns true. The USB models hand the whole job to a per-model helper with
		/// the same four arguments.
		/// </summary>
		private bool ConfigureDeviceCapability(MellaRa.DeviceType eDeviceType, string strComm, string strTerm, string strProfile)
		{
			bool bRet = true;

			// The name is looked up before the switch, so it is set even when the type turns out
			// to be unsupported.
			m_strDeviceName = MellaRa.DeviceProperty.GetDeviceName( eDeviceType );
			m_deviceType = eDeviceType;
			// Hashtable.Add throws on a duplicate key, so without this Clear a second call for any
			// model would fail on its first Add.
			m_hashtableDeviceCapability.Clear();

			switch( eDeviceType )
			{
				// EPOCH 4
				case MellaRa.DeviceType.device_epoch4: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 38400;
					deviceCommPointer = new SerialComm(strComm);
					deviceCommPointer.CmdTerminator = strTerm;
					// Keys are the display text and values are the tool enum; DeviceToolCapable
					// and DeviceToolKey both search by value, not by key.
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_UpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Editable Parameters", MellaRa.DeviceTools.DevTools_EditableParameters );
					m_hashtableDeviceCapability.Add("Database Backup/Restore", MellaRa.DeviceTools.DevTools_DatabaseBackup );
					m_hashtableDeviceCapability.Add("DGS Probe Library", MellaRa.DeviceTools.DevTools_DGSProbeLibrary );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					break; 
				// EPOCH 350
				case MellaRa.DeviceType.device_epoch4b: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 38400;
					deviceCommPointer = new SerialComm(strComm);
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_UpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Editable Parameters", MellaRa.DeviceTools.DevTools_EditableParameters );
					// This model files the backup tool under "Database Backup", while the other
					// models use "Database Backup/Restore", so DeviceToolKey returns different
					// text for the same tool.
					m_hashtableDeviceCapability.Add("Database Backup", MellaRa.DeviceTools.DevTools_DatabaseBackup );
					m_hashtableDeviceCapability.Add("DGS Probe Library", MellaRa.DeviceTools.DevTools_DGSProbeLibrary );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					break;
				// EPOCH 4+
				case MellaRa.DeviceType.device_epoch4plus: 
					// This branch sets neither m_eCommType nor deviceCommPointer here; both come
					// from the helper.
					ConfigureDeviceCapability_EPOCH4PLUS_USB(eDeviceType, strComm, strTerm, strProfile);
					break;
				// EPOCH LT
				case MellaRa.DeviceType.device_epochlt: 
					ConfigureDeviceCapability_EPOCH_LT_USB(eDeviceType, strComm, strTerm, strProfile);
					break;
				// EPOCH XT
				case MellaRa.DeviceType.device_epochxt: 
					// ActiveSync branches never write m_DefaultBaudRate, so it keeps whatever
					// value an earlier configuration left in it.
					m_eCommType = MellaRa.DeviceCommType.ASYNC;
					deviceCommPointer = new ActiveSyncComm(eDeviceType);
					deviceCommPointer.ProductID = (long)MellaRa.DeviceID.EPOCHXT_PRODUCT_ID;
					deviceCommPointer.CmdTerminator = strTerm;
					// Here "Upgrade Device Software" maps to DevTools_FieldUpgrade rather than
					// DevTools_UpgradeDeviceSoftware, so a check for the latter returns false on
					// this model.
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_FieldUpgrade );
					m_hashtableDeviceCapability.Add("Editable Parameters", MellaRa.DeviceTools.DevTools_EditableParameters );
					m_hashtableDeviceCapability.Add("DGS Probe Library", MellaRa.DeviceTools.DevTools_DGSProbeLibrary );
					m_hashtableDeviceCapability.Add("Splash Screen", MellaRa.DeviceTools.DevTools_SplashScreen );
					m_hashtableDeviceCapability.Add("Remote Display", MellaRa.DeviceTools.DevTools_DashBoard );
					m_hashtableDeviceCapability.Add("Device Info", MellaRa.DeviceTools.DevTools_DeviceInfo );
					m_hashtableDeviceCapability.Add("Set Options Key", MellaRa.DeviceTools.DevTools_SetOptionsKey );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Database Backup/Restore", MellaRa.DeviceTools.DevTools_DatabaseBackup );
					m_hashtableDeviceCapability.Add("Remote Playback", MellaRa.DeviceTools.DevTools_RemotePlayback);
					m_hashtableDeviceCapability.Add("Measurement Setup", MellaRa.DeviceTools.DevTools_MeasurementSetup);
					break; 
				// EPOCH 1000
				case MellaRa.DeviceType.device_epoch1000:	
				// Three types share this branch, and all of them get the EPOCH1000 product ID.
				case MellaRa.DeviceType.device_epochAFD_PA:	
				case MellaRa.DeviceType.device_epoch1000i:	
					m_eCommType = MellaRa.DeviceCommType.ASYNC;
					deviceCommPointer = new ActiveSyncComm(eDeviceType);
					deviceCommPointer.ProductID = (long)MellaRa.DeviceID.EPOCH1000_PRODUCT_ID;
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_FieldUpgrade );
					m_hashtableDeviceCapability.Add("DGS Probe Library", MellaRa.DeviceTools.DevTools_DGSProbeLibrary );
					m_hashtableDeviceCapability.Add("Database Backup/Restore", MellaRa.DeviceTools.DevTools_DatabaseBackup );
					m_hashtableDeviceCapability.Add("Measurement Setup", MellaRa.DeviceTools.DevTools_MeasurementSetup );
					m_hashtableDeviceCapability.Add("Splash Screen", MellaRa.DeviceTools.DevTools_SplashScreen );
					m_hashtableDeviceCapability.Add("Device Info", MellaRa.DeviceTools.DevTools_DeviceInfo );
					m_hashtableDeviceCapability.Add("Remote Display", MellaRa.DeviceTools.DevTools_DashBoard );
					break;

					// EPOCH LTC RS232
				case MellaRa.DeviceType.device_epochltcolor: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					// The caller's strTerm is overwritten with CR LF before it is applied, so
					// whatever terminator was passed in is ignored for this model.
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_LTCUpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Editable Parameters", MellaRa.DeviceTools.DevTools_EditableParameters );
					m_hashtableDeviceCapability.Add("Database Backup/Restore", MellaRa.DeviceTools.DevTools_DatabaseBackup );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
				// EPOCH 600 RS232
				case MellaRa.DeviceType.device_epoch600: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_LTCUpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Database Backup/Restore", MellaRa.DeviceTools.DevTools_DatabaseBackup );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
				// EPOCH 650 RS232
				case MellaRa.DeviceType.device_epoch650: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
					// EPOCH 6LT RS232
				case MellaRa.DeviceType.device_epoch6lt: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 

				// 36DLP
				case MellaRa.DeviceType.device_36dlp:
				case MellaRa.DeviceType.device_37dlp:
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					// An empty profile string picks the port-only constructor. Any other value,
					// null included since null == "" is false, goes to the profile overload.
					deviceCommPointer = ((strProfile == "")? new SerialComm( strComm): new SerialComm( strComm, strProfile) );
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_MG2UpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Update Transducer Table", MellaRa.DeviceTools.DevTools_UpdateTransducerTable );
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
				// USB
				case MellaRa.DeviceType.device_mg2: 
				case MellaRa.DeviceType.device_27mg:
					ConfigureDeviceCapability_MG2DL_USB(eDeviceType, strComm, strTerm, strProfile);
					break;
				// No tools are added for these two types, so DeviceToolCapable returns false for
				// every tool and DeviceToolKey returns "".
				case MellaRa.DeviceType.device_35dl_rs232: 
				case MellaRa.DeviceType.device_35dlhp_rs232: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm	);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					break;
				case MellaRa.DeviceType.device_35: 
				case MellaRa.DeviceType.device_35dl: 
				case MellaRa.DeviceType.device_35dlhp: 
					ConfigureDeviceCapability_35DL_USB(eDeviceType, strComm, strTerm, strProfile);
					break;
				case MellaRa.DeviceType.device_38dlp: 
					ConfigureDeviceCapability_38DLP_USB(eDeviceType, strComm, strTerm, strProfile);
					break;
				case MellaRa.DeviceType.device_45mg: 
					ConfigureDeviceCapability_45MG_USB(eDeviceType, strComm, strTerm, strProfile);
					break;
				case MellaRa.DeviceType.device_38dlp_rs232: 
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm	);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("Update Transducer Table", MellaRa.DeviceTools.DevTools_UpdateTransducerTable );
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
				case MellaRa.DeviceType.device_25p:
				case MellaRa.DeviceType.device_25hpdlp:
				case MellaRa.DeviceType.device_25mmdlp:
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_MG2UpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Update Transducer Table", MellaRa.DeviceTools.DevTools_UpdateTransducerTable );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
				case MellaRa.DeviceType.device_25dlp:
				case MellaRa.DeviceType.device_25mxdlp:
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_MG2UpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					m_hashtableDeviceCapability.Add("Terminal", MellaRa.DeviceTools.DevTools_Terminal );
					m_hashtableDeviceCapability.Add("Text File Import", MellaRa.DeviceTools.DevTools_TextFileImport);
					break; 
				// 8500 DLP RS232
				case MellaRa.DeviceType.device_8500:
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 19200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "\r\n";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("Upgrade Device Software", MellaRa.DeviceTools.DevTools_MG2UpgradeDeviceSoftware );
					m_hashtableDeviceCapability.Add("Screen Capture", MellaRa.DeviceTools.DevTools_ScreenCapture );
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					break; 

					// 25DL RS232
				case MellaRa.DeviceType.device_25dl:
				case MellaRa.DeviceType.device_25dlhp:
				case MellaRa.DeviceType.device_25dlrr:
				case MellaRa.DeviceType.device_26xtdl:
				case MellaRa.DeviceType.device_26dlplus:
					m_eCommType = MellaRa.DeviceCommType.RS232;
					m_DefaultBaudRate = 9600;
					deviceCommPointer = new SerialComm(strComm);
					// These models get an empty terminator and 9600 baud.
					strTerm = "";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					// Only this branch and the 8000 branch write m_bFileDirectory; all other
					// branches leave it as it was.
					m_bFileDirectory = false;
					break; 
					
// 8000 RS232
				case MellaRa.DeviceType.device_8000:
					m_eCommType = MellaRa.DeviceCommType.RS232;
					// 1200 baud is the lowest rate set anywhere in this switch.
					m_DefaultBaudRate = 1200;
					deviceCommPointer = new SerialComm(strComm);
					strTerm = "";
					deviceCommPointer.CmdTerminator = strTerm;
					m_hashtableDeviceCapability.Add("WinXL", MellaRa.DeviceTools.DevTools_WinXL );
					m_bFileDirectory = false;
					break; 
				// deviceCommPointer is not replaced here, so a link built by an earlier call stays
				// in place.
				default: 
					m_eCommType = MellaRa.DeviceCommType.UNKNOWN;
					m_error = DeviceErrorFlag.ERROR_UNSPORTED;
					bRet = false;
					break; 
			}
			return bRet;
		}
		/// <summary>
		/// Upper-cases the name and tests substrings in a fixed order; the first match wins and 0
		/// means no match. Because "35" is tested before the EPOCH names, any name containing "35"
		/// resolves to the 35DL ID. "38DL PLUS" skips the MG2 and "35" tests and lands on D38DLP. A
		/// null name throws at ToUpper.
		/// </summary>
		public long GetDeviceID(string strDeviceName)
		{
			long nID = 0;
			strDeviceName = strDeviceName.ToUpper();
			if(strDeviceName.IndexOf("MG2")>-1 )
				nID = (long)MellaRa.DeviceID.DMG2_PRODUCT_ID;
			else if(strDeviceName.IndexOf("35")>-1 )
				nID = (long)MellaRa.DeviceID.D35DL_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH 4PLUS")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCH4PLUS_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH LT")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCHLT_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH XT")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCHXT_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH 1000")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCH1000_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH 600")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCH600_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH 650")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCH650_PRODUCT_ID;
			else if(strDeviceName.IndexOf("EPOCH 6LT")>-1 )
				nID = (long)MellaRa.DeviceID.EPOCH6LT_PRODUCT_ID;
			else if(strDeviceName.IndexOf("38DL PLUS")>-1 )
				nID = (long)MellaRa.DeviceID.D38DLP_PRODUCT_ID;
			else if(strDeviceName.IndexOf("45MG")>-1 )
				nID = (long)MellaRa.DeviceID.D45MG_PRODUCT_ID;
			else if(strDeviceName.IndexOf("27MG")>-1 )
				nID = (long)MellaRa.DeviceID.DMG2_PRODUCT_ID;
			else if(strDeviceName.IndexOf("38DLP")>-1 )
				nID = (long)MellaRa.DeviceID.D38DLP_PRODUCT_ID;
			return nID;
		}

		/// <summary>
		/// Hashtable.ContainsValue scans every entry, so the cost grows with the size of the table.
		/// </summary>
		public bool DeviceToolCapable(MellaRa.DeviceTools dtTool )
		{
			return m_hashtableDeviceCapability.ContainsValue( dtTool );
		}
		
		/// <summary>
		/// Does a reverse lookup from a tool to its display text and returns "" when the current
		/// model lacks the tool. A model can have the tool checked twice: once by the capability
		/// check and once by the scan. Each table built above holds one key per tool. If a tool
		/// ever had two keys, Hashtable enumeration order, not insertion order, would decide which
		/// one is returned.
		/// </summary>
		public string DeviceToolKey(MellaRa.DeviceTools dtTool )
		{
			string strRet = "";
			if ( DeviceToolCapable( dtTool ) == true)
			{
				IDictionaryEnumerator ide = m_hashtableDeviceCapability.GetEnumerator();
				while( ide.MoveNext() == true )
				{
					MellaRa.DeviceTools tool = (MellaRa.DeviceTools) ide.Value;
					if ( tool == dtTool )
					{
						// Stopping at the first match keeps the loop from running past the entry
						// it needs.
						strRet = ide.Key.ToString();
						break;
					}
				}
			}
			return strRet;
		}
		
		/// <summary>
		/// Only an RS232 link is configured. Every other link kind returns true without touching
		/// deviceCommPointer.
		/// </summary>
		public bool ConfigComm()
		{
			bool bRet = true;
			if ( m_eCommType == MellaRa.DeviceCommType.RS232 )
			{
				bRet = deviceCommPointer.Config();
			}
			return bRet;
				
		}

		/// <summary>
		/// The link's settings are read from and saved to the given profile. Non-RS232 links still
		/// return true untouched.
		/// </summary>
		public bool ConfigComm(string strProfile)
		{
			bool bRet = true;
			if ( m_eCommType == MellaRa.DeviceCommType.RS232 )
			{
				// ConfigFileName is set before Config runs, so the configuration uses the
				// profile's file.
				XmlProfile pro = new XmlProfile( strProfile );
				deviceCommPointer.ConfigFileName = pro.Name;
				bRet = deviceCommPointer.Config();
			}
			return bRet;
				
		}
		/// <summary>
		/// Any exception from Quit turns into false. That includes the one thrown when no link was
		/// ever created.
		/// </summary>
		public bool CloseDevice()
		{
			bool bReturn = false;
			try
			{
				deviceCommPointer.Quit();
				bReturn = true;
			}
			catch
			{
				bReturn = false;
			}		
			return bReturn;
		} 

		/// <summary>
		/// Returns "" for any model outside the Epoch 4 flaw-detector group, without talking to the
		/// device.
		/// </summary>
		public string GetLanguage()
		{
			string strRet = "";
			if ( MellaRa.DeviceProperty.IsEpoch4FlawDetector( m_deviceType ) )
			{
				strRet = GetEPLanguage();
			}

			return strRet;
		}
		/// <summary>
		/// Returns "" when the link is closed. Otherwise it resets and clears the receive side,
		/// sends "LE?", waits 100 ms, sets CR LF as the end marker and returns the receive buffer.
		/// </summary>
		private string GetEPLanguage()
		{
			string strRet = "";
			string strLanguageTag = "\r\n";

			if ( deviceCommPointer.IsOpen )
			{
				// Clearing before the send keeps an earlier reply from being read as the answer to
				// this query.
				deviceCommPointer.RxDataUpdate("");
				deviceCommPointer.Clear();
				deviceCommPointer.Send("LE?");
				System.Threading.Thread.Sleep(100);
				deviceCommPointer.m_strEndRec = strLanguageTag;
				strRet = deviceCommPointer.RxBuffer();
				string strStatus = deviceCommPointer.GetStatus();
			}
			return strRet;
		}
		/// <summary>
		/// Returns true when str appears anywhere in the version text. For example, "VER C" matches
		/// any version string containing it. Non-Epoch-4 models always return false without reading
		/// the version.
		/// </summary>
		public bool ValidateVersion(string str)
		{
			bool bRet = false;
			if ( MellaRa.DeviceProperty.IsEpoch4FlawDetector( m_deviceType ) )
			{
				string strVersion = ReadEpochVersion();
				bRet = (strVersion.IndexOf(str)>-1)? true: false;
			}
			return bRet;
		}

		/// <summary>
		/// Hands out the stored array itself, so callers see and share the same buffer.
		/// </summary>
		public byte[] GetRawData()
		{
			return m_byteData;
		}
		/// <summary>
		/// Returns a three-element array. Epoch 4-family models fill only index 0. The listed types
		/// return all zeros without querying the device. Types not listed, such as the 37DLP or
		/// 38DLP, take whatever array ReadThkGageAvailableMem returns, whose length is set there.
		/// </summary>
		public int[] DeviceAvailableMem()
		{
			int[] nList = new int[3];
			switch( m_deviceType )
			{
				case MellaRa.DeviceType.device_epoch4:
				case MellaRa.DeviceType.device_epoch4plus:
				case MellaRa.DeviceType.device_epochlt :
				case MellaRa.DeviceType.device_epoch4b :
					// The USB flag tells the memory read which kind of link it is using.
					nList[0] = ReadEpochAvailableMem( (m_eCommType == MellaRa.DeviceCommType.USB ) );
					break;
				case MellaRa.DeviceType.device_epochltcolor	: 
				case MellaRa.DeviceType.device_epoch600		:
				case MellaRa.DeviceType.device_epoch650		:
				case MellaRa.DeviceType.device_epoch6lt		:
				case MellaRa.DeviceType.device_36dlp			:
				case MellaRa.DeviceType.device_8500			:
				case MellaRa.DeviceType.device_epochxt			:
				case MellaRa.DeviceType.device_epochAFD_PA		:
				case MellaRa.DeviceType.device_epoch1000		:
				case MellaRa.DeviceType.device_epoch1000i		:
				case MellaRa.DeviceType.device_25dl			:
				case MellaRa.DeviceType.device_25dlrr			:
				case MellaRa.DeviceType.device_26xtdl			:
				case MellaRa.DeviceType.device_26dlplus		:
				case MellaRa.DeviceType.device_8000			:
				case MellaRa.DeviceType.device_unknown			:
					break;
				default:
					nList = ReadThkGageAvailableMem();
					break;
			}
			return nList;
		}

		/// <summary>
		/// Leaves UploadRet false when the file is missing or the model has no custom language.
		/// m_error is not set on either path, but the completion flag is still raised.
		/// </summary>
		public void UploadLanguageFile()
		{
			bool bRet = false;

			System.IO.FileInfo fi = new System.IO.FileInfo( m_strUploadFile);
			if ( fi.Exists )
			{
				// The stream is opened before the language check, so it is also opened and closed
				// for models that never write.
				System.IO.FileStream FS = new System.IO.FileStream(m_strUploadFile, System.IO.FileMode.Open);
				if ( MellaRa.DeviceProperty.DeviceHasCustomLanguage(m_deviceType))
				{
					System.IO.StreamReader SR = new System.IO.StreamReader( FS );
					bRet = WriteThkLanguageFile( SR);
					SR.Close();
				}
				FS.Close();
			}
			// The result is stored before the flag is raised, so anything waiting on
			// m_bUploadCompleted finds UploadRet already set.
			UploadRet = bRet;
			m_bUploadCompleted = true;
		}

		/// <summary>
		/// Works like UploadLanguageFile but gates on DeviceHasSetups and writes an application
		/// setup.
		/// </summary>
		public void UploadAppSetup()
		{
			bool bRet = false;
			System.IO.FileInfo fi = new System.IO.FileInfo( m_strUploadFile);
			if ( fi.Exists )
			{
				System.IO.FileStream FS = new System.IO.FileStream(m_strUploadFile, System.IO.FileMode.Open);
				if ( MellaRa.DeviceProperty.DeviceHasSetups(m_deviceType))
				{
					System.IO.StreamReader SR = new System.IO.StreamReader( FS );
					bRet = WriteThkAppSetup( SR);
					SR.Close();
				}
				FS.Close();
			}
			UploadRet = bRet;
			m_bUploadCompleted = true;
		}
		/// <summary>
		/// For the NW_RAIL OEM it builds the date from the gauge's own clock and sends
		/// FILEOVERWRITE. Otherwise it stamps the host's current time and sends FILEWRITE. A
		/// successful send is followed by refreshing the file name and then the probe list. The
		/// "GageDate" Add throws if that key is already in m_hashtableUploadFile, so the table must
		/// not already hold it.
		/// </summary>
		public void UploadDatabase()
		{
			bool bRet = false;
			DateTime dtStartTime = System.DateTime.Now;
			// A reply that Convert.ToInt32 cannot parse throws here, before anything is sent.
			MellaRa.OEM_LIST eOEM = (MellaRa.OEM_LIST)Convert.ToInt32(ReadOEMVersion());
			if ( eOEM == MellaRa.OEM_LIST.NW_RAIL )
			{
				// Get the Hour, min, date, year, from the 36DL.DB
				string strData = this.GetResponseFromCommand("param_Month?");
				// Each empty reply falls back to a default. If every reply is empty, the date
				// becomes 1 Jan 2007, 12:00:00.
				int nMonth = ( strData !=  "")? Convert.ToInt32( strData) : 1;

				strData = this.GetResponseFromCommand("param_Date?");
				int nDate = ( strData !=  "")? Convert.ToInt32( strData) : 1;

				strData = this.GetResponseFromCommand("param_Year?");
				int nYear = ( strData !=  "")? Convert.ToInt32( strData) : 2007;

				strData = this.GetResponseFromCommand("param_Hour?");
				int nHour = ( strData !=  "")? Convert.ToInt32( strData) :12;

				strData = this.GetResponseFromCommand("param_Minute?");
				int nMin = ( strData !=  "")? Convert.ToInt32( strData) : 0;

				// Out-of-range parts throw ArgumentOutOfRangeException. For example, month 13 or a
				// date of 31 in a 30-day month would throw.
				dtStartTime = new DateTime(nYear, nMonth , nDate, nHour , nMin, 0);
				m_hashtableUploadFile.Add("GageDate", dtStartTime);
				bRet = deviceCommPointer.Send("FILEOVERWRITE", m_hashtableUploadFile);
			}
			else
			{
				m_hashtableUploadFile.Add("GageDate", dtStartTime);
				bRet = deviceCommPointer.Send("FILEWRITE", m_hashtableUploadFile);
			}

			if ( bRet == true )	// File transmition success
			{
				// Since bRet is true here, &= works the same as a plain assignment.
				bRet &= deviceCommPointer.Update("param_FileName");
				if ( bRet == true )	// File Open
				{
					// The 100 ms pause separates the file-name refresh from the probe-list
					// refresh.
					System.Threading.Thread.Sleep(100);
					bRet &= deviceCommPointer.Update("param_ProbeList");
					if ( bRet == false )
					{
						m_error = DeviceErrorFlag.ERROR_UPDATE_PROBE_LIST;
					}
				}
				else // File Open fails
				{
					// Recovery path: reinitialize, wait 500 ms and refresh the file name twice.
					// Only the second result counts.
					deviceCommPointer.GetLormeFen().Init();
					System.Threading.Thread.Sleep(500);
					bRet = deviceCommPointer.Update("param_FileName");
					bRet = deviceCommPointer.Update("param_FileName");
					if ( bRet == true )	// File Open
					{
						System.Threading.Thread.Sleep(100);
						bRet &= deviceCommPointer.Update("param_ProbeList");
						if ( bRet == false )
						{
							m_error = DeviceErrorFlag.ERROR_UPDATE_PROBE_LIST;
						}
					}
					else
					{
						// When the retry also fails, the probe list is never requested.
						m_error = DeviceErrorFlag.ERROR_UPDATE_FILE_LIST;
					}
				}
			}
			else // File transmition fails
			{
				// On a failed send, the adapter's own error flag decides which error is recorded;
				// anything not listed becomes ERROR_WRITING.
				switch( deviceCommPointer.xtAdapter.ErrorFlag )
				{
					case CEAdapter.CEAdapterError.ERROR_FILE_NOT_COMPATIBLE :
						m_error = DeviceErrorFlag.ERROR_FILE_NOT_COMPATIBLE_WITH_GAGE_VERSION;
						break;
					case CEAdapter.CEAdapterError.ERROR_OEM_TYPES_DO_NOT_MATCH :
						m_error = DeviceErrorFlag.ERROR_OEM_TYPES_DO_NOT_MATCH;
						break;
					default :
						m_error = DeviceErrorFlag.ERROR_WRITING;	
						break;
				}
			}
			UploadRet = bRet;
			m_bUploadCompleted = true;
		}
		/// <summary>
		/// Checks device memory, opens the file and picks a writer by type. nStart begins at 10 and
		/// becomes 101 when the version contains "VER C"; only the Epoch 4 writer uses it. Types
		/// with no case, such as the 25DL or EPOCH XT, end with UploadRet false and no m_error set.
		/// </summary>
		public void UploadCreateFile()
		{
			bool bRet = false;

			int nDeviceMem = 0;
			int nStart = 10;

			System.IO.FileInfo fi = new System.IO.FileInfo( m_strUploadFile);
			if ( fi.Exists )
			{
				if ( IsEpoch4FlawDetector == true)
				{
					if( ValidateVersion("VER C") == true )
						nStart+=91;
					// Epoch 4 models compare the device's free memory against m_nFileSize, not
					// against the length of the file on disk.
					nDeviceMem = ReadEpochAvailableMem( (m_eCommType == MellaRa.DeviceCommType.USB ) );
				}
				else
				{
					// For all other models the memory equals m_nFileSize, so the check below
					// passes unless the int cast changes the value.
					nDeviceMem = (int)m_nFileSize;
				}
				// The length on disk is recorded separately from m_nFileSize, which is the value
				// used in the memory check.
				m_nUploadFileLength = fi.Length;
				if ( nDeviceMem >= m_nFileSize )
				{
					System.IO.FileStream FS = new System.IO.FileStream(m_strUploadFile, System.IO.FileMode.Open);
					System.IO.BinaryReader BR = new System.IO.BinaryReader( FS );

					switch( m_deviceType )
					{
						case MellaRa.DeviceType.device_epoch4:	
						case MellaRa.DeviceType.device_epoch4plus:	
						case MellaRa.DeviceType.device_epochlt	:
						case MellaRa.DeviceType.device_epoch4b	:
							bRet = WriteEpochFile(BR, (m_eCommType == MellaRa.DeviceCommType.USB ), nStart, m_nUploadFileNum);
							break;
						case MellaRa.DeviceType.device_epochltcolor: 
						case MellaRa.DeviceType.device_epoch600: 
						case MellaRa.DeviceType.device_epoch650: 
						case MellaRa.DeviceType.device_epoch6lt: 
							// SR is declared in this case and reused by the later cases, because
							// all switch sections share one scope.
							System.IO.StreamReader SR = new System.IO.StreamReader( FS );
							bRet = WriteCompactFlawDetectorFile( SR, false);
							SR.Close();
							break;
						case MellaRa.DeviceType.device_36dlp:
						case MellaRa.DeviceType.device_37dlp:
						case MellaRa.DeviceType.device_mg2:		// USB		
						case MellaRa.DeviceType.device_27mg:		// USB		
						case MellaRa.DeviceType.device_35:		// USB	
						case MellaRa.DeviceType.device_35dl:		// USB
						case MellaRa.DeviceType.device_35dlhp:		// USB		
						case MellaRa.DeviceType.device_25p:	
						case MellaRa.DeviceType.device_25dlp:	
						case MellaRa.DeviceType.device_25hpdlp:
						case MellaRa.DeviceType.device_25mmdlp:
						case MellaRa.DeviceType.device_25mxdlp:
						case MellaRa.DeviceType.device_8500:
							SR = new System.IO.StreamReader( FS );
							bRet = WriteThkFile( SR, false);
							SR.Close();
							break;
						case MellaRa.DeviceType.device_38dlp:		// USB
						case MellaRa.DeviceType.device_38dlp_rs232:
							SR = new System.IO.StreamReader( FS );
							// The 38DLP and 45MG pass true to WriteThkFile, while the MG2, 35 and
							// 25 families pass false.
							bRet = WriteThkFile( SR, true);
							SR.Close();
							System.Threading.Thread.Sleep(500);
							break;
						case MellaRa.DeviceType.device_45mg:		// USB
							SR = new System.IO.StreamReader( FS );
							bRet = WriteThkFile( SR, true);
							SR.Close();
							System.Threading.Thread.Sleep(500);
							break;
						case MellaRa.DeviceType.device_35dl_rs232:
						case MellaRa.DeviceType.device_35dlhp_rs232:
							SR = new System.IO.StreamReader( FS );
							// The 35DL RS232 variants use a separate writer from the USB 35
							// models.
							bRet = WriteThkFileRS232( SR, true);
							SR.Close();
							break;
					}
					// This close covers the Epoch 4 branch and the types with no case, which never
					// close a reader. Where a reader was already closed, closing the stream again
					// does nothing.
					FS.Close();
				}
				else
				{
					// On this path nothing is opened or written, and UploadRet stays false.
					m_error = DeviceErrorFlag.NOT_ENOUGH_MEM;
				}
			}
			else
			{
				m_error = DeviceErrorFlag.ERROR_OPEN_FILE;
			}
			UploadRet = bRet;
			// The completion flag follows UploadRet here too, and then comes a final 100 ms pause.
			m_bUploadCompleted = true;
			System.Threading.Thread.Sleep(100);
		}
	}
}
