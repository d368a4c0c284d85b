/*
 * Implements a channel over a USB pipe through WinUsbPort. Send and SendByte add the command
 * terminator and write to the out-pipe. RxBuffer and RxByteBuffer call ReadBuffer, which keeps
 * reading the in-pipe until the end-of-record text appears or reads keep coming back empty, builds
 * up m_RxByteData and m_strRxData, and then resets them with Clear. RecieveBuffer makes a single
 * read and appends to that same state. The RecieveBufferByCount pair keeps its own leftover store,
 * m_byteCountRest, so bytes read past a requested count are returned by the next count-limited
 * read. The timer is created with the interval passed in and is only ever disabled, on close.
 */
using System;
using System.Text;
using System.Threading;

using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Timers;
using ObtaLio;

namespace Hardware
{
	/// <summary>
	/// Summary description for WinUSBNetComm
	/// </summary>
	public class WinUsbComm : Comm
	{
        WinUsbPort winUsbPort = null;

        COSVersionInfo.ESoftwareArchitecture m_eBits;

        public WinUsbComm(int productId, int iTimer):base()
		{
			m_eBits = COSVersionInfo.ProgramBits;

			//	Edit Box Settings
			m_bChkUpdate = false;
			m_strTxString  = "";
			m_nRxBytes     = 0;
			m_strRxString  = "";
			m_nRxCount	   = "0";
			m_strRxData	   = "";

			m_strStatus	   = "";
			m_strSettings  = "";
			m_strEndRec    = "OK";
			// The interval is iTimer in milliseconds; m_strRecvRate keeps it as text.
			tmrRecvTimer   = new System.Timers.Timer(iTimer);
			m_strRecvRate  = tmrRecvTimer.Interval.ToString();

			// USB Port
			winUsbPort = new WinUsbPort(productId);
		}
		
		#region Comm
		
		// Open
		public override bool OpenPort()
		{
			bool bRet = false;
			if(winUsbPort != null)
			{
				// Fails when no WinUSB device matches the vendor and product ID or the device has
				// no interface.
				bRet = winUsbPort.OpenUSBDevice();
			}
			return bRet;
		}

        /// <summary>
        /// Timeout Override For WinUsb
        /// </summary>
		public override int TimeOut
		{
			get
			{
				return this.m_nTimeOut;
			}
			set
			{
				this.m_nTimeOut = value;
				// The port stores the value even while closed and applies it to both pipes at the
				// next open.
				winUsbPort.SetTimeout(m_nTimeOut);
			}			
		}

        public override void ResetTimeout()
        {
            winUsbPort.ResetTimeout();
        }

		// Send
		public override bool Send(string str)
		{
			bool bRet = false;
            // Example: "VER?" with terminator "\r" sends "VER?\r"; only text that is still empty
            // after this returns false.
            m_strTxString = str + m_strCmdTerm;
    		string sendChar  = m_strTxString;

            if(String.IsNullOrEmpty( sendChar ))
                return false;

			int  i = 0;
			bool b = false;
			if( winUsbPort.IsUSBOpen() == true )
			{
				// A negative count ends with the closed status, and a short count retries the
				// unsent tail after 50 ms. With WriteUsbPipe as shown, the count returned is the
				// full string length, so the loop ends on its first pass; an exception from the
				// pipe write is not caught here.
				while( b != true )
				{
					int iReDeft = winUsbPort.WriteUsbPipe(sendChar);
					if(iReDeft < 0)
					{
						m_strStatus = "ERROR - Cannot Send: The USB Port Is Closed.";
						bRet = false;
						b	 = true;
					}
					else if(iReDeft < sendChar.Length)
					{
                        i++;
						// i counts short writes; when it reaches WritingRetry (10 by default) the
						// send stops with an error.
						if ( i == WritingRetry )
						{
							m_strStatus = "ERROR - Writing to USB Port.";
							bRet	    = false;
							b		    = true;
						}
						else
						{
							Thread.Sleep(50);
							sendChar = sendChar.Substring( iReDeft );
						}
					}
					else		// 成功時
					{
						b		    = true;
                        bRet        = true;
                        m_strStatus = "Sent The Transmit Line.";
					}
				}
			}
			else
			{
				m_strStatus = "ERROR - Cannot Send: The USB Port Is Closed.";
				bRet	    = false;
			}
			return bRet;
		}

		public override bool SendRequest(string str)
		{
			
			return false;
		}

		public override bool Update(string str)
		{
			return false;
		}

