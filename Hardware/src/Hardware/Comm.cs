/*
 * Base for the communication channels: virtual members return default results (false, empty, null
 * or nothing) until a subclass overrides them, and the class holds the receive state that
 * subclasses share. Received text goes in m_strRxData and bytes in m_RxByteData, or they are
 * appended to m_byteRxBuffer at offset m_lBufferLength; Clear resets these between exchanges.
 * ArrayFind scans the tail of a byte buffer backwards for an end-of-record marker, so a receive
 * loop can tell when a reply is complete. PanCom is static and is shared by every channel.
 */
using System;
using System.Collections;

namespace Hardware
{
	/// <summary>
	/// Base class of the communication channels
	/// </summary>
	public class Comm : IComm
	{
		protected System.Timers.Timer tmrRecvTimer;

		protected const int MAX_PORTS = 32;
		protected const int RANDOM_LO = 32;
		protected const int RANDOM_HI = 127;
		protected const int RANDOM_CNT = 80;

		/// <summary>
		/// One LormeFen instance for all channels; ActiveSyncComm.OpenPort creates and starts it,
		/// and GetLormeFen returns it.
		/// </summary>
		public static LormeFen.LormeFen PanCom;
		public LormeFen.LormeFen PanComScanning;
		public CEAdapter.CWinCEAdapter xtAdapter;

		public string m_strTxString;
		public string m_nRxCount;
		public string m_strRxData;
		protected string m_strStatus;
		protected string m_strSettings;
		protected string m_strHandShake;
		protected string m_strRecvRate;
		protected string[] m_strAvailablePorts;
		protected bool m_bChkRxEcho;
		protected bool m_bChkUpdate;
		protected string m_strCmdTerm;
		public byte[] m_RxByteData;
		public string m_strEndRec;
		protected int m_nRxBytes = 0;
		public string m_strRxString = "";
		protected int m_nTimeOut = 1000;
		/// <summary>
		/// The number of consecutive empty reads a receive loop tolerates before it gives up, e.g.
		/// in WinUsbComm.ReadBuffer.
		/// </summary>
		protected int m_nReadingRetry = 50;
		protected int m_nWritingRetry = 10;
		protected int m_nBufferSize = 1024;
		/// <summary>
		/// Allocated per instance. RxByteDataUpdate appends here at m_lBufferLength, so writing
		/// past its 33,554,432 bytes throws.
		/// </summary>
		public byte[] m_byteRxBuffer = new byte[32 * 1024 * 1024];
		public long m_lBufferLength = 0;

		public Comm()
		{
			m_bChkRxEcho   = false;
			m_bChkUpdate   = false;
			m_strTxString  = "";
			m_nRxBytes     = 0;
			m_strRxString  = "";
			m_nRxCount     = "0";
			m_strRxData    = "";
			m_RxByteData   = new byte[0];
			m_strStatus    = "";
			m_strSettings  = "";
			m_strHandShake = "";
			m_strCmdTerm   = "";
			m_lBufferLength = 0;
		}

		public virtual bool OpenPort()
		{
			return false;
		}

		public virtual bool Reset()
		{
			return false;
		}

		public virtual bool Send(string str)
		{
			return false;
		}

		public virtual bool SendSoftKey(string param, int ivalue)
		{
			return false;
		}

		public virtual bool Update(string str)
		{
			return false;
		}

		public virtual bool Send(string p, Hashtable htUploadFile)
		{
			return false;
		}

		public virtual bool SendRequest(string str)
		{
			return false;
		}

		public virtual bool SendByte(byte[] cBuffer, int nSize)
		{
			return false;
		}

		public virtual void ResetTimeout()
		{
		}

		/// <summary>
		/// Resets the received text and bytes, the status and the append offset, but not the
		/// settings or terminator. The contents of m_byteRxBuffer are left in place and are
		/// overwritten from offset 0 by the next append.
		/// </summary>
		public virtual void Clear()
		{
			m_strTxString  = "";
			m_nRxBytes     = 0;
			m_strRxString  = "";
			m_nRxCount     = "0";
			m_strRxData    = "";
			m_RxByteData   = new byte[0];
			m_strStatus    = "";
			m_lBufferLength = 0;
		}

		public virtual bool Config()
		{
			return false;
		}

		public virtual bool Config(int iBaudRate)
		{
			return false;
		}

		public virtual bool Config(int iBaudRate, bool bShowDialog)
		{
			return false;
		}

		public virtual bool Config(int iBaudRate, ArrayList arBaudRates, bool bShowDialog)
		{
			return false;
		}

		public virtual bool Config(string handshake)
		{
			return false;
		}

		public virtual bool ConfigBaudRate(int iBaudRate)
		{
			return false;
		}

		/// <summary>
		/// Returns the field as stored, which is null until something assigns it.
		/// </summary>
		public string[] AvailablePorts()
		{
			return m_strAvailablePorts;
		}

		public LormeFen.LormeFen GetLormeFen()
		{
			return PanCom;
		}

