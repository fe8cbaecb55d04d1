/*
 * Adapts a SerialPort to ConnectionBase by forwarding byte reads and writes, line reads and the
 * encoding to the port. Open, Close, IsConnected and the framing settings map straight onto the
 * port, and Dispose only closes it.
 */
using System;
using System.Text;
using System.IO.Ports;

namespace Syvidex.IO.Ports
{
    public class SerialConnection : ConnectionBase, IConnectionController, IDisposable
    {
        private SerialPort port;

        /// <summary>
        /// Uses the given port as it is; nothing is opened until Open is called.
        /// </summary>
        public SerialConnection(SerialPort port)
        {
            this.port = port;
        }

        public SerialConnection()
            : this(new SerialPort())
        {
        }

        public SerialConnection(string portname)
            : this(new SerialPort(portname))
        {
        }

        public SerialConnection(string portname, int baudrate)
            : this(new SerialPort(portname, baudrate))
        {
        }

        #region IConnection Members

        public void Open()
        {
            port.Open();
        }

        public void Close()
        {
            port.Close();
        }

        public bool IsConnected
        {
            get { return port.IsOpen; }
        }

        public Parity Parity
        {
            get { return port.Parity; }
            set { port.Parity = value; }
        }

        public int DataBits
        {
            get { return port.DataBits; }
            set { port.DataBits = value; }
        }

        public StopBits StopBits
        {
            get { return port.StopBits; }
            set { port.StopBits = value; }
        }

        public Handshake Handshake
        {
            get { return port.Handshake; }
            set { port.Handshake = value; }
        }

        public void Dispose()
        {
            this.Close();
        }

        public override int Read(byte[] buffer, int offset, int size)
        {
            // SerialPort.Read blocks until at least one byte arrives and throws TimeoutException
            // when its ReadTimeout runs out, rather than returning 0.
            return port.Read(buffer, offset, size);
        }

        public override void Write(byte[] buffer, int offset, int size)
        {
            port.Write(buffer, offset, size);
        }

        public override string ReadLine()
        {
            // Uses the port's own line reading, which waits for SerialPort.NewLine rather than the
            // base class NewLine that WriteLine uses.
            return port.ReadLine();
        }

        public override Encoding Encoding
        {
            get
            {
                return port.Encoding;
            }
            set
            {
                // Skips the base class check, but ReadString still rejects encodings that are
                // neither single-byte nor UTF-16.
                port.Encoding = value;
            }
        }
        #endregion
    }
}
