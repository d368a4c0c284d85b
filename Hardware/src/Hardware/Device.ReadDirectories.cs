#define PAN_NX//Application LannoDor NX
namespace Hardware
{
	using System;
	using System.IO.Ports;
	using System.Threading;
	using System.Text.RegularExpressions;
	using System.Collections;
	using System.Resources;

#if PAN_NX
	using PasswordDatabase;
#endif
	using MellaRa;

	/// <summary>
	/// Instrument with a Windows-based or other OS on-board with
	/// communication of commands and responses over USB or serial link.
	/// </summary>
	public partial class Device : Device_Interface
	{
		/// <summary>
		/// Read language information from the EPOCH4 Plus gage.
		/// </summary>
		/// <param name="CustomLangInfoCol">Return parameter.  Data read from gage will be saved to this parameter.</param>
		/// <returns>Returns success status.
		/// 0 - OK
		/// -1 - Fail
		/// </returns>
		private int ReadGageLanguageDir(CThkLangInfoCollection CustomLangInfoCol)
		{
			string strRead = "";        //string to save readings
			string strOK = "OK\r\n";
			int nCount = 0;
			Regex r;
			string[] oSplit;
			int nIndex;

			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.RxDataUpdate("");   //clear out
				deviceCommPointer.Clear();
				deviceCommPointer.Send("LANGUAGEFILEDIR?");
				Thread.Sleep(100);

				Regex oOKRegex = new Regex(strOK);
				deviceCommPointer.m_strEndRec = strOK;
				strRead = deviceCommPointer.RxBuffer();
				string strStat = deviceCommPointer.GetStatus();
			}
			else
				return -1;

			if (strRead.Length == 0)
			{
				return -1;
			}

			nCount = 0;
			r = new Regex("\r\n");
			oSplit = r.Split(strRead);

			nIndex = -1;
			CustomLangInfoCol.Clear();
			CustomLangInfoCol.Data = strRead;

			if (oSplit[1].IndexOf("SOBLANGUAGE_DIR") < 0)
				return -1;

			for (int i = 2; i < oSplit.Length; i++)
			{
				nIndex = oSplit[i].IndexOf("LFD");
				if (nIndex >= 0)
				{
					try
					{
						nCount++;
						string strFilename = oSplit[i].Substring(nIndex + 3, 16);
						string strWritetime = oSplit[i].Substring(nIndex + 19, 6);
						string strLang = oSplit[i].Substring(nIndex + 25, 2);
						string strCountry = oSplit[i].Substring(nIndex + 27, 2);
						string strSystem = oSplit[i].Substring(nIndex + 29, 1);

						CGageLanguageInfo oGLangInfo = new CGageLanguageInfo(strFilename, strWritetime, strLang, strCountry, strSystem);
						CustomLangInfoCol.Add(oGLangInfo);
					}
					catch (System.Exception ex)
					{
						string strErr = ex.ToString();
						throw ex;
					}
				}
			}

			return 0;
		}


		/// <summary>
		/// Read the DGS probe library.
		/// </summary>
		/// <returns>Returns a Hashtable with the request and response.</returns>
		/// <remarks>This will only work against flaw detectors.</remarks>
		public Hashtable ReadDGSProbeLibrary()
		{
			Hashtable htResults = new Hashtable();
			string dgsLib;
			if (MellaRa.DeviceProperty.DeviceHasProbeLibrary(m_deviceType))
			{
				if (m_eCommType == DeviceCommType.ASYNC)
				{
					htResults = ReadEpochXTDGSProbeLibrary();
				}
				else
				{
					dgsLib = ReadEPDGSProbeLibrary();
					htResults.Add("DGSPROBELIBRARY", dgsLib);
				}
			}
			return htResults;
		}

		/// <summary>
		/// Read DGS Prove Library.
		/// </summary>
		/// <returns>Hashtable with request, response, and SAW failure status.</returns>
		private Hashtable ReadEpochXTDGSProbeLibrary()
		{
			deviceCommPointer.SendRequest("PE?");

			Thread.Sleep(100);
			deviceCommPointer.m_strEndRec = m_strOK;
			Hashtable oHT = deviceCommPointer.RxHtBuffer();
			string strStat = deviceCommPointer.GetStatus();

			return oHT;
		}

