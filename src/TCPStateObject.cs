/*
 * Pairs a socket with a byte buffer so both travel as one state object; the constructor and
 * setters store the given references, and the array is not copied.
 */
using System;
using System.Net.Sockets;

namespace HealthMonitor
{
    class TCPStateObject
    {
        public TCPStateObject(Socket sock, byte[] buff)
        {
            this.socket = sock;
            this.buffer = buff;
        }

        public Socket Socket
        {
            get { return this.socket; }
            set { this.socket = value; }
        }

        public byte[]  Buffer
        {
            get { return this.buffer; }
            set { this.buffer = value; }
        }

        private Socket socket;
        private byte[] buffer;
    }
}
