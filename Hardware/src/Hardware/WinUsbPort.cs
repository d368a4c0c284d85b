/*
 * Finds a WinUSB device by interface GUID, a fixed vendor ID and the configured product ID, and
 * exposes the in and out pipes of its first interface. OpenUSBDevice selects the device and sets
 * the pipe timeouts. Each write first flushes the in-pipe, discarding input still pending.
 * GetCharUsbData reads one transfer into a reused 10000-byte buffer and returns a copy sized to
 * what arrived. The stub members return fixed values.
 */
using System;
using System.Linq;
using System.Text;
using MadWizard.WinUSBNet;

namespace Hardware
{
	/// <summary>
	/// USB pipe access through WinUSB
	/// </summary>
	public class WinUsbPort
	{
		private const int DEFAULT_VENDOR_ID = 4677;
		private const int DEFAULT_TIMEOUT = 10000;
		private const string usbGuidString = "{b65274ad-a814-46fe-8a06-12bd1e4aef53}";

		private int currentUsbPid = 0;
		private bool isUsbPortOpen = false;
		private int bufferSize = 1024;
		private USBDevice device = null;
		private USBInterface usbInterface = null;
		private USBPipe inUsbPipe = null;
		private USBPipe outUsbPipe = null;
		private int pipeTransferTimeout = DEFAULT_TIMEOUT;
		private byte[] receivedData = new byte[10000];

		public WinUsbPort(int usbPid, int buffSize = 1024)
		{
			SetProductID(usbPid);
			isUsbPortOpen = false;
			bufferSize = buffSize;
		}

		// Open
		public bool OpenUSBDevice()
		{
			isUsbPortOpen = false;
			try
			{
				USBDeviceInfo[] deviceInfos = USBDevice.GetDevices(usbGuidString);
				// First throws when no device matches; the catch below turns that into a false
				// result.
				USBDeviceInfo deviceInfo = deviceInfos.First(info => info.VID == DEFAULT_VENDOR_ID && info.PID == currentUsbPid);
				device = new USBDevice(deviceInfo);
				if (device != null)
				{
					// A device with no interfaces stays assigned but is not marked open.
					if (device.Interfaces.Count() > 0)
					{
						USBInterface firstInterface = device.Interfaces[0];
						usbInterface = firstInterface;
						inUsbPipe = usbInterface.InPipe;
						outUsbPipe = usbInterface.OutPipe;
						inUsbPipe.Policy.PipeTransferTimeout = pipeTransferTimeout;
						inUsbPipe.Policy.AutoClearStall = false;
						inUsbPipe.Flush();
						outUsbPipe.Policy.PipeTransferTimeout = pipeTransferTimeout;
						isUsbPortOpen = true;
					}
				}
			}
			catch (Exception)
			{
				isUsbPortOpen = false;
			}
			return isUsbPortOpen;
		}

		public void SetTimeout(int timeOut)
		{
			pipeTransferTimeout = timeOut;
			// While the port is closed the value is only stored, and OpenUSBDevice applies it
			// later.
			if (isUsbPortOpen)
			{
				inUsbPipe.Policy.PipeTransferTimeout = pipeTransferTimeout;
				outUsbPipe.Policy.PipeTransferTimeout = pipeTransferTimeout;
			}
		}

		public void ResetTimeout()
		{
			SetTimeout(DEFAULT_TIMEOUT);
		}

		// Close
		public bool CloseUSBDevice()
		{
			if (device != null)
				device.Dispose();
			isUsbPortOpen = false;
			return true;
		}

		public void ClearBuffer()
		{
			try
			{
				// Errors are ignored, including the one raised before any open when inUsbPipe is
				// still null.
				inUsbPipe.Flush();
			}
			catch
			{
			}
		}

		public int WriteUsbPipe(string txDataString)
		{
			int nLength = 0;
			if (!String.IsNullOrEmpty(txDataString))
			{
				// Returns the character count of the text, not the byte count from
				// Encoding.Default.
				nLength = txDataString.Length;
				byte[] txData = Encoding.Default.GetBytes(txDataString);
				ClearBuffer();
				outUsbPipe.Write(txData);
			}
			return nLength;
		}

		public int WriteByteUsbPipe(ref byte[] byteTxData, int nSize)
		{
			if (nSize > 0)
			{
				byte[] txData = new byte[nSize];
				System.Array.Copy(byteTxData, 0, txData, 0, nSize);
				ClearBuffer();
				outUsbPipe.Write(txData);
			}
			return nSize;
		}

		public byte[] GetCharUsbData(ref int length)
		{
			byte[] byteData = null;
			// The shared buffer is zeroed before each read. A read error or timeout returns null
			// with length 0.
			System.Array.Clear(receivedData, 0, receivedData.Length);
			try
			{
				length = inUsbPipe.Read(receivedData);
				byteData = Transfer(receivedData, length);
			}
			catch
			{
				length = 0;
			}
			return byteData;
		}

		public bool IsUSBOpen()
		{
			return isUsbPortOpen;
		}

		public void SetProductID(int lPID)
		{
			currentUsbPid = lPID;
		}

		public string GetLastError()
		{
			return "";
		}

		public byte GetReadByteAt(int nByte)
		{
			return 0;
		}

		public string GetUSBData(int PipeNo, int ntimeout)
		{
			return "";
		}

		public int ReadCharUSBData(int iPipeNo, int nTimeout)
		{
			return 0;
		}

		public void SetBufferSize(int iBuffSize)
		{
		}

		public byte[] Transfer(byte[] dataFrom, int length)
		{
			byte[] dataTo = new byte[length];
			// Copies only the bytes actually read, e.g. 12 of the 10000.
			System.Buffer.BlockCopy(dataFrom, 0, dataTo, 0, length);
			return dataTo;
		}
	}
}