		public override bool SendByte(byte[] byteBuffer, int commandLength)
		{
			bool bRet = false;
			// The terminator's character count sizes its slot: a 4-byte command with "\r\n" makes
			// a 6-byte array. A zero commandLength writes nothing and returns false, leaving the
			// status unchanged.
			int termLength = m_strCmdTerm.Length;
			byte[] sendByte = new byte[commandLength + termLength];
			byte[] byteCmdTerm = Encoding.Default.GetBytes(m_strCmdTerm);
			System.Array.Copy(byteBuffer,0,sendByte,0,commandLength);
			System.Array.Copy(byteCmdTerm,0,sendByte,commandLength,termLength);

			int  writeByteSize = 0;
			if( winUsbPort.IsUSBOpen() == true )
			{
				if (commandLength > 0)
				{
					writeByteSize = winUsbPort.WriteByteUsbPipe(ref sendByte,commandLength + termLength);
					if (writeByteSize < commandLength + termLength)
					{
						m_strStatus = "ERROR - Writing to USB Port.";
					}
					else
					{
					    bRet = true;
                        m_strStatus = "Sent The Transmit Line.";
					}
				}
			}
			else
			{
				m_strStatus = "ERROR - Cannot Send: The USB Port Is Closed.";
			}
			return bRet;
		}

		// ClosePort
		public override void ClosePort()
		{
			// Disposes the device through the port and stops the receive timer; Quit does the
			// same.
			winUsbPort.CloseUSBDevice();
			tmrRecvTimer.Enabled = false;
			return;
		}

		// Quit
		public override void Quit()
		{
			ClosePort();
		}

		#endregion

		//	Device Connect Status
		public override bool IsOpen
		{
			get
			{
				return winUsbPort.IsUSBOpen();
			}
		}

		public override long ProductID
		{
			set
			{
				// Only the setter is overridden, so reading ProductID gives the base value 0. The
				// new ID is used at the next OpenPort.
				winUsbPort.SetProductID((int)value);
			}
		}

        /// <summary>
        /// Indicates The Size Of The Port’s Internal Input Buffer
        /// </summary>
		public override int BufferSize 
		{
			get
			{
				return base.BufferSize;
			}
			set
			{
				// This setter does not store into m_nBufferSize, so the getter keeps returning the
				// earlier value.
				winUsbPort.SetBufferSize(value);
			}
		}

		#region RxBuffer
		public override string RxBuffer()
		{
			string strBuffer = "";
			try
			{
				// Text already held from an earlier receive is kept. ReadBuffer first checks it
				// for the end-of-record text, and reads the pipe only when the text is missing.
				// Newly read text is appended, and the state is cleared again so the next exchange
				// starts empty. Any exception returns "".
				strBuffer = m_strRxData;
			
				Clear();

				ReadBuffer(strBuffer);

                strBuffer += m_strRxData;

                Clear();

			}
			catch(Exception ex)
			{
				string msg = "Error: ";
				msg += ex.Message;
				msg += " Line: ";
				msg += ex.Source;
				strBuffer = "";
			}
			return strBuffer;
		}

		public override byte[] RxByteBuffer()
		{
			// On an exception this one-byte zero array is what is returned.
			byte[] byteBuffer = new byte[1];
			try
			{
				string strBuffer = m_strRxData;
				// Bytes already held from an earlier receive are kept, as RxBuffer keeps its text.
				byte[] byteEarlier = m_RxByteData;
				
				Clear();

				ReadBuffer(strBuffer);

				// The result is the earlier bytes followed by the bytes this call read.
				byteBuffer = new byte[byteEarlier.Length + m_RxByteData.Length];

				System.Array.Copy(byteEarlier,0,byteBuffer,0,byteEarlier.Length);
				System.Array.Copy(m_RxByteData,0,byteBuffer,byteEarlier.Length,m_RxByteData.Length);

				Clear();

				return byteBuffer;
			}
			catch(Exception ex)
			{
				string msg = "Error: ";
				msg += ex.Message;
				msg += " Line: ";
				msg += ex.Source;
			}
			return byteBuffer;
		}
		#endregion

