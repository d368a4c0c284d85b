/*
 * Adapts a SerialPorts.SerialPort to the Comm base. A constructor builds the event sink, lists the
 * COM ports present and loads settings, and OpenPort then opens the port those settings name.
 * Outgoing text gets m_strCmdTerm appended and is sent as UTF-8 bytes. RxBuffer and RxByteBuffer
 * run ReadBuffer on a worker thread, which polls until the end marker m_strEndRec arrives or
 * ReadingRetray empty polls pass, then signals eventReadBuf. Received text accumulates in
 * m_strRxString and m_strRxData, and a settings change made while the port is open closes and
 * reopens it.
 */
using System;
using SerialPorts;

namespace Hardware
{
    public class SerialComm:Comm
    {
        private SerialPorts.SerialPort Port;
        /// <summary>
        /// Event sink struct handed to each SerialPorts.SerialPort this class creates; its Error
        /// sink routes port faults into m_strStatus.
        /// </summary>
        private SerialPorts.WithEvents Func;
        /// <summary>
        /// Signalled by ReadBuffer when it stops; RxBuffer and RxByteBuffer reset it before each
        /// read and then wait on it.
        /// </summary>
        public System.Threading.ManualResetEvent eventReadBuf;
        private int m_iDelay = 50;

        public SerialComm(string strPortName)
        {
            // For "USB", "ASYNC" or any name under four characters, the object is left with no
            // port, timer, sink or read event. ClosePort, PortIndex and PortName check Port for
            // null, while the other members dereference it directly.
            if ((strPortName == "USB")||(strPortName == "ASYNC")) return;
            if (strPortName.Length < 4) return;

            tmrRecvTimer = new System.Timers.Timer();
            // A fresh System.Timers.Timer has a 100 ms Interval, so m_strRecvRate starts as "100".
            m_strRecvRate = Convert.ToString(tmrRecvTimer.Interval);        //in ms

            // WithEvents is a struct and is copied into each SerialPort, so its sinks must be
            // assigned before FillAvailable and the Port constructor receive it.
            Func = new WithEvents();
            Func.Error = new StrnFunc(this.OnError);
            Func.RxChar = new ByteFunc(this.OnRecvI);

            // One slot for each of COM1..COM32; ports that are found fill the array from index 0,
            // and unused slots stay null.
            m_strAvailablePorts = new string[32];
            this.FillAvailable(this.m_strAvailablePorts);

            // The two-argument SerialPort constructor loads an empty profile, so Cnfg starts at
            // the PortSettings defaults with no file name, and Save("") writes nothing until
            // ConfigFileName is set.
            Port = new SerialPorts.SerialPort(this.Func, strPortName);
            // ReadBuffer ends a read once ArrayFind reports this marker in a received chunk.
            this.m_strEndRec = "OK";

            eventReadBuf = new System.Threading.ManualResetEvent(false);
        }

        public SerialComm(string strPortName, string strProfile)
        {
            // Unlike the first constructor, this one does not turn away "ASYNC"; names under four
            // characters still return early, and Cnfg is loaded from the strProfile settings file.
            if (strPortName.Length < 4) return;

            tmrRecvTimer = new System.Timers.Timer();
            m_strRecvRate = Convert.ToString(tmrRecvTimer.Interval);        //in ms

            Func = new WithEvents();
            Func.Error = new StrnFunc(this.OnError);
            Func.RxChar = new ByteFunc(this.OnRecvI);

            m_strAvailablePorts = new string[32];
            this.FillAvailable(this.m_strAvailablePorts, strProfile);

            Port = new SerialPorts.SerialPort(Func, strPortName , strProfile);
            this.m_strEndRec = "OK";

            eventReadBuf = new System.Threading.ManualResetEvent(false);
        }

        protected void Dispose(bool disposing)
        {
        }

        #region Device_Interface methods

        public override bool OpenPort()
        {
            return  PortControl();
        }

