using System;
using System.Timers;
using System.Management;

namespace SerialPorts
{
    /// <summary>
    /// Values that specify character-size values
    /// </summary>
    public enum  ByteSize : byte
    {
        /// <summary>
        /// Indicates a datalength of 5 bits per byte
        /// </summary>
        Five = 5,
        /// <summary>
        /// Indicates a datalength of 6 bits per byte
        /// </summary>
        Six = 6,
        /// <summary>
        /// Indicates a datalength of 7 bits per byte
        /// </summary>
        Seven = 7,
        /// <summary>
        /// Indicates a datalength of 8 bits per byte
        /// </summary>
        Eight = 8
    };
    /// <summary>
    /// Handshake: Control the flow of incoming and outgoing data.
    /// </summary>
    public enum Handshake : byte
    {
        /// <summary>
        /// No control of the flow of incoming and outgoing data.
        /// </summary>
        None = 0,
        /// <summary>
        /// Request to send (RTS)
        ///  Clear to send (CTS)
        /// </summary>
        CtsRts = 1,
        /// <summary>
        /// Data set ready
        /// Data terminal ready
        /// </summary>
        DsrDtr = 2,
        /// <summary>
        /// The use of special characters
        /// </summary>
        XonXoff = 3
    };
    /// <summary>
    /// LineSpeed: The baud rate to be used for the communications line.
    /// </summary>
    public enum LineSpeed : int
    {
        /// <summary>
        /// 110 bit/s
        /// </summary>
        Baud_110 = 110,
        /// <summary>
        /// 300 bit/s
        /// </summary>
        Baud_300 = 300,
        /// <summary>
        /// 600 bit/s
        /// </summary>
        Baud_600 = 600,
        /// <summary>
        /// 1200 bit/s
        /// </summary>
        Baud_1200 = 1200,
        /// <summary>
        /// 2400 bit/s
        /// </summary>
        Baud_2400 = 2400,
        /// <summary>
        /// 4800 bit/s
        /// </summary>
        Baud_4800 = 4800,
        /// <summary>
        /// 9600 bit/s
        /// </summary>
        Baud_9600 = 9600,
        /// <summary>
        /// 14400 bit/s
        /// </summary>
        Baud_14400 = 14400,
        /// <summary>
        /// 19200 bit/s
        /// </summary>
        Baud_19200 = 19200,
        /// <summary>
        /// 38400 bit/s
        /// </summary>
        Baud_38400 = 38400,
        /// <summary>
        /// 56000 bit/s
        /// </summary>
        Baud_56000 = 56000,
        /// <summary>
        /// 57600 bit/s
        /// </summary>
        Baud_57600 = 57600,
        /// <summary>
        /// 115200 bit/s
        /// </summary>
        Baud_115200 = 115200,
        /// <summary>
        /// 128000 bit/s
        /// </summary>
        Baud_128000 = 128000,
        /// <summary>
        /// 256000 bit/s
        /// </summary>
        Baud_256000 = 256000
    };
    /// <summary>
    /// Parity:  The parity-checking protocol.
    /// </summary>
    public enum Parity : byte
    {
        /// <summary>
        /// No parity scheme is to be used, that means no parity bits are transmitted.
        /// </summary>
        None = 0,
        /// <summary>
        /// The parity bit is set in such a way that the total number of ones in the bit group (the data bits plus the parity bit) is odd.
        /// </summary>
        Odd = 1,
        /// <summary>
        /// The parity bit is set in such a way that the total number of ones in the bit group (the data bits plus the parity bit) is even.
        /// </summary>
        Even = 2,
        /// <summary>
        /// The parity bit is always 1.
        /// </summary>
        Mark = 3,
        /// <summary>
        /// The parity bit is always 0.
        /// </summary>
        Space = 4
    };
    /// <summary>
    /// StopBits: The number of stop bits to be used.
    /// </summary>
    public enum StopBits : byte
    {
        /// <summary>
        /// 1.0 stop bit
        /// </summary>
        One = 0,
        /// <summary>
        /// 1.5 stop bits
        /// </summary>
        OneFive = 1,
        /// <summary>
        /// 2.0 stop bits
        /// </summary>
        Two = 2,

    };
    /// <summary>
    /// Extended Codes:
    /// </summary>
    public enum ExtCodes : uint
    {
        /// <summary>
        /// Simulate the character "X-OFF" being received
        /// </summary>
        SetXOFF = 1,
        /// <summary>
        /// Simulate the character "X-ON" being received
        /// </summary>
        SetXON = 2,
        /// <summary>
        /// Set RTS signal
        /// </summary>
        SetRTS = 3,
        /// <summary>
        /// Clear RTS signal
        /// </summary>
        ClrRTS = 4,
        /// <summary>
        /// Set DTR signal
        /// </summary>
        SetDTR = 5,
        /// <summary>
        /// Clear DTR signal
        /// </summary>
        ClrDTR = 6,
        /// <summary>
        /// Reset device if possible
        /// </summary>
        ResetDEV = 7,
        /// <summary>
        /// Set the device break line
        /// </summary>
        SetBreak = 8,
        /// <summary>
        /// Clear the device break line
        /// </summary>
        ClrBreak = 9
    };

