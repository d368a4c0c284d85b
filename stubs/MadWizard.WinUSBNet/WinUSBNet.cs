// Stand-in for MadWizard.WinUSBNet, the WinUSB wrapper. There is no WinUSB and no instrument
// here: the devices are those that the environment variable WINUSB_DEVICES names, as entries
// "VID:PID=host:port" separated by ';', each an instrument stand-in listening on a loopback TCP
// port. A device's pipes read and write that connection. Each Write is one transfer, as on USB:
// it goes out as its length (4 bytes, high byte first) and then its bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;

namespace MadWizard.WinUSBNet
{
	public class USBException : Exception
	{
		public USBException(string message, Exception inner = null) : base(message, inner) { }
	}

	public class USBDeviceInfo
	{
		public int VID { get; internal set; }
		public int PID { get; internal set; }
		public string DevicePath { get; internal set; }
	}

	public class USBPipePolicy
	{
		public int PipeTransferTimeout { get; set; }
		public bool AutoClearStall { get; set; }
	}

	public class USBPipe
	{
		private readonly NetworkStream m_stream;
		private readonly Socket m_socket;
		public USBPipePolicy Policy { get; private set; }

		internal USBPipe(TcpClient client)
		{
			m_socket = client.Client;
			m_stream = client.GetStream();
			Policy = new USBPipePolicy();
		}

		public void Write(byte[] buffer)
		{
			try
			{
				m_stream.WriteTimeout = Policy.PipeTransferTimeout > 0 ? Policy.PipeTransferTimeout : System.Threading.Timeout.Infinite;
				byte[] transfer = new byte[4 + buffer.Length];
				for (int i = 0; i < 4; i++)
					transfer[i] = (byte)(buffer.Length >> (24 - 8 * i));
				buffer.CopyTo(transfer, 4);
				m_stream.Write(transfer, 0, transfer.Length);
			}
			catch (Exception e) { throw new USBException("Failed to write to pipe.", e); }
		}

		// Waits up to PipeTransferTimeout for data, then returns what has arrived, at most the
		// buffer's length; throws on timeout as WinUSB does.
		public int Read(byte[] buffer)
		{
			int timeout = Policy.PipeTransferTimeout > 0 ? Policy.PipeTransferTimeout * 1000 : -1;
			try
			{
				if (!m_socket.Poll(timeout, SelectMode.SelectRead))
					throw new USBException("Pipe transfer timed out.");
				int n = m_socket.Receive(buffer);
				if (n == 0) throw new USBException("The device is gone.");
				return n;
			}
			catch (SocketException e) { throw new USBException("Failed to read from pipe.", e); }
		}

		// Discards whatever input is waiting.
		public void Flush()
		{
			byte[] junk = new byte[4096];
			while (m_socket.Available > 0)
				m_socket.Receive(junk);
		}
	}

	public class USBInterface
	{
		public USBPipe InPipe { get; internal set; }
		public USBPipe OutPipe { get; internal set; }
	}

	public class USBDevice : IDisposable
	{
		private readonly TcpClient m_client;
		public USBInterface[] Interfaces { get; private set; }

		public USBDevice(USBDeviceInfo info)
		{
			string[] endpoint = info.DevicePath.Split(':');
			try
			{
				m_client = new TcpClient(endpoint[0], int.Parse(endpoint[1]));
			}
			catch (Exception e) { throw new USBException("Failed to open device " + info.DevicePath + ".", e); }
			m_client.NoDelay = true;
			USBPipe pipe = new USBPipe(m_client);
			Interfaces = new USBInterface[] { new USBInterface { InPipe = pipe, OutPipe = pipe } };
		}

		public static USBDeviceInfo[] GetDevices(string guid)
		{
			List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
			string setting = Environment.GetEnvironmentVariable("WINUSB_DEVICES") ?? "";
			foreach (string entry in setting.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] parts = entry.Split('=');
				string[] ids = parts[0].Split(':');
				devices.Add(new USBDeviceInfo { VID = int.Parse(ids[0]), PID = int.Parse(ids[1]), DevicePath = parts[1].Trim() });
			}
			return devices.ToArray();
		}

		public void Dispose()
		{
			m_client.Close();
		}
	}
}