        public override bool Send(string str)
        {
            bool retBool = false;

            // Example: if m_strCmdTerm is "\r", Send("VER") transmits the UTF-8 bytes of "VER\r".
            // The result only reflects whether the port is open, not how many bytes were written.
            m_strTxString = str + m_strCmdTerm;
            if (Port.IsOpen)
            {
                if (m_strTxString != "")
                {
                    this.SendStr(m_strTxString);
                }
                retBool = true;
                m_strStatus = "Sent The Transmit Line.";
            }
            else
            {
                m_strStatus = "ERROR - Cannot Send: The Serial Port Is Closed.";
            }
            return retBool;
        }

        /// <summary>
        /// A null value is ignored and the current name is kept; this name is the file that
        /// Save("") writes to.
        /// </summary>
        public override string ConfigFileName
        { get { return this.Port.ConfigFileName; } set { if (value != null) { this.Port.ConfigFileName = value; } } }

        /// <summary>
        /// The settings are saved only when the user confirms the dialog with OK, and the return
        /// value reports whether they were.
        /// </summary>
        public override bool Config()
        {
            bool IsDirty = false;
            SerialPorts.Settings f = new SerialPorts.Settings(this.Port.ConfigFileName, 
                                            this.Port.Cnfg, this.m_strAvailablePorts);
            System.Windows.Forms.DialogResult result;
            result = f.ShowDialog();
            IsDirty = result == System.Windows.Forms.DialogResult.OK;
            if (IsDirty) { f.Save(); }
            return IsDirty;
        }

        /// <summary>
        /// Names are matched against Handshake enum names such as "CtsRts", not the "CTS/RTS" form
        /// that HandShakeType uses, and any other string selects XonXoff. The settings are saved
        /// without a dialog, and the result is always true.
        /// </summary>
        public override bool Config(string strHandshake)
        {
            Handshake hsk;
            if (strHandshake == (Handshake.CtsRts).ToString())
                hsk = Handshake.CtsRts;
            else if (strHandshake == (Handshake.DsrDtr).ToString())
                hsk = Handshake.DsrDtr;
            else if (strHandshake == (Handshake.None).ToString())
                hsk = Handshake.None;
            else
                hsk = Handshake.XonXoff;

            Settings f = new Settings(this.Port.ConfigFileName, 
                                        this.Port.Cnfg, this.m_strAvailablePorts, hsk);
            f.Save();
            return true;
        }


        /// <summary>
        ///  PC Serial port is auto configured to iBaudRate without user intervention!
        /// </summary>
        /// <param name="iBaudRate"></param>
        /// <returns></returns>
        public override bool Config(int iBaudRate)
        {
            return Config(iBaudRate, false);
        }


        //One function to config 1) from Flash Activity, PC Serial Port is configured ONLY to
        // iBaudRate without user intervention, or 2) init device process where user intervention required
        public override bool Config(int iBaudRate, bool bShowDialog)
        {
            // The baud rate is applied and saved before the dialog opens. The dialog's settings
            // are saved even when it is cancelled, in which case the result is false; without a
            // dialog the result is always true.
            bool IsDirty = true;
            this.ConfigBaudRate(iBaudRate);

            SerialPorts.Settings dlg = new Settings(this.Port.ConfigFileName,
                                        this.Port.Cnfg, this.m_strAvailablePorts);
            
            if (bShowDialog)
            {
                System.Windows.Forms.DialogResult result;
                result = dlg.ShowDialog();
                IsDirty = result == System.Windows.Forms.DialogResult.OK;
            }
            
            dlg.Save();
            return IsDirty;
        }

        public override bool ConfigBaudRate(int iBaudRate)
        {
            string strBaudRate;
            strBaudRate = iBaudRate.ToString();
            // The int is cast directly: 19200 becomes Baud_19200, and a number that has no
            // LineSpeed name is stored as that bare number.
            this.Port.Cnfg.BaudRate = (LineSpeed)(int.Parse(strBaudRate));
            // 3 is Handshake.XonXoff, so every baud change also selects XON/XOFF. SetFlowControl
            // then leaves both DTR and RTS enabled, and Save("") writes to Cnfg.FileName when one
            // is set.
            this.Port.Cnfg.FlowCtrl = (Handshake)(byte.Parse("3"));
            this.Port.Cnfg.SetFlowControl();
            this.Port.Cnfg.Save("");
            return true;
        }

