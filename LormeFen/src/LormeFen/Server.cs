/*
 * Accepts TCP connections on a port, decodes each connection's bytes to text, and splits that text
 * into messages ended by the terminator string, raising Notify once per connection and once per
 * complete message. Accepting runs as a chain of asynchronous BeginAccept calls. Each accepted
 * socket gets a StateObject, kept in connectedSocks, that carries its buffer and unfinished text
 * from one BeginReceive callback to the next. Start must run before Stop, since it creates the
 * events Stop waits on. Both Send overloads write to the socket held in handler, which each accept
 * overwrites and RemoveSocket clears.
 */
using System;
using System.Collections;
using System.Data;
using System.Threading;
using System.Text;
using System.Net;
using System.Net.Sockets;


namespace LormeFen
{
    /// <summary>
    /// Summary description for Server.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Raised with Connected and the new StateObject after each accept, and with ReceivedData
        /// once per complete message; nothing is raised while Stop is running.
        /// </summary>
        public event Server.NotifyEventHandler Notify;

        public delegate void NotifyEventHandler(NotifyCommand command, object data);
        
        /// <summary>
        /// Static, so the choice covers every Server in the process: true means ASCII and false
        /// means UTF-8, for decoding received bytes, encoding outgoing strings and encoding the
        /// terminator.
        /// </summary>
        private static bool m_bOldGage = true;
        protected int portNumber = 0;
        protected int maxSockets = 0;
        protected int sockCount = 0;
        private int convID = 0;
        private const int numThreads = 1;
        private bool ShuttingDown = false;
        protected Hashtable connectedHT = new Hashtable();
        protected ArrayList connectedSocks;
        private ManualResetEvent allDone = new ManualResetEvent(false);
        private Thread serverThread = (Thread)null;
        /// <summary>
        /// Start fills these events, so Stop and a failing StartListening both rely on Start having
        /// run first.
        /// </summary>
        private AutoResetEvent[] threadEnd = new AutoResetEvent[numThreads];
        private bool _disconnecting = false;
        private ManualResetEvent _asyncEvent = new ManualResetEvent(true);
        /// <summary>
        /// Holds only the most recently accepted socket, and Stop and both Send overloads act on it
        /// alone.
        /// </summary>
        private Socket handler = (Socket)null;
        private Timer lostTimer = null;
        protected string title;
        private const int timerTimeout = (5 * 60 * 1000);
        private const int timeoutMinutes = 3;

        public Socket listener = null;

        public Server(int port, string title, string attr)
        {
            this.portNumber = port;
            this.title = title;
            // Connections beyond this count are accepted and then closed again in AcceptCallback.
            this.maxSockets = 10000;

            connectedSocks = new ArrayList(maxSockets);
        }

        public static bool OldGage
        {
            get { return Server.m_bOldGage; }
            set { Server.m_bOldGage = value; }
        }

        public static string Terminator
        {
            get { return "<data_end>"; }
        }

        /// <summary>
        /// Builds a new array on every read; because the terminator is plain ASCII text, both
        /// encodings give the same bytes.
        /// </summary>
        public static byte[] TerminatorBytes
        {
            get
            {
                if (Server.m_bOldGage)
                    return Encoding.ASCII.GetBytes(Server.Terminator);
                else
                    return Encoding.UTF8.GetBytes(Server.Terminator);
            }
        }

        /// <summary>
        /// Returns false when the port could not be bound or listened on.
        /// </summary>
        public bool Start()
        {
            // Cleared here so Send works again after a Stop.
            this.ShuttingDown = false;
            for (int num = 0; num < numThreads; ++num)
                this.threadEnd[num] = new AutoResetEvent(false);
            bool bListening = this.StartListening();
            this._asyncEvent.Reset();
            return bListening;
        }

