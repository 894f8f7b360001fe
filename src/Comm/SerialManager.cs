/*
 * Wraps one SerialPort built from a CommConfig. Listen opens it with DTR and RTS raised, the send
 * methods write text, bytes or a single control code after reopening the port if needed, and
 * ClosePort detaches and closes it. Incoming data is read in the port's DataReceived handler and
 * raised as MessageReceived text, so one message may be only part of an instrument frame. Status
 * and errors go out through LogMessage, and open failures become SerialManagerException.
 */
using System;
using System.IO.Ports;
using System.Threading;
using SelriVan.Infrastructure;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm
{
    /// <summary>
    /// Clase que gestiona las conexiones con los instrumentos.
    /// </summary>
    public class SerialManager : ISerialManager
    {
        #region Events

        public event EventHandler<SerialManagerLogMessageEventArgs> LogMessage;
        /// <summary>
        /// Notifica los a los suscriptores de la recepción de mensajes por parte del instrumento conectado.
        /// </summary>
        public event EventHandler<SerialManagerMessageReceivedEventArgs> MessageReceived;

        #endregion
        /// <summary>
        /// Almacena la configuración de comunicaciones para el puerto.
        /// </summary>
        public CommConfig commConfig;
        #region Private Attributtes
        private SerialPort serialPort;
        private System.Threading.Timer timer;
        #endregion

        #region Public Properties

        /// <summary>
        /// False before the first Listen as well as after ClosePort.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return serialPort != null && serialPort.IsOpen;
            }
        }

        #endregion
               
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        /// <param name="commConfig">Configuración de comunicaciones del puerto</param>
        public SerialManager(CommConfig commConfig)
        {
            this.commConfig = commConfig;
        }

        #region Public  Methods

        private bool OpenPort()
        {
            // The SerialPort object is created once and kept by ClosePort, so a later open reuses
            // it.
            if (serialPort == null)
            {
                serialPort = new SerialPort(
                commConfig.port,
                commConfig.baud,
                commConfig.parity,
                commConfig.dataBits,
                commConfig.stopBits);
            }


            // Open port
            if (!serialPort.IsOpen)
            {
                // Settings are copied on each open so that changes to the public commConfig take
                // effect when a closed port is reopened.
                serialPort.PortName = commConfig.port;
                serialPort.BaudRate = commConfig.baud;
                serialPort.Parity = commConfig.parity;
                serialPort.DataBits = commConfig.dataBits;
                serialPort.StopBits = commConfig.stopBits;

                serialPort.DtrEnable = true;
                serialPort.RtsEnable = true;
                OnLogMessage("DTR: " + serialPort.DtrEnable);
                OnLogMessage("RTS: " + serialPort.RtsEnable);
                try
                {
                    if (!serialPort.IsOpen)
                    {
                        serialPort.Open();
                        // The handler is attached only after Open succeeds, and ClosePort removes
                        // it, so a close and reopen leaves a single handler.
                        serialPort.DataReceived += new SerialDataReceivedEventHandler(serialPort_DataReceived);
                    }
                }
                catch (Exception ex)
                {
                    LoggingService.Error("Error abriendo puerto", ex);
                    OnLogMessage(ex.Message);
                    // Any open failure, such as access being denied to a port held elsewhere,
                    // reaches callers as SerialManagerException.
                    throw new SerialManagerException(ex.Message);
                }

                OnLogMessage("Puerto abierto correctamente");
            }
            else
            {
                OnLogMessage("El puerto ya esta abierto");
            }

            return true;
        }
        /// <summary>
        /// Pone en escucha del instrumento especificado el puerto y la velocidad de transmisión asignada.
        /// </summary>
        /// <returns>Resultado de la comunicación con el puerto.</returns>
        public bool Listen()
        {
            return OpenPort();
        }
        /// <summary>
        /// Cierra la comunicación con el puerto serie si esta abierto.
        /// </summary>
        public void ClosePort()
        {
            // Does nothing when the port was never opened or is already closed.
            if (serialPort != null && serialPort.IsOpen)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                // A new delegate for the same method on the same instance compares equal, so this
                // removes the one added in OpenPort.
                serialPort.DataReceived -= new SerialDataReceivedEventHandler(serialPort_DataReceived);
                // Pending input and output are discarded before Close, so unread or unsent data is
                // lost.
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                serialPort.Close();
            }
        }

        public void SendMessage(string message, int timeout)
        {

            if (serialPort == null || !serialPort.IsOpen)
            {
                if (!OpenPort())
                {
                    throw new SerialManagerException("Error intentando enviar mensaje (" + message + ")");
                }
            }
            try
            {
                
                // The timeout is in milliseconds; a write that exceeds it is logged but not
                // rethrown, so the caller sees no error.
                serialPort.WriteTimeout = timeout;
                serialPort.Write(message);
                
            }
            catch (TimeoutException ex)
            {
                LoggingService.Error(string.Format("Timeout escribiendo en el puerto {0} el mensaje {1}", serialPort.PortName, message), ex);
                OnLogMessage(string.Format("Timeout enviando {0} al puerto {1}", message, serialPort.PortName));
            }
        }

        private void PrintPortStatus()
        {
            OnLogMessage(string.Format("CTS: {0}", serialPort.CtsHolding));
            OnLogMessage(string.Format("CD: {0}", serialPort.CDHolding));
            OnLogMessage(string.Format("DST: {0}", serialPort.DsrHolding));
            OnLogMessage(string.Format("DTR: {0}", serialPort.DtrEnable));
            OnLogMessage(string.Format("RTS: {0}", serialPort.RtsEnable));
            OnLogMessage(string.Format("Break: {0}", serialPort.BreakState));
        }

        public void SendMessage(byte[] message, int timeout)
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                if (!OpenPort())
                {
                    throw new SerialManagerException("Error intentando enviar mensaje (" + message + ")");
                }
            }
            try
            {

                serialPort.WriteTimeout = timeout;
                serialPort.Write(message, 0, message.Length);

            }
            catch (TimeoutException ex)
            {
                LoggingService.Error(string.Format("Timeout escribiendo en el puerto {0} el mensaje {1}", serialPort.PortName, message), ex);
                OnLogMessage(string.Format("Timeout enviando {0} al puerto {1}", message, serialPort.PortName));
            }
        }

        public void SendCode(ControlCodes code)
        {
            if (serialPort == null || !serialPort.IsOpen)
            {
                if (!OpenPort())
                {
                    return;
                }
            }
            try
            {
                // The control code's numeric value is sent as a single byte; a timeout is only
                // logged.
                serialPort.Write( new byte[]{(byte)code},0,1);

            }
            catch (TimeoutException)
            {
                OnLogMessage(string.Format("Timeout enviando código {0}", code));
            }
        }

        #endregion

        #region Private Methods

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {

            // ReadExisting returns whatever text is buffered at this moment, so a frame can arrive
            // split across several calls.
            string incomingData = serialPort.ReadExisting();
            OnMessageReceived( incomingData);
        }

        private void OnMessageReceived(string message)
        {
            // DataReceived runs on a secondary thread, so the default culture is set here before
            // subscribers parse the text.
            System.Threading.Thread.CurrentThread.CurrentCulture = BootStrapper.defaultCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = BootStrapper.defaultCulture;
            
            // Copying the delegate first keeps an unsubscribe between the null check and the call
            // from causing a null invocation.
            EventHandler<SerialManagerMessageReceivedEventArgs> handler = MessageReceived;
            
            if (handler != null)
            {
                handler(this, new SerialManagerMessageReceivedEventArgs(message));
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void OnLogMessage(string message)
        {
            EventHandler<SerialManagerLogMessageEventArgs> handler = LogMessage;
            if (handler != null)
            {
                handler(this, new SerialManagerLogMessageEventArgs(message));
            }
        }
        #endregion
    }
}