        public override void ClosePort()
        {
            if (this.Port == null)
                return;
            if (this.Port.IsOpen)
            {
                this.Port.Close();
            }
            // PortControl refills these two snapshots on the next successful open.
            m_strSettings = "";
            m_strHandShake = "";
            tmrRecvTimer.Enabled = false;
            m_strStatus = "Selected Port Closed.";
        }

        public override void Quit()
        {
            this.ClosePort();
            this.Port = null;
        }

        private void FillAvailable(string[] strAvailable)
        {
            string strCOM;
            int nIndex = 0;

            // The temporary port is used only for its Available check, which looks for "COMn"
            // among the system port names or as an existing file. COM1..COM32 are tried in order,
            // and hits are packed from index 0.
            SerialPorts.SerialPort port = new SerialPorts.SerialPort(this.Func, "COM1:");
            for (int i = 1; i <= 32; i++)
            {
                strCOM = "COM" + Convert.ToString(i) + ":";
                if (port.Available(strCOM))
                {
                    strAvailable[nIndex] = strCOM;
                    nIndex = nIndex + 1;
                }
            }
        }

        private void FillAvailable(string[] strAvailable, string strProfile)
        {
            string strCOM;
            int nIndex = 0;

            SerialPorts.SerialPort port = new SerialPorts.SerialPort(this.Func, "COM1:", strProfile);
            for (int i = 1; i <= 32; i++)
            {
                strCOM = "COM" + Convert.ToString(i) + ":";
                if (port.Available(strCOM))
                {
                    strAvailable[nIndex] = strCOM;
                    nIndex = nIndex + 1;
                }
            }
        }

        public override void RxDataUpdate(string s)
        {
            // m_nRxBytes counts characters of the decoded text, not raw bytes. m_nRxCount is its
            // string form, and m_strRxData mirrors the whole accumulated text.
            m_nRxBytes += s.Length;
            m_strRxString = m_strRxString + s;

            m_nRxCount = Convert.ToString(m_nRxBytes);
            m_strRxData = m_strRxString;
        }

        public override void RxDataUpdateNotAppend(string s)
        {
            // Unlike RxDataUpdate, this discards earlier text, so the count and both strings
            // describe s alone.
            m_nRxBytes = s.Length;
            m_strRxString = s;

            m_nRxCount = Convert.ToString(m_nRxBytes);
            m_strRxData = m_strRxString;
        }

        private int PortIndex
        {
            get
            {
                int nIndex = -1;
                if (this.Port != null)
                {
                    string strName = this.Port.Cnfg.PortName; //"COMx:"
                    // Parses the digits between "COM" and the trailing colon: "COM12:" gives
                    // Substring(3, 2) = "12", so 12. Without the colon, "COM12" yields 1 and
                    // "COM3" yields an empty string that Convert.ToInt32 rejects.
                    nIndex = Convert.ToInt32(strName.Substring(3, strName.Length - 4), 10);
                }
                return nIndex;
            }
        }

        public override string PortName
        {
            get
            {
                string strName = "";
                if (this.Port != null)
                {
                    strName = this.Port.Cnfg.PortName; //"COMx:"
                }
                return strName;
            }
        }

        private bool PortControl()
        {
            bool bState = false;

            // A port that is already open is left alone and the result is false, so OpenPort
            // returns true only for the call that opened it.
            if (!this.Port.IsOpen)
            {
                if (!this.Port.Open(this.PortIndex))
                {
                    m_strStatus = this.Port.Fault;
                }
                else
                {
                    this.m_strSettings = this.PortSettings; //settings param configured through Config() prior
                    this.m_strHandShake = this.HandShakeType; //settings param configured through Config() prior
                    m_strStatus = "Selected Port Opened OK.";
                    bState = true;
                }
            }
            return bState;
        }