    /// <summary>
    /// Values run 0 to 3. The Handshake member here is separate from the Handshake enum above.
    /// </summary>
    public enum PinState : byte
    {
        Disable = 0,
        Enable = 1,
        Handshake = 2,
 		Toggle = 3

    }

    /// <summary>
    /// event sinks for notification purposes
    /// </summary>
    public delegate void VoidFunc();
    /// <summary>
    /// Signature of the error sink. SerialComm binds OnError to it, which stores the text as the
    /// status.
    /// </summary>
    public delegate void StrnFunc(string s);
    /// <summary>
    /// Signature of the receive sink. SerialComm binds OnRecvI to it, which decodes the bytes as
    /// UTF-8.
    /// </summary>
    public delegate void ByteFunc(byte[] b);
    public delegate void BoolFunc(Boolean b);

    /// <summary>
    /// Structure used to wrap events from SerialCommLibrary
    /// Only used during the loading and initialization of SerialCommLibrary
    /// </summary>
    public struct WithEvents
    {
        // control events
        public VoidFunc Break, TxDone;
        /// <summary>
        /// SerialComm sets only Error and RxChar, so the other sinks stay null.
        /// </summary>
        public StrnFunc Error;

        // character events
        public ByteFunc RxChar;

        // modem signals
        public BoolFunc CtsSig, DsrSig, RlsdSig, RingSig;
    }

}

