/*
 * Holds one connection's socket, its 1024-byte receive buffer, decoded text not yet ended by a
 * terminator, and the time of its last message.
 */
using System;
using System.Text;
using System.Net.Sockets;

namespace LormeFen
{
	/// <summary>
	/// StateObject.
	/// </summary>
    public class StateObject
    {
        public const int BufferSize = 1024;
        public DateTime TimeStamp;
        public bool connected = false;
        public Socket workSocket = null;
        public Socket partnerSocket = null;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
        public string id = string.Empty;
    }
}