        private UInt32 SendStr(string s)
        {
            UInt32 eWritten = 0;
            if (s != "")
            {
                byte[] data = new byte[s.Length];
                // SendBuf is given the UTF-8 byte length, which exceeds s.Length for non-ASCII
                // text; for example, "é" is two bytes.
                data = System.Text.Encoding.UTF8.GetBytes(s);
                eWritten = SendBuf(data, data.Length);
            }
            return eWritten;
        }

        public override bool SendByte(byte[] cBuffer, int nSize)
        {
            bool retStatus = false;
            uint cSent = 0;
            // Each terminator character is cast to a byte, keeping its low 8 bits; 3 data bytes
            // with terminator "\r\n" go out as one 5-byte buffer. The result is true when SendBuf
            // returns a nonzero count.
            int nTermSize = m_strCmdTerm.Length;

            //Send Buffer without attaching terminating string at the end
            if (nTermSize == 0) 
            {
                cSent = SendBuf (cBuffer, nSize);
                retStatus = (0 != cSent);
            }
            else //Attach termination string and Send the Buffer
            {
                byte[] buf = new byte[nSize + nTermSize];

                for (int i = 0; i < nSize; i++)
                {
                    buf[i] = cBuffer[i];
                }
                for (int i = 0; i < nTermSize; i++)
                {
                    buf[nSize + i] = (byte)m_strCmdTerm[i];
                }
                cSent = SendBuf(buf, (nSize + nTermSize));
                retStatus = (0 != cSent);
            }
            return retStatus;
        }

        private UInt32 SendBuf(byte[] b, int nSize)
        {
            UInt32 eWritten = 0;
            if (nSize > 0)
            {
                eWritten = this.Port.Send(b, nSize);
                // Port.Send returns nSize or 0, and this compares it with the full array length.
                // So a failed write, or an nSize smaller than the array, puts Port.Fault into
                // m_strStatus.
                if (eWritten != b.Length)
                {
                    m_strStatus = Port.Fault;
                }
            }
            return eWritten;
        }

        public override string GetStatus()
        {
            return m_strStatus;
        }

        public override string PortSettings
        {
	        get 
	        { 
                // queries port configuration
                string portConfig = "";

                // Builds baud:parity:databits:stopbits. Substring(5) strips "Baud_" from the enum
                // name, so Baud_9600 with None, Eight and One gives "9600:N:8:1".
                portConfig = this.Port.Cnfg.BaudRate.ToString().Substring(5);
                portConfig = portConfig + ":" + this.Port.Cnfg.Parity.ToString().Substring(0, 1);
                portConfig = portConfig + ":" + ((byte)(Port.Cnfg.DataBits)).ToString();
                if (this.Port.Cnfg.StopBits == StopBits.One)
                    portConfig = portConfig + ":" + "1";
                else if (this.Port.Cnfg.StopBits == StopBits.OneFive)
                    portConfig = portConfig + ":" + "1.5";
                else if (this.Port.Cnfg.StopBits == StopBits.Two)
                    portConfig = portConfig + ":" + "2";
                return portConfig;

	        }
	        set
	        { 
                // sets port configuration
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(",");
                // Needs at least five comma-separated fields: name, baud, data bits, parity code,
                // stop-bit code. "COM2:,19200,8,0,0" selects COM2 at 19200 with 8 data bits, no
                // parity and one stop bit. Fewer fields change nothing, and this is not the format
                // the getter returns.
                string[] strAry = reg.Split(value);
                int count = strAry.Length;
                if (count < 5)
                    return;
                Port.Cnfg.PortName = strAry[0];
                Port.Cnfg.BaudRate = (LineSpeed)(int.Parse(strAry[1]));
                Port.Cnfg.Parity = (Parity)(byte.Parse(strAry[3]));
                Port.Cnfg.DataBits = (ByteSize)(byte.Parse(strAry[2]));
                Port.Cnfg.StopBits = (StopBits)(byte.Parse(strAry[4]));

                if (this.Port.IsOpen)
                {
                    // re-open the open port with new settings
                    this.Port.Close();
                    System.Threading.Thread.Sleep(500);
                    this.OpenPort();
                }
            }
        }

