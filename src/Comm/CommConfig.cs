/*
 * Holds the settings for one instrument connection, either a serial port (name, baud, parity, data
 * bits, stop bits) or a TCP port with an address. It also derives a key that names the connection.
 * SerialManagerFactory uses that key to index open managers, and uses a nonzero tcpPort to choose
 * TCP over serial.
 */
using System.IO.Ports;

namespace SelriVan.Comm
{
    public struct CommConfig
    {
        #region Attributes
        public string port;
        public int baud;
        public Parity parity;
        public int dataBits;        
        public StopBits stopBits;

        // Propiedades para TCP/IP
        public string ipAddress;
        public int tcpPort;
        #endregion

        /// <summary>
        /// The key is the port name when tcpPort is 0 and a port is set, e.g. "COM3". Otherwise it
        /// is the address, a colon and the port, e.g. tcpPort 5000 gives text ending in ":5000".
        /// </summary>
        public string key
        {
            get
            {
                if (tcpPort == 0 && !string.IsNullOrEmpty(port))
                {
                    return port;
                }
                else
                {
                    return string.Concat(ipAddress, ":", tcpPort);
                    
                }
            }
        }

        public CommConfig(
                string port,
                int baud,
                int dataBits,
                StopBits stopBits,
                Parity parity, 
                int tcpPort
                )
        {
            this.port = port;
            // A blank or whitespace port becomes COM1, so a serial config built here never has an
            // empty key.
            if (string.IsNullOrWhiteSpace(port))
            {
                this.port = "COM1";
            }
                this.baud = baud;
                this.parity = parity;
                this.dataBits = dataBits;
                this.stopBits = stopBits;
            this.ipAddress = string.Empty;
            this.tcpPort = tcpPort;
        }

        public CommConfig(
                string ipAddress,
                int tcpPort
                )
            : this(string.Empty, 0, 0, StopBits.None, Parity.None, tcpPort)
        {
            this.ipAddress = ipAddress;
            this.tcpPort = tcpPort;
        }

    }
}