        private bool ReadBuffer(string strTempBuffer)
        {
            bool bRet = true;
            long lDelay = 0;
            bool bFound = false;
            string strTemp = "";

            try
            {
                // m_strEndRec is used as a regex pattern here but as plain text in ArrayFind, so
                // it should contain no regex special characters; the default "OK" behaves the same
                // both ways.
                Regex regex = new Regex(m_strEndRec);
                //If m_strEndRec Is Found In The Temp Receive Buffer
                if (regex.IsMatch(strTempBuffer))
                {
                    bRet = true;
                }
                else
                {
                    //If Not Found
                    while (bFound == false)
                    {
                        int iDataLength = 0;
                        // Each pass reads the pipe once, which can block until the pipe timeout.
                        // Received bytes are appended to m_RxByteData and the tail is searched for
                        // the marker.
                        byte[] byteData = winUsbPort.GetCharUsbData(ref iDataLength);
                        //If Data Has Been Received
                        if ((byteData != null) && (iDataLength > 0))
                        {

                            RxByteDataUpdate(ref byteData);

                            strTemp = Encoding.Default.GetString(m_RxByteData, 0, m_RxByteData.Length);

                            bFound = ArrayFind(ref m_RxByteData, m_strEndRec);

                            // m_byteRxBuffer now refers to the same array as m_RxByteData in place
                            // of its 32 MiB buffer.
                            m_byteRxBuffer = m_RxByteData;

                            // Arriving data resets the empty-read count, so only consecutive empty
                            // reads count toward the limit.
                            lDelay = 0;

                        }
                        //	malloc error or time exceeds
                        else
                        {
                            lDelay++;
                            // The loop gives up after m_nReadingRetry + 1 consecutive empty reads,
                            // e.g. 51 with the base value 50, and sleeps 5 ms between passes.
                            if (lDelay > m_nReadingRetry)
                            {
                                bRet = false;
                                break;
                            }
                        }
                        System.Threading.Thread.Sleep(5);
                    }

                    // ASCII decoding turns bytes above 127 into '?'. The text is set even when the
                    // loop gave up, so partial data still reaches RxBuffer.
                    m_strRxData = System.Text.Encoding.ASCII.GetString(m_RxByteData);
                }
            }
            catch (Exception ex)
            {
                string msg = "Error: ";
                msg += ex.Message;
                msg += " Line: ";
                msg += ex.Source;

                bRet = false;
            }
            return bRet;
        }

		/// <summary>
		/// Builds a new, larger array for every append. Example: 3 bytes held plus 4 new gives 7
		/// bytes, and m_lBufferLength becomes 7.
		/// </summary>
		protected override void RxByteDataUpdate(ref System.Byte[] byteData)
		{
			if( byteData != null )
			{
				int iDataSize   = byteData.Length;
				int iReadSize   = m_RxByteData.Length;
				byte[] TempData = new byte[iDataSize + iReadSize];
				System.Array.Copy( m_RxByteData,0,TempData,0,iReadSize );
				System.Array.Copy( byteData,0,TempData,iReadSize,iDataSize );
				m_lBufferLength = TempData.Length;
				m_RxByteData = new byte[m_lBufferLength];
				System.Array.Copy( TempData,0,m_RxByteData,0,m_lBufferLength );
			}
		}

		#region CommReceiving
		public override string RecieveBuffer()
		{
			int length = 0;
			// A single read with no wait for the end marker; the text is decoded as UTF-8 here,
			// whereas ReadBuffer decodes as ASCII.
			byte[] bData = winUsbPort.GetCharUsbData(ref length);
			if( bData != null )
			{
				m_strRxData += System.Text.Encoding.UTF8.GetString(bData);
				RxByteDataUpdate( ref bData );
				m_byteRxBuffer = m_RxByteData;
			}
			return m_strRxData;
		}

		// Bytes of the pipe reads that a count-limited read has not handed on yet.
		private byte[] m_byteCountRest = new byte[0];

		/// <summary>
		/// Adds one pipe read to the bytes kept; false when nothing arrived.
		/// </summary>
		private bool ReadPipe()
		{
			int length = 0;
			byte[] bData = winUsbPort.GetCharUsbData(ref length);
			if (bData == null || bData.Length == 0)
				return false;
			// Example: 4 bytes kept plus a 6-byte read leaves 10 kept.
			byte[] joined = new byte[m_byteCountRest.Length + bData.Length];
			m_byteCountRest.CopyTo(joined, 0);
			bData.CopyTo(joined, m_byteCountRest.Length);
			m_byteCountRest = joined;
			return true;
		}

		/// <summary>
		/// One pipe read, or what is left of the last ones; null when nothing arrived.
		/// </summary>
		public override byte[] RecieveBufferByCount()
		{
			// Bytes left over from earlier calls are returned first; the pipe is read only when
			// none are kept.
			if (m_byteCountRest.Length == 0)
				ReadPipe();
			return RecieveBufferByCount((uint)m_byteCountRest.Length);
		}

		/// <summary>
		/// iCount bytes, reading the pipe again while fewer are kept; fewer, or null, only when the
		/// pipe has nothing more. The rest is kept for the next call.
		/// </summary>
		public override byte[] RecieveBufferByCount(uint iCount)
		{
			// Example: iCount 10 with reads of 6 and 8 bytes keeps 14, returns 10 and keeps 4.
			// With iCount 0 no read is made, and the call returns an empty array, or null if
			// nothing is kept.
			while (m_byteCountRest.Length < iCount && ReadPipe())
			{
			}
			if (m_byteCountRest.Length == 0)
				return null;
			int iTake = (int)Math.Min(iCount, (uint)m_byteCountRest.Length);
			byte[] cRxBuff = new byte[iTake];
			System.Array.Copy(m_byteCountRest, cRxBuff, iTake);
			byte[] rest = new byte[m_byteCountRest.Length - iTake];
			System.Array.Copy(m_byteCountRest, iTake, rest, 0, rest.Length);
			m_byteCountRest = rest;
			return cRxBuff;
		}
		#endregion
    }
}