        public override string HandShakeType
        {
            get 
            {
                // queries handshake protocol
                string str = "UNKOWN";
                if (Port.Cnfg.FlowCtrl == Handshake.None)
                    str = "NONE";
                else if (Port.Cnfg.FlowCtrl == Handshake.CtsRts)
                    str = "CTS/RTS";
                else if (Port.Cnfg.FlowCtrl == Handshake.DsrDtr)
                    str = "DSR/DTR";
                else if (Port.Cnfg.FlowCtrl == Handshake.XonXoff)
                    str = "XON/XOFF";
                else
                    str = "UNKOWN";
                return str;
            }
            set 
            {
                // sets handshake protocol
                string str = value.ToUpper();
                // Matching is by prefix after upper-casing, so "xonxoff" selects XonXoff. An
                // unrecognised value keeps the current flow control, but an open port is still
                // reopened.
                if (str.IndexOf("NONE") == 0)
                    Port.Cnfg.FlowCtrl = Handshake.None;
                else if (str.IndexOf("CTS/RTS") == 0)
                    Port.Cnfg.FlowCtrl = Handshake.CtsRts;
                else if (str.IndexOf("DSR/DTR") == 0)
                    Port.Cnfg.FlowCtrl = Handshake.DsrDtr;
                else if (str.IndexOf("XON/XOFF") == 0)
                    Port.Cnfg.FlowCtrl = Handshake.XonXoff;
                else if (str.IndexOf("XONXOFF") == 0)
                    Port.Cnfg.FlowCtrl = Handshake.XonXoff;

                if (this.Port.IsOpen)
                {
                    // re-open the open port with new settings
                    this.Port.Close();
                    System.Threading.Thread.Sleep(500);
                    this.OpenPort();
                }

            }
        }

        // returns true if a port is open
        public override bool IsOpen
        {
            get
            {
                return Port.IsOpen;
            }
        }

        #endregion

        #region comm_functions of interest to repeatedly call on a timers and responses
        // Gets number of settable parameters + measured/computed
        public override string RxBuffer()
        {
            return RxBuffer(50);  // use the default delay in the read.
        }