        /// <summary>
        /// Drops entries whose socket is already null and corrects sockCount, then closes
        /// connections whose stamp is old. The stamp's ticks are subtracted from now, so a stamp of
        /// 10:00 read at 10:05 leaves a value whose Minute is 5, which is over 3 and removes the
        /// socket.
        /// </summary>
        private void CheckSockets(object eventState)
        {
            try
            {
                foreach (StateObject ss in this.connectedSocks)
                {
                    if (ss.workSocket == null)
                    {
                        lock (this.connectedSocks)
                        {
                            if (this.connectedSocks.Contains(ss))
                            {
                                this.connectedSocks.Remove(ss);
                                Interlocked.Decrement(ref this.sockCount);
                            }
                        }
                    }
                    else
                    {
                        DateTime n = DateTime.Now;
                        n = n.AddTicks(-ss.TimeStamp.Ticks);
                        if (n.Minute > timeoutMinutes)
                        {
                            RemoveSocket(ss);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
            }
        }

        public void Stop()
        {
            // Set first so RaiseNotifyEvent stops passing events to Notify while the socket is
            // being torn down.
            this._disconnecting = true;
            this.ShuttingDown = true;
            lock (this)
            if (this.handler != null)
            {
                this.handler.Shutdown(SocketShutdown.Both);
                OperatingSystem osVersion = Environment.OSVersion;
                // On OS version 5.0 the socket is closed; other versions call Disconnect(true),
                // which leaves the socket reusable.
                if (osVersion.Version.Major == 5)
                {
                    if (osVersion.Version.Minor == 0)
                        this.handler.Close();
                    else
                        this.handler.Disconnect(true);
                }
                else
                    this.handler.Disconnect(true);
            }
            // Waits up to five seconds on the first thread-end event, which a failing
            // StartListening sets.
            for (int index = 0; index < 1; ++index)
                this.threadEnd[index].WaitOne(5000, false);
            this._disconnecting = false;
        }

        private bool StartListening()
        {
            IPEndPoint localEP = new IPEndPoint(IPAddress.Any, this.portNumber);
            // The listener is kept across Start calls, and Bind is skipped once it is bound, so a
            // second Start does not bind the port again.
            if (this.listener == null)
                this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                if (!this.listener.IsBound)
                    this.listener.Bind((EndPoint)localEP);
                
                // Allows a backlog of one pending connection.
                this.listener.Listen(1);
                this.listener.BeginAccept(new AsyncCallback(this.AcceptCallback), (object)this.listener);
            }

            catch (Exception)
            {
                // Setting the event lets a later Stop return at once instead of waiting out its
                // timeout.
                this.threadEnd[0].Set();
                return false;
            }
            return true;
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            this.allDone.Set();
            Socket asyncState = (Socket)ar.AsyncState;
            this.handler = asyncState.EndAccept(ar);
            StateObject state = new StateObject();
            state.workSocket = this.handler;
            state.TimeStamp = DateTime.Now;
            // The next client is accepted in turn, once this one's socket is held in its state.
            asyncState.BeginAccept(new AsyncCallback(this.AcceptCallback), (object)asyncState);
            try
            {
                // The count rises before the cap check. With maxSockets at 10000, the 10001st
                // connection is still added, announced as Connected and given a receive before it
                // is removed.
                Interlocked.Increment(ref this.sockCount);
                Monitor.Enter((object)this.connectedSocks);
                this.connectedSocks.Add((object)state);
                Monitor.Exit((object)this.connectedSocks);
                this.RaiseNotifyEvent(NotifyCommand.Connected, (object)state);
                state.workSocket.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(this.ReadCallback), (object)state);
                if (this.sockCount <= this.maxSockets)
                    return;
                this.RemoveSocket(state);
                this.handler = (Socket)null;
                state = (StateObject)null;
            }
            catch (SocketException)
            {
                // Any failure after the accept closes that connection and removes it from the
                // list.
                this.RemoveSocket(state);
            }
            catch (Exception)
            {
                this.RemoveSocket(state);
            }
        }

        protected void ReadCallback(IAsyncResult ar)
        {
            string str1 = string.Empty;
            string str2 = Server.Terminator;
            StateObject asyncState = (StateObject)ar.AsyncState;
            Socket workSocket = asyncState.workSocket;
            try
            {
                // A result of 0 means the peer closed its side.
                int num1 = workSocket.EndReceive(ar);
                if (num1 > 0)
                {
                    lock (asyncState)
                    {
                        if (Server.OldGage)
                            asyncState.sb.Append(Encoding.ASCII.GetString(asyncState.buffer, 0, num1));
                        else
                            asyncState.sb.Append(Encoding.UTF8.GetString(asyncState.buffer, 0, num1));
                    }

                    // Example: sb holding "abc<data_end>de" gives num2 = 3. sb is cut to "abc"
                    // while Notify runs, so a handler reads the message from state.sb and only
                    // during the call. Then "de" is put back into sb.
                    str1 = asyncState.sb.ToString();
                    int num2;
                    // Each complete message is handed on by itself, and the start of the next one
                    // stays in sb for the following read.
                    while ((num2 = str1.IndexOf(str2)) != -1)
                    {
                        asyncState.TimeStamp = DateTime.Now;
                        asyncState.sb.Length = num2;
                        this.RaiseNotifyEvent(NotifyCommand.ReceivedData, (object)asyncState);

                        str1 = str1.Substring(num2 + str2.Length);
                        asyncState.sb.Length = 0;
                        asyncState.sb.Append(str1);
                    }

                    // The next read starts only after every complete message in the text has been
                    // reported, so one connection's messages arrive in order.
                    workSocket.BeginReceive(asyncState.buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(this.ReadCallback), (object)asyncState);
                }
                else
                    // The client closed the connection.
                    this.RemoveSocket(asyncState);
            }
            catch (SocketException ex)
            {
                this.RemoveSocket(asyncState);
                // Error code 64 ends the connection silently; other codes are also written to the
                // console.
                if (ex.ErrorCode != 64)
                {
                    Console.WriteLine(string.Format("ReadCallback Socket Exception: {0}, {1}.", (object)ex.ErrorCode, (object)ex.ToString()));
                }
            }
            catch (Exception ex)
            {
                this.RemoveSocket(asyncState);
                // A disposed socket, as left by RemoveSocket, ends the read without logging.
                if (ex.GetType().FullName != "System.ObjectDisposedException")
                {
                    Console.WriteLine(string.Format("ReadCallback Exception: {0}.", (object)ex.ToString()));
                }
            }
        }

        /// <summary>
        /// Writes to handler, not to sock. Returns false while shutting down, when no socket is
        /// held, or when BeginSend throws. True means only that the sends were queued. An empty
        /// array sends the terminator alone.
        /// </summary>
        public bool Send(Socket sock, byte[] byteData)
        {
            if (this.ShuttingDown || this.handler == null)
                return false;
            try
            {
                // A message and its terminator go out together, so a message sent at the same
                // time from another thread cannot land between them.
                lock (this)
                {
                    // A message and its terminator go out together, so a message sent at the same
                    // time from another thread cannot land between them.
                    if (byteData.Length > 0)
                        this.handler.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(this.SendCallback), (object)this.handler);

                    this._asyncEvent.Reset();
                    this.handler.BeginSend(Server.TerminatorBytes, 0, Server.TerminatorBytes.Length, SocketFlags.None, new AsyncCallback(this.SendCallback), (object)this.handler);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the byte overload, appends no terminator, takes no lock, and lets an exception
        /// from BeginSend reach the caller.
        /// </summary>
        public bool Send(Socket sock, string data) //Send to only one user
        {
            if (this.ShuttingDown || this.handler == null)
                return false;
            byte[] buffer = Server.OldGage ? Encoding.ASCII.GetBytes(data) : Encoding.UTF8.GetBytes(data);
            if (buffer.Length > 0)
                this.handler.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(this.SendCallback), (object)this.handler);
            return true;
        }

        /// <summary>
        /// Completes the send, discarding both the byte count and any error.
        /// </summary>
        protected void SendCallback(IAsyncResult ar)
        {
            Socket asyncState = (Socket)ar.AsyncState;
            try
            {
                int num = asyncState.EndSend(ar);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks the id up in connectedHT while holding its monitor, and returns null when the id
        /// is absent.
        /// </summary>
        private Socket FindID(string id)
        {
            Socket socket = (Socket)null;
            Monitor.Enter((object)this.connectedHT);
            if (this.connectedHT.ContainsKey((object)id))
                socket = (Socket)this.connectedHT[(object)id];
            Monitor.Exit((object)this.connectedHT);
            return socket;
        }

        /// <summary>
        /// A second call for the same state finds it already gone from the list and its socket
        /// null, so it does nothing. The count only drops when the entry was really present.
        /// </summary>
        protected virtual void RemoveSocket(StateObject state)
        {
            Socket ws = state.workSocket;
            Monitor.Enter((object)this.connectedSocks);
            if (this.connectedSocks.Contains((object)state))
            {
                this.connectedSocks.Remove((object)state);
                Interlocked.Decrement(ref this.sockCount);
            }
            Monitor.Exit((object)this.connectedSocks);

            lock (this)
            if (ws != null)
            {
                // Shutdown is only tried on a connected socket, since on an unconnected one it
                // throws.
                if (ws.Connected)
                    ws.Shutdown(SocketShutdown.Both);
                ws.Close();
                ws = (Socket)null;
                state.workSocket = (Socket)null;
                // Clearing handler makes Send return false until the next accept.
                this.handler = (Socket)null;
                state = (StateObject)null;
            }
        }
        
        private void RaiseNotifyEvent(NotifyCommand command, object data)
        {
            // The event is set even when no handler is attached or Stop is running.
            this._asyncEvent.Set();
            if (this.Notify == null || this._disconnecting)
                return;
            // Handlers run on the socket callback thread, and the next receive waits until they
            // return.
            this.Notify(command, data);
        }
    }
}