		public virtual void ClosePort()
		{
		}

		public virtual void Quit()
		{
		}

		public virtual string PortSettings
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		public virtual string HandShakeType
		{
			get
			{
				return "UNKNOWN";
			}
			set
			{
			}
		}

		protected virtual void TxDataUpdate(string s)
		{
		}

		public virtual void RxDataUpdate(string s)
		{
		}

		public virtual void RxDataUpdateNotAppend(string s)
		{
		}

		public virtual string GetStatus()
		{
			return m_strStatus;
		}

		public virtual string RecieveBuffer()
		{
			return "";
		}

		public virtual byte[] RecieveBufferByCount(uint iCount)
		{
			return null;
		}

		public virtual byte[] RecieveBufferByCount()
		{
			return null;
		}

		protected virtual void RxByteDataUpdate(ref byte[] b)
		{
			// Example: with 10 bytes held, a 5-byte array fills offsets 10–14 and the length
			// becomes 15.
			b.CopyTo(m_byteRxBuffer, m_lBufferLength);
			m_lBufferLength += b.Length;
		}

		protected virtual void RxByteDataUpdate(ref byte[] b, int nBytes)
		{
			// Copies only the first nBytes of b, which must hold at least that many.
			for (int i = 0; i < nBytes; i++)
			{
				m_byteRxBuffer[i + m_lBufferLength] = b[i];
			}
			m_lBufferLength += nBytes;
		}

		protected virtual bool ArrayFind(ref byte[] bArray, string str)
		{
			return ArrayFind(ref bArray, str, bArray.Length);
		}

		/// <summary>
		/// Walks backwards from iEnd-1, matching the marker from its last character to its first,
		/// and returns true once every character has matched in consecutive bytes. Example: a
		/// buffer ending "OK\r\n" with marker "OK" skips \r and \n, then matches K and O. Each byte
		/// is compared as a character code, so the marker should be ASCII. A null marker gives
		/// false.
		/// </summary>
		protected virtual bool ArrayFind(ref byte[] bArray, string str, long iEnd)
		{
			int nPos = 0;
			if (str != null)
			{
				int nLength = str.Length;
				nPos = nLength - 1;
				// Only the last marker length + 100 bytes are searched: with iEnd 500 and a
				// 2-character marker the scan stops at index 398, so an earlier marker is not
				// found.
				int nStart = (int)iEnd - (nLength + 100);
				if (nStart < 0)
					nStart = 0;
				for (int i = (int)iEnd - 1; i >= nStart; i--)
				{
					// On a mismatch the match restarts, and this byte is checked again as the
					// marker's last character.
					if (bArray[i] == str[nPos])
						nPos--;
					else
					{
						nPos = nLength - 1;
						if (bArray[i] == str[nPos])
							nPos--;
					}
					if (nPos == -1)
						return true;
				}
			}
			return false;
		}

		public virtual string CmdTerminator
		{
			get
			{
				return m_strCmdTerm;
			}
			set
			{
				m_strCmdTerm = value;
			}
		}

		public virtual bool IsOpen
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The base version returns the stored text without reading the device.
		/// </summary>
		public virtual string RxBuffer()
		{
			return m_strRxData;
		}

		public virtual string RxBuffer(int iDelay)
		{
			return m_strRxData;
		}

		public virtual byte[] RxByteBuffer()
		{
			return m_RxByteData;
		}

		public virtual string ReceivedData
		{
			get
			{
				return m_strRxData;
			}
			set
			{
				m_strRxData = value;
			}
		}

		public virtual byte[] RxByteDataBuffer
		{
			get
			{
				return m_RxByteData;
			}
		}

		public virtual string RxTempBuffer
		{
			get
			{
				return m_strRxString;
			}
		}

		public virtual Hashtable RxHtBuffer()
		{
			return new Hashtable();
		}

		public virtual bool ReceiveMode
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual string ConfigFileName
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		public virtual string PortName
		{
			get
			{
				return "";
			}
		}

		public virtual long ProductID
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public virtual int BufferSize
		{
			get
			{
				return m_nBufferSize;
			}
			set
			{
				m_nBufferSize = value;
			}
		}

		public virtual int TimeOut
		{
			get
			{
				return m_nTimeOut;
			}
			set
			{
				m_nTimeOut = value;
			}
		}

		/// <summary>
		/// Used by the receive loops as their empty-read limit.
		/// </summary>
		public virtual int ReadingRetray
		{
			get
			{
				return m_nReadingRetry;
			}
			set
			{
				m_nReadingRetry = value;
			}
		}

		public virtual int WritingRetry
		{
			get
			{
				return m_nWritingRetry;
			}
			set
			{
				m_nWritingRetry = value;
			}
		}

		public virtual bool IsProbeUsedInReadings(string strName)
		{
			return false;
		}

		/// <summary>
		/// Defaults to true, while IsOpen defaults to false.
		/// </summary>
		public virtual bool IsConnected
		{
			get
			{
				return true;
			}
		}
	}
}