        public override string RxBuffer(int iDelay)
        {
            // Updates m_strRxString
            // The m_strEndRec = the rx cmd term.  Read till cmd term is read or TIMEOUT.
            this.m_iDelay = iDelay;
            // ReadBuffer runs on its own thread while this one blocks. WaitOne has no timeout, so
            // the wait ends only when ReadBuffer signals, either at the end marker or after
            // ReadingRetray empty polls in a row. With ReadingRetray at 20 and a 50 ms delay, a
            // read gives up about one second after the last data.
            System.Threading.Thread readBufferThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ReadBuffer));
            this.eventReadBuf.Reset();
            readBufferThread.Start();
            if (this.eventReadBuf.WaitOne())
            {
                readBufferThread.Abort();
                readBufferThread.Join();
                System.Threading.Thread.Sleep(100);
            }
            else
            {
                // Time out
                readBufferThread.Abort();
                readBufferThread.Join();
                System.Threading.Thread.Sleep(100);
                m_strRxData = "";
            }
            // m_strRxData holds all text appended since it was last replaced, not just the text
            // from this read.
            return m_strRxData;
        }

        // This is using in taking screen capture of the 100 LTC
        public override byte[] RxByteBuffer()
        {
            try
            {
                // Updates m_strRxString
                // Updates m_cBufBinData
                // The m_strEndRec != the rx cmd term.  Read till end marker is read or TIMEOUT.

                // Updates m_strRxString
                System.Threading.Thread readBufferThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ReadBuffer));
                this.eventReadBuf.Reset();
                readBufferThread.Start();
                if (this.eventReadBuf.WaitOne())
                {
                    readBufferThread.Abort();
                    readBufferThread.Join();
                    System.Threading.Thread.Sleep(100);
                    //m_strRxData ->set in in ReadBuffer
                    //m_RxByteData ->set in in ReadBuffer --> RxByteDataUpdate()
                }
                else
                {
                    // Time out
                    readBufferThread.Abort();
                    readBufferThread.Join();
                    System.Threading.Thread.Sleep(100);
                    m_strRxData = "";
                }

                // The RxByteDataUpdate override refreshes m_RxByteData for each chunk that
                // ReadBuffer receives.
                return m_RxByteData;
            }
            catch (Exception ex)
            {
                string strMessage = "Error: ";
                strMessage = strMessage + ex.Message;
                strMessage = strMessage + " Line: ";
                strMessage = strMessage + ex.Source;
                return new byte[1];
            }
        }


        private void ReadBuffer()
        {
            long nCount = 0;
            bool bEndMarkerRead = false;

            // nCount resets whenever data arrives, so ReadingRetray limits consecutive empty polls
            // rather than total polls.
            while (!bEndMarkerRead && (nCount < this.ReadingRetray))
            {
                byte[] b;
                int nNumberofBytes = (int)Port.Recv(out b);
                if (nNumberofBytes > 0)
                {
                    RxByteDataUpdate(ref b);
                    bEndMarkerRead = ArrayFind(ref b, this.m_strEndRec);
                    nCount = 0;
                    RxDataUpdate(System.Text.Encoding.UTF8.GetString(b));
                }
                else
                {
                    nCount = nCount + 1;
                }
                // The delay also follows the chunk that holds the marker, so each read lasts at
                // least one delay.
                System.Threading.Thread.Sleep(m_iDelay); //50-100
            }

            this.eventReadBuf.Set();
        }

        // All Data recieved is appended on to the buffer.
        public override string RecieveBuffer()
        {
            byte[] cRxBuff;
            // A single poll with no waiting: whatever has arrived is appended, and the accumulated
            // text is returned even when nothing new came.
            uint cRet = Port.Recv(out cRxBuff);
            if(cRet > 0) 
            { 
                RxByteDataUpdate(ref cRxBuff);
                this.RxDataUpdate(System.Text.Encoding.UTF8.GetString(cRxBuff));
            }
            return m_strRxData; 
        }

        //Use this function to capture Multimedia data (MG2) since terminating string at the end is NOT a carriage return
        public override byte[] RecieveBufferByCount()
        {
            byte[] cRxBuff = null;
            uint cRet = Port.Recv(out cRxBuff);
            // Recv returns an empty array when nothing has arrived; this turns that case into
            // null.
            if (cRet == 0)
                cRxBuff = null;
            return cRxBuff;
        }

        public override byte[] RecieveBufferByCount(uint iCount)
        {
            byte[] cRxBuff = null;
            // At most iCount bytes are taken, and the rest stays in the port for the next call.
            uint cRet = Port.RecvByCount(out cRxBuff, iCount);
            if (cRet == 0)
                cRxBuff = null;
            return cRxBuff;
        }
        #endregion

        public override bool ReceiveMode
        {
            get { return Port.Cnfg.ReceiveMode; }
            set { Port.Cnfg.ReceiveMode = value; }
        }

        /// <summary>
        /// Keeps m_RxByteData, which RxByteBuffer returns, equal to the bytes received so far.
        /// </summary>
        protected override void RxByteDataUpdate(ref byte[] b)
        {
            base.RxByteDataUpdate(ref b);
            // A fresh copy of the first m_lBufferLength bytes of m_byteRxBuffer, so an array that
            // RxByteBuffer returned earlier keeps its contents.
            m_RxByteData = new byte[m_lBufferLength];
            Array.Copy(m_byteRxBuffer, m_RxByteData, m_lBufferLength);
        }

        internal void OnError(string fault)
        {
            // Wired as Func.Error, so SerialPort fault messages land in m_strStatus and show
            // through GetStatus.
            m_strStatus = fault;
        }

        internal void OnRecvI(byte[] b)
        {
            // Wired as Func.RxChar; the bytes passed in are decoded as UTF-8 and appended to the
            // received text.
            this.RxDataUpdate(System.Text.Encoding.UTF8.GetString(b));
        }

    }
}