		/// <summary>
		/// The Epoch XT DGS Probe library has extra characters.  This
		/// must be filtered before processing.
		/// </summary>
		/// <returns></returns>
		private string ReadEPDGSProbeLibrary()
		{
			string strRead = "";

			string strOK = "\r\nOK";
			//pad strOK with spaces to ensure that there is no false positive
			strOK = strOK.PadRight(89);

			//signify the end of the data
			strOK += "\r\n";

			if (deviceCommPointer.IsOpen == true)
			{
				int restore_timeout = deviceCommPointer.TimeOut;
				deviceCommPointer.TimeOut = 50;
				deviceCommPointer.RxDataUpdate("");   //clear out

				//make sure units are "mm"
				deviceCommPointer.Clear();
				deviceCommPointer.Send("UT?");
				Thread.Sleep(10);
				deviceCommPointer.m_strEndRec = "\r\n";
				strRead = deviceCommPointer.RxBuffer();
				if (strRead.IndexOf("us") < 0)    //not micro seconds
				{
					//send request
					deviceCommPointer.Send("PE?");
					Thread.Sleep(100);
					deviceCommPointer.m_strEndRec = strOK;
					strRead = deviceCommPointer.RxBuffer();
					string strStat = deviceCommPointer.GetStatus();
				}
				else
				{
					strRead = "ER: us UNITS";
				}
				deviceCommPointer.TimeOut = restore_timeout;
			}
			return strRead;
		}

		/// <summary>
		/// Read the DGS probe file.
		/// </summary>
		/// <param name="p">Value placed inside the brackets of the read DGS probe request.</param>
		/// <returns>Returns a Hashtable with the request, response and SAW failure status.</returns>
		public Hashtable ReadDGSProbe(string p)
		{
			deviceCommPointer.SendRequest("PROBEREAD?" + p);
			Thread.Sleep(100);
			deviceCommPointer.m_strEndRec = m_strOK;
			Hashtable oHT = deviceCommPointer.RxHtBuffer();
			string strStat = deviceCommPointer.GetStatus();

			return oHT;
		}

		/// <summary>
		/// Indicates whether the specified probe name exists
		/// </summary>
		/// <param name="strProbeName"></param>
		/// <returns>True if the probe name exists</returns>
		public bool ProbeNameExists(string strProbeName)
		{
			bool bReturn = false;
			if (MellaRa.DeviceProperty.IsWindowsCeFlawDetector(m_deviceType))
			{
				bReturn = deviceCommPointer.SendRequest("PROBEEXIST? " + strProbeName);
			}

			return bReturn;
		}

		/// <summary>
		/// Read the flaw detector's file directory.  This directory includes JSupplementInfo and JSignalInfo regardless if JDetails is on.
		/// </summary>
		/// <returns>Returns the directory in a string array.</returns>
		public string[] ReadDeviceDirectory()
		{
			string[] aOut = null;
			EP4FileInfoCollection eColInfo = DeviceDirectory;
			if (eColInfo != null)
			{
				int nCount = eColInfo.Count;
				aOut = new string[nCount];

				int j = 0;
				foreach (EP4FileInfo oInfo in eColInfo)
				{
					aOut[j] = oInfo.FullName.Trim();
					j++;
				}
			}

			return aOut;
		}


		/// <summary>
		/// Read the EpochXT gages jet directory for full filenames, notes, lastwrite time
		/// </summary>
		/// <returns></returns>
		public string[] ReadJDDeviceDirectory()
		{
			EP4FileInfoCollection eColInfo = JDDeviceDirectory;
			int count = eColInfo.Count;
			string[] aOut = new string[count];
			int j = 0;
			foreach (EP4FileInfo oInfo in eColInfo)
			{
				aOut[j] = oInfo.FullName.Trim() + "\t";
				aOut[j] += oInfo.Note.Trim() + "\t";
				aOut[j] += oInfo.WriteTime.Trim();
				j++;
			}

			return aOut;
		}



		/// <summary>
		/// Read the flaw detector's file directory using the comma separator.
		/// </summary>
		/// <returns>Returns a string of the directory with commas as separators.</returns>
		/// <remarks>This function should be deprecated eventually in favor of one that uses enumerators.</remarks>
		public string ReadDeviceDirectory_CommaSep()
		{
			return ReadDeviceDirectory_CharSep(',');
		}

		/// <summary>
		/// Read the flaw detector's file directory using any character separator.
		/// </summary>
		/// <param name="cSeparator">Character separator used for list.</param>
		/// <returns>Returns a string with the separator where you want it.</returns>
		/// <remarks>This function should be deprecated eventually in favor of one that uses enumerators.</remarks>
		public string ReadDeviceDirectory_CharSep(char cSeparator)
		{
			EP4FileInfoCollection eColInfo = DeviceDirectory;
			string strOut = "";

			if (eColInfo != null)
			{
				foreach (EP4FileInfo oInfo in eColInfo)
				{
					strOut += oInfo.FullName.Trim() + cSeparator.ToString();
				}

				//take off last character
				if (strOut.Length > 1)
				{
					strOut = strOut.Substring(0, strOut.Length - 1);
				}
			}

			return strOut;
		}


		/// <summary>
		/// Reads the on-screen sign-on screen.
		/// </summary>
		/// <returns>Returns a Hashtable with the request, response, and SAW failure status.</returns>
		public Hashtable ReadSplashScreen()
		{
			Hashtable oHT = new Hashtable();
			if (IsWindowsCeFlawDetector == true)
			{
				oHT = ReadXTSplashScreen();
			}
			else if (IsCompactFlawDetector == true)
			{
				string str = ReadLTCSplashScreen();
				oHT.Add(m_deviceType.ToString(), str);
			}

			return oHT;
		}