namespace SerialPorts
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// Port settings, kept in an XML file. Save("") writes to the file the port was given.
    /// </summary>
    public class PortSettings
    {
        public string PortName = "COM1:";
        public LineSpeed BaudRate = LineSpeed.Baud_9600;
        public Parity Parity = Parity.None;
        public ByteSize DataBits = ByteSize.Eight;
        public StopBits StopBits = StopBits.One;
        public Handshake FlowCtrl = Handshake.None;
        public bool ReceiveMode = false;
        public PinState DtrControl = PinState.Enable;
        public PinState RtsControl = PinState.Enable;
        [XmlIgnore]
        public string FileName = "";

        /// <summary>
        /// Sets the DTR and RTS lines from FlowCtrl: the pair it names hands over to the
        /// handshake, the other stays raised.
        /// </summary>
        public void SetFlowControl()
        {
            DtrControl = (FlowCtrl == Handshake.DsrDtr) ? PinState.Handshake : PinState.Enable;
            RtsControl = (FlowCtrl == Handshake.CtsRts) ? PinState.Handshake : PinState.Enable;
        }

        public void Save(string strFile)
        {
            if (strFile == "") strFile = FileName;
            if (strFile == null || strFile == "") return;
            using (StreamWriter sw = new StreamWriter(strFile))
                new XmlSerializer(typeof(PortSettings)).Serialize(sw, this);
        }

        /// <summary>
        /// Settings read from the file, or the defaults when there is none.
        /// </summary>
        public static PortSettings Load(string strFile)
        {
            PortSettings cnfg = new PortSettings();
            if (strFile != "" && File.Exists(strFile))
            {
                using (StreamReader sr = new StreamReader(strFile))
                    cnfg = (PortSettings)new XmlSerializer(typeof(PortSettings)).Deserialize(sr);
            }
            cnfg.FileName = strFile;
            return cnfg;
        }
    }

    /// <summary>
    /// A serial port "COMn:" on System.IO.Ports. Reads poll: Recv returns what has arrived and
    /// raises no event for it. Faults are kept in Fault and reported through the Error sink.
    /// </summary>
    public class SerialPort
    {
        private System.IO.Ports.SerialPort m_port;
        private WithEvents m_func;
        private string m_strFault = "";

        public PortSettings Cnfg;

        public SerialPort(WithEvents func, string strPortName) : this(func, strPortName, "")
        {
        }

        /// <summary>
        /// strProfile names the settings file; neither constructor opens the port.
        /// </summary>
        public SerialPort(WithEvents func, string strPortName, string strProfile)
        {
            m_func = func;
            Cnfg = PortSettings.Load(strProfile);
            Cnfg.PortName = strPortName;
        }

        public string ConfigFileName
        {
            get { return Cnfg.FileName; }
            set { Cnfg.FileName = value; }
        }

        public string Fault
        {
            get { return m_strFault; }
        }

        public bool IsOpen
        {
            get { return m_port != null && m_port.IsOpen; }
        }

        private void OnFault(string strFault)
        {
            m_strFault = strFault;
            if (m_func.Error != null) m_func.Error(strFault);
        }

        /// <summary>
        /// True when the port "COMn:" exists on this machine.
        /// </summary>
        public bool Available(string strPortName)
        {
            string strName = strPortName.TrimEnd(':');
            return Array.IndexOf(System.IO.Ports.SerialPort.GetPortNames(), strName) > -1 || File.Exists(strName);
        }

        /// <summary>
        /// Opens COMn with the current settings.
        /// </summary>
        public bool Open(int n)
        {
            try
            {
                System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort("COM" + n, (int)Cnfg.BaudRate);
                port.Parity = (System.IO.Ports.Parity)Cnfg.Parity;
                port.DataBits = (int)Cnfg.DataBits;
                port.StopBits = Cnfg.StopBits == StopBits.Two ? System.IO.Ports.StopBits.Two
                    : Cnfg.StopBits == StopBits.OneFive ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One;
                port.Handshake = Cnfg.FlowCtrl == Handshake.CtsRts ? System.IO.Ports.Handshake.RequestToSend
                    : Cnfg.FlowCtrl == Handshake.XonXoff ? System.IO.Ports.Handshake.XOnXOff : System.IO.Ports.Handshake.None;
                // The framework has no DSR/DTR flow control: DTR is raised instead.
                port.DtrEnable = Cnfg.DtrControl != PinState.Disable;
                port.RtsEnable = Cnfg.FlowCtrl != Handshake.CtsRts && Cnfg.RtsControl != PinState.Disable;
                port.Open();
                m_port = port;
                m_strFault = "";
                return true;
            }
            catch (Exception e)
            {
                OnFault("ERROR - Cannot open COM" + n + ": " + e.Message);
                return false;
            }
        }

        public void Close()
        {
            if (m_port != null)
            {
                m_port.Close();
                m_port = null;
            }
        }

        public uint Send(byte[] b, int nSize)
        {
            try
            {
                m_port.Write(b, 0, nSize);
                return (uint)nSize;
            }
            catch (Exception e)
            {
                OnFault("ERROR - Cannot send: " + e.Message);
                return 0;
            }
        }

        /// <summary>
        /// Takes what has arrived; b is exactly as long as that, and empty when nothing has.
        /// </summary>
        public uint Recv(out byte[] b)
        {
            return RecvByCount(out b, uint.MaxValue);
        }

        /// <summary>
        /// Takes at most nCount of the bytes that have arrived.
        /// </summary>
        public uint RecvByCount(out byte[] b, uint nCount)
        {
            b = new byte[0];
            try
            {
                if (m_port == null) return 0;
                int n = (int)Math.Min((long)m_port.BytesToRead, nCount);
                if (n > 0)
                {
                    b = new byte[n];
                    n = m_port.Read(b, 0, n);
                    Array.Resize(ref b, n);
                }
            }
            catch (Exception e)
            {
                OnFault("ERROR - Cannot receive: " + e.Message);
            }
            return (uint)b.Length;
        }
    }
}
