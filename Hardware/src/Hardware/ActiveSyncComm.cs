/*
 * Connects a configured device type to two back ends: a CEAdapter object for request, reply and
 * Hashtable transfers, and the static Comm.PanCom object for reading and setting named values and
 * soft keys. OpenPort creates the adapter and starts PanCom, and ClosePort stops PanCom only if
 * this instance started it. Each send call records the command text and which back end handled it,
 * and RxBuffer reads the reply from that same back end, so RxBuffer must follow the send call it
 * belongs to.
 */
using System;

using System.Collections;
using Microsoft.Win32;
using System.Windows.Forms;

namespace Hardware
{
/// <summary>
/// Summary description for ActiveSync Connection
/// </summary>
	class ActiveSyncComm : Comm
	{
		/// <summary>
		/// Initialize ActiveSync Class
		/// </summary>
		/// <param name="eDevice">Configuration device type</param>
		
		MellaRa.DeviceType eDeviceType;

		public ActiveSyncComm(MellaRa.DeviceType eDevice)
		{
			m_strRxString  = "";
			m_nRxCount	   = "0";
			m_strRxData	   = "";
			m_strStatus	   = "";
			m_strSettings  = "";
			m_strEndRec    = "OK";

			eDeviceType = eDevice;
		}

		/// <summary>
		/// strCommand and bPanCom are set by the send calls and read by RxBuffer and RxHtBuffer, so
		/// they describe only the most recent send.
		/// </summary>
		CEAdapter.CEAdapterError m_ceError;
		string strCommand="";
		bool bPanCom=false;

		public override bool OpenPort()
		{
			// The device type enum is passed to the adapter as its numeric value.
			xtAdapter = new CEAdapter.CWinCEAdapter((long)eDeviceType);
           
			// An AFD_PA device starts PanCom even when the adapter is not connected; OpenPort
			// still returns false in that case, while IsOpen reports true because m_bPanComStart
			// is set.
			if ((xtAdapter.IsConnected == true) || (eDeviceType == MellaRa.DeviceType.device_epochAFD_PA))
			{
                // PanCom is static, so every channel shares one instance: the first open creates
                // it with simulation off, and later opens reuse it and call Init again.
                if (Comm.PanCom == null)
				{
                    Comm.PanCom = new LormeFen.LormeFen();
                    Comm.PanCom.bSimulate = false;
                    Comm.PanCom.Init();
					m_bPanComStart = true;
				}
				else
				{
                    Comm.PanCom.Init();
					m_bPanComStart = true;
				}

				m_nReadingRetry = 10;
			}
			return (xtAdapter.IsConnected);
		}

		/// <summary>
		/// Records that this instance started PanCom, so ClosePort stops the shared object only
		/// when this channel started it.
		/// </summary>
		bool m_bPanComStart = false;
		
		public override void ClosePort()
		{
			if (xtAdapter != null)
				xtAdapter.Close();

			if (m_bPanComStart == true )
			{
				if (Comm.PanCom != null)
				{
					Comm.PanCom.Stop();
					m_bPanComStart = false;
				}
			}
		}
		public override void Quit()
		{
			ClosePort();
			// After Quit, the members that use xtAdapter need OpenPort to run first.
			xtAdapter = null;
		}

		public override bool IsOpen
		{
			get
			{
				bool bIsOpen = false;
				if (xtAdapter != null)
					bIsOpen = xtAdapter.IsConnected; 
				// The channel counts as open when either back end is active.
				bIsOpen |= (m_bPanComStart == true);

				return bIsOpen;
			}
		}

		public override bool SendSoftKey(string param, int ivalue)
		{
            return Comm.PanCom.SendSoftKey(param, ivalue);
		}
		public override bool Send(string str)
		{
			strCommand = str;
			bPanCom = true;

			string temp = "";

			int i = 0;

			bool bRet = true;
			int  oldTimeout = m_nReadingRetry;
			// The retry count is 1 while this runs, so the query loop makes one GetValue call; the
			// restore sits inside the try, so after an exception m_nReadingRetry stays 1.
			m_nReadingRetry = 1;
			try
			{
                if (str.IndexOf("?") > -1)
				{
					//	omit ?
                    for (; i < m_nReadingRetry && temp == ""; i++)
					{
						// Any '?' marks a query and all of them are removed, e.g. "GAIN?" becomes
						// GetValue("GAIN"); an empty reply makes Send return false.
						str = str.Replace("?", "");
                        Comm.PanCom.GetValue(str, ref temp);
                    }
                    bRet = (temp != "");
					m_strRxData = temp;
				}
				else
				{
 					// A set command is "name value" split on spaces, e.g. "GAIN 20" becomes
 					// SetValue("GAIN", "20"); text with no space throws on strs[1], and the catch
 					// below turns that into false.
 					string[] strs = str.Split(new char[]{' '});

                    bRet = Comm.PanCom.SetValue(strs[0], strs[1]);
					if (bRet == true)
						m_strRxData = "OK";
				}
				m_nReadingRetry = oldTimeout;
			}
			catch(Exception ex)
			{
				string msg = "Error: ";
				msg += ex.Message;
				msg += " Line: ";
				msg += ex.Source;
				bRet = false;
			}

			return bRet;
		}

		public override bool SendRequest(string str)
		{
			bPanCom = false;
			strCommand = str;
			// Clearing bPanCom makes the next RxBuffer read from the adapter.
			bool bRet = xtAdapter.SendRequest(str);
			m_ceError = xtAdapter.ErrorFlag;
			return bRet;
		}
		/// <summary>
		/// bPanCom is left as it was, so a later RxBuffer reads from whichever back end the
		/// previous send chose.
		/// </summary>
		public override bool Send(string p, Hashtable htUploadFile)
		{
			strCommand = p;
			bool bRet = xtAdapter.Send(p, htUploadFile);
			m_ceError = xtAdapter.ErrorFlag;
			return bRet;
		}

		public override string RxBuffer()
		{                   
			string s="";
			if (bPanCom)
				s = m_strRxData;
			else
			{
				// The adapter reply is keyed by the command text before the first '?', e.g.
				// "DATA?1" gives "DATA".
				string[] strs = strCommand.Split(new char[]{'?'});
                s = xtAdapter.RxBuffer(strs[0]);

			}
			return s;
		}
		public override Hashtable RxHtBuffer()
		{
			// Uses the adapter whatever bPanCom holds.
			string[] strs = strCommand.Split(new char[]{'?'});
			return xtAdapter.RxHtBuffer(strs[0]);
		}
		public override bool Update(string str)
		{
            return Comm.PanCom.UpdateValue(str, "1");
		}
        /// <summary>
        /// Checks whether a probe is used in readings
        /// </summary>
        public override bool IsProbeUsedInReadings(string strName)
        {
            return xtAdapter.IsProbeUsedInReadings(strName);
        }

		public override bool IsConnected
		{
			get
			{
				return xtAdapter.IsConnected;
			}
		}
	}
}