		private string ReadLTCSplashScreen()
		{
			deviceCommPointer.Clear();
			deviceCommPointer.Send("OWNERINFOREAD?");
			Thread.Sleep(500);
			deviceCommPointer.m_strEndRec = "OK";

			return deviceCommPointer.RxBuffer();
		}

		/// <summary>
		/// Reads the on-screen XT Series sign-on screen.
		/// </summary>
		/// <returns>Returns a Hashtable with the request, response, and SAW failure status.</returns>
		private Hashtable ReadXTSplashScreen()
		{
			Hashtable oHT = new Hashtable();
			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.RxDataUpdate("");   //clear out

				deviceCommPointer.Clear();
				deviceCommPointer.SendRequest("SPLASHSCREEN?");
				Thread.Sleep(100);
				deviceCommPointer.m_strEndRec = m_strOK;
				oHT = deviceCommPointer.RxHtBuffer();
			}

			return oHT;
		}

		/// <summary>
		/// Read the version information from the flaw detector.  This will return the information for the device and each circuit board in the device.
		/// </summary>
		/// <returns>Returns an instance of the CGageVersionInfo class.</returns>
		/// <remarks>As of 9/1/2010, this function will only supply accurate mainboard versions.  A seperate one should be run to recieve accurate OEM versions and any higher/in-progress versions.  The reason for this is that the OEM version can not be increased without risking the batch checksum.</remarks>
		public CGageVersionInfo ReadDeviceVersion()
		{
			string strDeviceVersionInformation = "";

			Thread.Sleep(100);

			if (IsFlawDetector)
			{
				if (IsWindowsCeFlawDetector)
				{
					int old_retry = deviceCommPointer.ReadingRetray;    //so we dont hang
					deviceCommPointer.ReadingRetray = 10;
					Thread.Sleep(100);
					SendString("param_VER?");
					strDeviceVersionInformation = GetResponce("");
					deviceCommPointer.ReadingRetray = old_retry;
				}
				else if (IsEpoch4FlawDetector)
				{
					strDeviceVersionInformation = ReadEpochVersion();
				}
				else	//is original Epoch
				{
					deviceCommPointer.Send("GAGEINFO?");
					Thread.Sleep(500);

					string str = "OK";
					deviceCommPointer.m_strEndRec = str;
					string strRead = deviceCommPointer.RxBuffer();
					if (strRead.IndexOf("GI0") > 0)
						strDeviceVersionInformation = strRead;
				}
			}
			//NOT FLAW DETECTORS
			else
			{
				deviceCommPointer.Send("GAGEINFO?");
				Thread.Sleep(500);

				string str = "OK";
				deviceCommPointer.m_strEndRec = str;
				string strRead = deviceCommPointer.RxBuffer();
				if (strRead.IndexOf("GI0") > 0)
					strDeviceVersionInformation = strRead;
			}

			deviceCommPointer.Clear();

			return new CGageVersionInfo(m_deviceType, strDeviceVersionInformation);
		}

		private string ReadEpochModel()
		{
			int count = 0;
			string m_strModel = "";
			while (m_strModel.IndexOf("EP") < 0 && count < 5)
			{
				m_strModel = "";
				deviceCommPointer.Clear();
				deviceCommPointer.Send("ML?");
				Thread.Sleep(100);

				m_strModel = deviceCommPointer.RxBuffer();
				count++;
			}

			return m_strModel;
		}

		private string ReadEpochVersion()
		{
			int count = 0;
			string m_strVersion = "";
			int retray = deviceCommPointer.ReadingRetray;
			deviceCommPointer.ReadingRetray = 2;
			while (m_strVersion.IndexOf("VER") < 0 && count < 5)
			{
				m_strVersion = "";
				deviceCommPointer.Clear();
				deviceCommPointer.Send("VN?");
				Thread.Sleep(100);

				m_strVersion = deviceCommPointer.RxBuffer();
				count++;
			}
			deviceCommPointer.ReadingRetray = retray;
			return m_strVersion;
		}

		public string ReadOEMVersion()
		{
			string oemVersion = "0";
			if (IsWindowsCeFlawDetector == true)
			{
				bool status = false;
				if (m_strFTPInfo == null)
				{
					deviceCommPointer.Clear();
					status = deviceCommPointer.SendRequest("OEM?");
					if (status)
					{
						Thread.Sleep(10);
						oemVersion = deviceCommPointer.RxBuffer();
					}
				}
				else
				{
					if (m_strFTPInfo[1] == null || m_strFTPInfo[1].Trim() == "")
					{
						deviceCommPointer.Clear();
						status = deviceCommPointer.SendRequest("OEM?");
						if (status)
						{
							Thread.Sleep(100);
							m_strFTPInfo[1] = deviceCommPointer.RxBuffer();
						}
					}

					oemVersion = m_strFTPInfo[1];
				}
			}
			return oemVersion;
		}

		/// <summary>
		/// Read version information from the SQL database.
		/// </summary>
		/// <returns></returns>
		public string ReadDatabaseVersion()
		{
			string oemVersion = "0";
			if (IsWindowsCeFlawDetector == true)
			{
				deviceCommPointer.Clear();
				deviceCommPointer.SendRequest("DBVERSION?");
				Thread.Sleep(10);
				oemVersion = deviceCommPointer.RxBuffer();
			}
			return oemVersion;
		}
		
		/// <summary>
		/// Read the available memory in the EPOCH4 gage.
		/// </summary>
		/// <param name="bEP4Plus"></param>
		/// <returns></returns>
		private int ReadEpochAvailableMem(bool bEP4Plus)
		{
			int nFileSize = 0;
			string strRead = "";        //string to save readings
			string strProcon = "MEMAVAILABLE";

			deviceCommPointer.RxDataUpdate("");   //clear out

			try
			{
				deviceCommPointer.Clear();
				deviceCommPointer.Send("MEMAVAILABLE? ");
				Thread.Sleep(100);
				deviceCommPointer.m_strEndRec = strProcon;
				strRead = deviceCommPointer.RxBuffer();
				if (strRead.Length == 0)
				{
					nFileSize = -1;
				}
				else
				{
					Regex r = new Regex(strProcon);
					string[] oSplit = r.Split(strRead);

					if( oSplit[1] != null )
					{
						if (oSplit[1].Length > 8)
						{
						   nFileSize = System.Convert.ToInt32(oSplit[1].Substring(1, 8), 16);
						}
					}
				}
			}
			catch (Exception ex)
			{
				string strErr = ex.ToString();
			}

			deviceCommPointer.Clear();
			return nFileSize;
		}

		/// <summary>
		/// Read the size of the specified file from the EPOCH4 gage.
		/// </summary>
		/// <param name="nFile"></param>
		/// <param name="bEP4Plus"></param>
		/// <returns></returns>
		private int ReadEpochFileSize(int nFile, bool bEP4Plus)
		{
			int nFileSize = 0;
			string strRead = "";        //string to save readings
			string strCreateTime = "FILESIZE";

			deviceCommPointer.RxDataUpdate("");   //clear out

			deviceCommPointer.Clear();
			try
			{
				deviceCommPointer.Clear();
				deviceCommPointer.Send("EF " + nFile.ToString());
				Regex r = new Regex(strCreateTime);
				deviceCommPointer.m_strEndRec = "\r\n";
				strRead = deviceCommPointer.RxBuffer();
				if (strRead.Length == 0)
					return -1;

				string[] oSplit = r.Split(strRead);


				if (oSplit[1].Length > 8)
				{
				   nFileSize = System.Convert.ToInt32(oSplit[1].Substring(1, 8), 16);
				}
				else
				{
					deviceCommPointer.Clear();
					nFileSize = -1;
				}
			}
			catch (Exception ex)
			{
				string strErr = ex.ToString();
				nFileSize = -1;
			}

			return nFileSize;
		}

		/// <summary>
		/// Read file information from the gage in a serial only optimized format
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <returns></returns>
		private int ReadGageFileInfoRS232(EP4FileInfoCollection EP4FileInfoCol)
		{
			string strRead = "";        //string to save readings
			m_strOK = "OK\r\n";
			deviceCommPointer.CmdTerminator = "\r\n";       //EPOCH4
			int nCount = 0;

			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.RxDataUpdate("");   //clear out
				deviceCommPointer.Clear();
				SendRS232Command("FILEDIR?", ref strRead);
				Regex oOKRegex = new Regex(m_strOK);
				deviceCommPointer.m_strEndRec = m_strOK;
				string temp = strRead.Replace("\r\n", "");
				if (temp == "OK" || temp == "")
				{
					strRead = deviceCommPointer.RxBuffer();
				}
				string strStat = deviceCommPointer.GetStatus();
			}
			else
			{
				return 0;	//cant proceed without a port, may as well kick back
			}

			#region rx OK for sure, lets construct the EP4FileInfoCollection

			int nErrorState = 0;
			if (strRead.Length == 0)
			{
				nErrorState = -1;
			}
			else
			{
				nCount = 0;
				Regex regex;
				regex = new Regex("\r\n");
				char strStartChar = ObtaLio.CPacketCheckSum.STX;
				int nStartIndex = strRead.IndexOf(strStartChar);
				if (nStartIndex > -1)
				{
					strRead = strRead.Substring(nStartIndex);
				}
				EP4FileInfoCol.Clear();
				string[] r = regex.Split(strRead);
				if (r[1].IndexOf("SOBDIR") > -1)        //Might be the only difference between Carbine and Epoch4+
				{
					int nWriteTimeIndex = -1;
					int nFNIndex = -1;
					for (int i = 2; i < r.Length; i++)
					{
						nFNIndex = r[i].IndexOf("FNA");
						if (nFNIndex < 0)
							continue;
						else
						{
							try
							{
								nCount++;
								EP4FileInfo oEP4FileInfo = new EP4FileInfo(r[i].Substring(nFNIndex + 3), nWriteTimeIndex, "", "", "");
								EP4FileInfoCol.Add(oEP4FileInfo);
							}
							catch (Exception ex)
							{
								string strErr = ex.ToString();
								throw ex;
							}
						}
					}
				}
				else
				{
					nErrorState = -1;
				}
			}

			return nErrorState;

			#endregion

		}

		/// <summary>
		/// Read file information using JetDirectory
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <returns></returns>
		private int ReadJDGageFileInfo(EP4FileInfoCollection EP4FileInfoCol)
		{
			return ReadGageFileInfo(EP4FileInfoCol, true);
		}



		/// <summary>
		/// Read File Information
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <returns></returns>
		private int ReadGageFileInfo(EP4FileInfoCollection EP4FileInfoCol)
		{
			return ReadGageFileInfo(EP4FileInfoCol, false);
		}

		/// <summary>
		/// Read the File Information
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <param name="bJDFull"></param>
		/// <returns></returns>
		private int ReadGageFileInfo(EP4FileInfoCollection EP4FileInfoCol, bool bJDFull)
		{
			string strRead = "";        //string to save readings
			m_strOK = "OK\r\n";
			deviceCommPointer.CmdTerminator = "\r\n";       //EPOCH4 Plus and Server

			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.RxDataUpdate("");   //clear out
				deviceCommPointer.Clear();
				Clear38Port();                  // For DLP - this will cause problem for other gages
				//Send FileDir
				string strCommand = bJDFull ? "FILEDIRFULL?" : "FILEDIR?";
				deviceCommPointer.Send(strCommand);

				Thread.Sleep(MellaRa.DeviceProperty.DirectoryReadWaitTime(m_deviceType));
				Regex oOKRegex = new Regex(m_strOK);
				deviceCommPointer.m_strEndRec = m_strOK;
				strRead = deviceCommPointer.RxBuffer();
				string temp = strRead.Replace("\r\n", ""); //drop the CRLF

				if (temp == "OK" || temp == "")
				{
					strRead = deviceCommPointer.RxBuffer();
				}
				if (strRead.IndexOf(m_strOK) < 0)
				{	//something happened that caused bad sync
					if (m_deviceType == MellaRa.DeviceType.device_38dlp || m_deviceType == MellaRa.DeviceType.device_45mg)
					{
						Thread.Sleep(100);
						strRead = deviceCommPointer.RxBuffer();
					}
					else
					{
						return -1;
					}
				}
			}
			else
			{
				return -1;      //to indicate not able to talk to the gage
			}


			#region okay, looks like we say OK, let read what else is in the pipe

			int nErrorState = 0;
			if (strRead.Length == 0)
			{
				if (m_deviceType == MellaRa.DeviceType.device_38dlp || m_deviceType == MellaRa.DeviceType.device_45mg)
				{
					Thread.Sleep(100);
					strRead = deviceCommPointer.RxBuffer();
				}
				else
				{
					return -1;
				}
			}

			if (strRead.Length > 0)          //we got something
			{
				Regex regex;
				regex = new Regex("\r\n");

				char strStartChar = ObtaLio.CPacketCheckSum.STX;
				int nStartIndex = strRead.IndexOf(strStartChar);
				if (nStartIndex > -1)
				{
					strRead = strRead.Substring(nStartIndex);
				}


				EP4FileInfoCol.Clear();

				if (bJDFull)
				{
					//the notes given can contain any of the carriage return or line feed characters or has spaces
					//so we have to use a special case for that here.
					Regex fnaRegex;
					fnaRegex = new Regex("FNA");
					int nFNAIndex = strRead.IndexOf("FNA");
					if (nFNAIndex > -1)
					{
						strRead = strRead.Substring(nFNAIndex); //we just set index zero to the first FNA
						string[] aFNARead = fnaRegex.Split(strRead);
						foreach (string strCurInfo in aFNARead)
						{
							if (strCurInfo == "")
								continue;
							string[] aLineSplit = regex.Split(strCurInfo);
							aLineSplit[0] = ("FNA" + aLineSplit[0]);
							EP4FileInfo jdinfo = new EP4FileInfo();
							foreach (string strLine in aLineSplit)
							{
								if (strLine.Length <= 3)
									continue;
								string strStart = strLine.Substring(0, 3);
								switch (strStart)
								{
									case "FNA":
										jdinfo.FullName = strLine.Substring(3);
										break;
									case "FDE":
										jdinfo.Note = strLine.Substring(3);
										break;
									case "FLO":
										jdinfo.WriteTime = strLine.Substring(3);
										break;
								}
							}
							EP4FileInfoCol.Add(jdinfo);
						}
					}
					else
					{
						nErrorState = -1;
					}
				}
				else
				{
					string[] r = regex.Split(strRead);
					if (r[1].IndexOf("SOBDIR") > -1)        //Might be the only difference between Carbine and Epoch4+
					{
						int nWriteTimeIndex = -1;
						int nFNIndex = -1;
						for (int i = 2; i < r.Length; i++)
						{
							nFNIndex = r[i].IndexOf("FNA");
							if (nFNIndex < 0)
								continue;
							else
							{
								try
								{
									EP4FileInfo oEP4FileInfo = new EP4FileInfo(r[i].Substring(nFNIndex + 3), nWriteTimeIndex, "", "", "");
									EP4FileInfoCol.Add(oEP4FileInfo);
								}
								catch (Exception ex)
								{
									string strErr = ex.ToString();
									throw ex;
								}
							}
						}
					}
					else
					{
						nErrorState = -1;
					}
				}
			}

			#endregion


			return nErrorState;
		}

		/// <summary>
		/// Clear bytes from port.
		/// </summary>
		public void ClearPort()
		{
			if (MellaRa.DeviceProperty.Is38Device(m_deviceType))
			{
				Clear38Port();
			}
			else if (MellaRa.DeviceProperty.Is45Device(m_deviceType))
			{
				Clear45Port();
			}
			else if (MellaRa.DeviceProperty.Is35Device(m_deviceType))
			{
				Clear35Port();
			}
		}

		private int[] ReadThkGageAvailableMem()
		{
			string strRead = "";        //string to save readings
			string strOK = "OK";
			int[] anSlots = new int[3];
			deviceCommPointer.RxDataUpdate("");   //clear out

			deviceCommPointer.Clear();
			deviceCommPointer.Send("MEMORY? ");
			Thread.Sleep(MellaRa.DeviceProperty.DirectoryReadWaitTime(m_deviceType));
			Regex oOKRegex = new Regex(strOK);
			deviceCommPointer.m_strEndRec = strOK;
			strRead = deviceCommPointer.RxBuffer();
			int nErrorIndex = strRead.IndexOf("ER:");
			while (nErrorIndex > -1)
			{
				int nCRLFIndex = strRead.IndexOf("\r\n");
				strRead = strRead.Substring(nCRLFIndex + 2);
				nErrorIndex = strRead.IndexOf("ER:");
			}
			strRead = strRead.Replace(strOK, "");
			strRead = strRead.Replace("\r\n", "");
			string[] sarrSlots = strRead.Split(new char[] { ' ' });
			try
			{
				anSlots = new int[sarrSlots.Length];
				for (int i = 0; i < sarrSlots.Length; i++)
				{
					string strCurSlot = sarrSlots[i];
					if (strCurSlot != "")
					{
						anSlots[i] = System.Convert.ToInt32(strCurSlot, 10);
					}
				}
			}
			catch { }
			deviceCommPointer.RxDataUpdate("");   //clear out
			deviceCommPointer.Clear();

			return anSlots;
		}

		/// <summary>
		/// Load File Directory to be synchronized against.
		/// </summary>
		public void LoadSyncFileInfo()
		{
			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.SendRequest("FILEDIR?");
			}
		}

		/// <summary>
		/// Calls XTAdapter function to Reset current position in array of file  directory objects in  memory for syncing.
		/// </summary>
		/// <returns>Returns the total number of internal files as an integer.</returns>
		public int SetupFirstSyncFileInfo()
		{
			return deviceCommPointer.xtAdapter.SetAFDDeviceDirectoryRequest();
		}

		/// <summary>
		/// Return the EP4FileInfo for the next file in the sync directory
		/// </summary>
		/// <returns></returns>
		public EP4FileInfo GetNextSyncFileInfo()
		{
			string strFilename = "";
			string strAccessTime = "";
			string strCreateTime = "";
			string strWriteTime = "";
			int nSize = 0;
			int nFileHandle = 0;
			deviceCommPointer.xtAdapter.GetNextAFDDeviceDirectoryInfo(
				ref strFilename,
				ref strAccessTime,
				ref strCreateTime,
				ref strWriteTime,
				ref nSize,
				ref nFileHandle);

			return new EP4FileInfo(strFilename, nFileHandle, strAccessTime, strCreateTime, strWriteTime);
		}

		/// <summary>
		/// Reads the currently open files in the EPOCHXT.  These will normal only be temporary files.
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <returns></returns>
		private int ReadActiveSyncFileInfo(EP4FileInfoCollection EP4FileInfoCol)
		{
			int nCount = 0;

			EP4FileInfoCol.Clear();

			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.SendRequest("FILEDIR?");
				EP4FileInfo oEP4FileInfo;

				string strTotal = deviceCommPointer.RxBuffer();
				if (strTotal != "")
				{
					Regex oMsgRegex;

					oMsgRegex = new Regex("\r\n");

					string[] sarrMessages = oMsgRegex.Split(strTotal);

					foreach (string strEachMsg in sarrMessages)
					{
						if (strEachMsg.Length > 0)
						{
							string[] sarrValue = strEachMsg.Split(new char[] { ';' });

							oEP4FileInfo = new EP4FileInfo(sarrValue[0], System.Convert.ToInt32(sarrValue[5]), sarrValue[2],
											sarrValue[3], sarrValue[1]);

							//append new file info
							EP4FileInfoCol.Add(oEP4FileInfo);
						}
					}
				}
				else
				{
					if (deviceCommPointer.xtAdapter.LastError.Length > 0)
					{
						m_error = DeviceErrorFlag.ERROR_INIT_DEVICE;
					}
				}
			}

			return nCount;
		}

		/// <summary>
		/// Read the directory listing for EPOCH4/EP4 PLUS
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <param name="bEP4Plus"></param>
		/// <returns></returns>
		private int ReadEP4FileInfo(EP4FileInfoCollection EP4FileInfoCol, bool bEP4Plus)
		{
			string strRead;
			int nTimeOut = deviceCommPointer.TimeOut;
			int nTotal = 0;
			m_strOK = "OK\r\n";

			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.RxDataUpdate("");   //clear out
					deviceCommPointer.Clear();
					deviceCommPointer.Send("ER?");
					Thread.Sleep(500);
					Regex oOKRegex = new Regex(m_strOK);
					deviceCommPointer.m_strEndRec = m_strOK;
					strRead = deviceCommPointer.RxBuffer();
					string strStat = deviceCommPointer.GetStatus();
					if (strRead.Length == 0)
						return -1;

					nTotal = 0;
					Regex regex;
					regex = new Regex("\r\n");
					string[] r = regex.Split(strRead);

					int nFileSize = 0;
					EP4FileInfoCol.Clear();
					if (r[0].IndexOf("DIR_BEGIN") < 0)
						return -1;

					Regex oPathNameRegex;
					oPathNameRegex = new Regex(@"[ ]+");
					for (int i = 0; i < r.Length; i++)
					{
						if (r[i].Length > 0)
						{
							string[] sarrValue = oPathNameRegex.Split(r[i]);
							if (sarrValue.Length == 6)
							{
								try
								{
									nTotal++;
									nFileSize = ReadEpochFileSize(nTotal, bEP4Plus);

									EP4FileInfo oEP4FileInfo = new EP4FileInfo(sarrValue[1], nFileSize, sarrValue[2],
																	sarrValue[3], sarrValue[4], nTotal);
									EP4FileInfoCol.Add(oEP4FileInfo);
								}
								catch (Exception ex)
								{
									string strErrMsg = "Error: ";
									strErrMsg += ex.Message;
									strErrMsg += " Line: ";
									strErrMsg += ex.Source;
									throw ex;
								}
							}
						}
					}
			}
			else
				return 0;

			return 0;
		}

		/// <summary>
		/// Read Transducer Table, the internal version of the Gages having
		/// </summary>
		/// <returns></returns>
		private string ReadTransducerTable()
		{
			string strRead = "";
			string strOK = "OK\r\n";
			deviceCommPointer.RxDataUpdate("");   //clear out
			deviceCommPointer.Clear();
			deviceCommPointer.Send("XDCRLIST?");
			Thread.Sleep(MellaRa.DeviceProperty.TransducerListReadWaitTime(m_deviceType));
			Regex oOKRegex = new Regex(strOK);
			deviceCommPointer.m_strEndRec = strOK;
			strRead = deviceCommPointer.RxBuffer();
			string strStat = deviceCommPointer.GetStatus();
			return strRead;
		}

		/// <summary>
		/// read application setups from the gage
		/// </summary>
		/// <param name="strCommand"></param>
		/// <returns></returns>
		public string ReadAppSetup(string strCommand)
		{
			string strRead = "";
			string strOK = "OK\r\n";

			if (deviceCommPointer.IsOpen == true)
			{
				deviceCommPointer.RxDataUpdate("");   //clear out
				deviceCommPointer.Clear();
				deviceCommPointer.Send(strCommand);
				Thread.Sleep(MellaRa.DeviceProperty.SetupReadWaitTime(m_deviceType));
				Regex oOKRegex = new Regex(strOK);
				deviceCommPointer.m_strEndRec = strOK;
				strRead = deviceCommPointer.RxBuffer();
			}
			if (strRead == "")
			{
				LastError = DeviceErrorFlag.ERROR_OPEN_FILE;
			}
			return strRead;
		}

		/// <summary>
		/// Read the Application Setup Directory from the CarbineIII gage
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <param name="bFull">True to use the full AS dir, false to only use the .AP* files in the /user/Setup dir</param>
		/// <returns></returns>
		private int Read38GageAppSetupDir(EP4FileInfoCollection EP4FileInfoCol, bool bFull)
		{
			string strRead = "";        //string to save readings
			m_strOK = "OK";

			Regex oOKRegex;
			oOKRegex = new Regex(m_strOK);
			int nErrorState = 0;

			if (deviceCommPointer.IsOpen == true)
			{
				Clear38Port();
				if (MellaRa.DeviceProperty.DeviceSupportsUSBAndRS232(m_deviceType))
				{
					deviceCommPointer.RxDataUpdate("");   //clear out
					deviceCommPointer.Clear();
					string strCommand = ((m_deviceType == DeviceType.device_38dlp_rs232 & !bFull) ? "APPSULIST?" : "APPSUDIR?");
					SendRS232Command(strCommand, ref strRead);
					Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
					deviceCommPointer.m_strEndRec = m_strOK;
				}
				else
				{
					deviceCommPointer.RxDataUpdate("");   //clear out
					deviceCommPointer.Clear();
					string strCommand = ((m_deviceType == DeviceType.device_38dlp & !bFull) ? "APPSULIST?" : "APPSUDIR?");
					deviceCommPointer.Send(strCommand);

					Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
					deviceCommPointer.m_strEndRec = m_strOK;
					strRead = deviceCommPointer.RxBuffer();
				}

				if (strRead.Length == 0)
				{
					nErrorState = -1;
					m_error = DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
				}
				else
				{
					Regex regex;
					regex = new Regex("\r\n");
					string[] r = regex.Split(strRead);
					m_oTransducerInfoCol.Clear();
					m_oTransducerInfoCol.DirectoryData = strRead;
					bool bData = false;
					for (int i = 0; i < r.Length; i++)
					{
						if (r[i].IndexOf("SOBAPP_DIR") > -1)
						{
							bData = true;
							break;
						}
					}
					if (bData)
					{
						Regex oPathNameRegex;
						oPathNameRegex = new Regex("AS0");
						string[] r1 = oPathNameRegex.Split(strRead);
						for (int i = 1; i < r1.Length; i++)
						{
							EP4FileInfo oEP4FileInfo = new EP4FileInfo(r1[i].Substring(2, 16), -1, "", "", "");
							m_oTransducerInfoCol.Add(oEP4FileInfo);
						}
					}
					else
					{
						m_error = DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
						nErrorState = -1;
					}
				}
			}

			return nErrorState;
		}

		/// <summary>
		/// Read the Application Setup Directory from the 45MG gage
		/// </summary>
		/// <param name="EP4FileInfoCol"></param>
		/// <param name="bFull">True to use the full AS dir, false to only use the .AP* files in the /SetupFiles dir</param>
		/// <returns></returns>
		private int Read45GageAppSetupDir(EP4FileInfoCollection EP4FileInfoCol, bool bFull)
		{
			string strRead = "";        //string to save readings
			m_strOK = "OK";

			Regex oOKRegex;
			oOKRegex = new Regex(m_strOK);
			int nErrorState = 0;

			if (deviceCommPointer.IsOpen == true)
			{
				Clear45Port();
				if (MellaRa.DeviceProperty.DeviceSupportsUSBAndRS232(m_deviceType))
				{
					deviceCommPointer.RxDataUpdate("");   //clear out
					deviceCommPointer.Clear();
					string strCommand = ((!bFull) ? "APPSULIST?" : "APPSUDIR?");
					SendRS232Command(strCommand, ref strRead);
					Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
					deviceCommPointer.m_strEndRec = m_strOK;
				}
				else
				{
					deviceCommPointer.RxDataUpdate("");   //clear out
					deviceCommPointer.Clear();
					string strCommand = ((m_deviceType == DeviceType.device_45mg & !bFull) ? "APPSULIST?" : "APPSUDIR?");
					deviceCommPointer.Send(strCommand);

					Thread.Sleep(MellaRa.DeviceProperty.SetupDirectoryReadWaitTime(m_deviceType));
					deviceCommPointer.m_strEndRec = m_strOK;
					strRead = deviceCommPointer.RxBuffer();
				}

				if (strRead.Length == 0)
				{
					nErrorState = -1;
					m_error = DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
				}
				else
				{
					Regex regex;
					regex = new Regex("\r\n");
					string[] r = regex.Split(strRead);
					m_oTransducerInfoCol.Clear();
					m_oTransducerInfoCol.DirectoryData = strRead;
					bool bData = false;
					for (int i = 0; i < r.Length; i++)
					{
						if (r[i].IndexOf("SOBAPP_DIR") > -1)
						{
							bData = true;
							break;
						}
					}
					if (bData)
					{
						Regex oPathNameRegex;
						oPathNameRegex = new Regex("AS0");
						string[] r1 = oPathNameRegex.Split(strRead);
						for (int i = 1; i < r1.Length; i++)
						{
							EP4FileInfo oEP4FileInfo = new EP4FileInfo(r1[i].Substring(2, 16), -1, "", "", "");
							m_oTransducerInfoCol.Add(oEP4FileInfo);
						}
					}
					else
					{
						m_error = DeviceErrorFlag.ERROR_READING_APPLICATION_SETUP_DIR;
						nErrorState = -1;
					}
				}
			}

			return nErrorState;
		}
	}	//end class Device
}	//end namespace Hardware
