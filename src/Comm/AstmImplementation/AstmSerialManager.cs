/*
 * Opens a serial port with the given settings, decodes each batch of incoming bytes as code page
 * 1252 text and turns it into events. A batch that is a single ENQ, ACK, NAK or EOT, or any one
 * char followed by ENQ, raises the matching control event. Any other data is added to a buffer
 * until it holds an STX … CR LF frame, whose body is then raised as ReceivedFrame. SendCode and
 * Send write outgoing control bytes and text, and ReleasePort detaches the handler and closes the
 * port.
 */
using System;
using System.IO.Ports;
using System.Text;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Infrastructure;

namespace SelriVan.Comm.AstmImplementation
{
    /// <summary>
    /// Esta clase se encarga de comunicarse por el puerto serie con el instrumento
    /// y recibir los eventos de recepción de datos.
    /// </summary>
    public class AstmSerialManager : ISerialManager
    {
        private readonly SerialPort serialPort;
        /// <summary>
        /// Code page 1252 is a single-byte encoding, so each byte read becomes exactly one char and
        /// the index checks below line up with byte positions.
        /// </summary>
        private static readonly Encoding stringEncoding = Encoding.GetEncoding(1252);

        public event EventHandler<EventArgs> ReceivedENQ;
        public event EventHandler<EventArgs> ReceivedACK;
        public event EventHandler<EventArgs> ReceivedNAK;
        public event EventHandler<EventArgs> ReceivedEOT;
        public event EventHandler<AstmMessageReceivedEventArgs> ReceivedFrame;
        
        /// <summary>
        /// Keeps partial frame text between DataReceived calls, because a frame can arrive split
        /// over several reads.
        /// </summary>
        private string receivedBuffer = string.Empty;

        public AstmSerialManager(string port, int speed, Parity parity, int dataBits, StopBits stopBits)
        {
            if (serialPort == null)
            {
                serialPort = new SerialPort(port, speed);
            }

            if (serialPort.IsOpen) return;

            serialPort.PortName = port;
            serialPort.BaudRate = speed;
            serialPort.Parity = parity;
            serialPort.DataBits = dataBits;
            serialPort.StopBits = stopBits;

            try
            {
                if (serialPort.IsOpen == false)
                {
                    serialPort.Open();
                    // The handler is attached only after Open succeeds, so a port that fails to
                    // open never gets a subscription.
                    serialPort.DataReceived += serialPort_DataReceived;
                }
            }
            catch (System.IO.IOException exception)
            {
                LoggingService.Error("Error inicalizando puerto " + port, exception);
                // Both caught exception types are logged and rethrown as SerialManagerException
                // with the original message appended; any other exception from Open propagates
                // unchanged.
                throw new SerialManagerException("Error inicializando puerto " + port + Environment.NewLine + exception.Message);
            }
            catch (UnauthorizedAccessException exception) // Already being used by another process
            {
                LoggingService.Error("Error inicalizando puerto " + port, exception);
                throw new SerialManagerException("Error inicializando puerto " + port + Environment.NewLine + exception.Message);
            }
        }

        public void ReleasePort()
        {
            // Returns early when the port is already closed, so a second call does nothing.
            if (serialPort == null || serialPort.IsOpen == false) return;

            // Detaching before Close stops further DataReceived calls reaching this instance.
            serialPort.DataReceived -= serialPort_DataReceived;
            serialPort.Close();
        }

        void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            BootStrapper.InitializeLanguage();
            // Only the bytes buffered at this moment are read, which is why a frame may be seen in
            // pieces.
            var buffer = new byte[serialPort.BytesToRead];
            serialPort.Read(buffer, 0, buffer.Length);
            string frame = stringEncoding.GetString(buffer);

            bool received = false;
            // A batch counts as control codes only when it is one char, or two chars ending in
            // ENQ. For example, EOT then ENQ raises ReceivedEOT and then ReceivedENQ. A lone char
            // that is not one of the four codes leaves received false and goes to the frame
            // buffer.
            if ((frame.Length == 1) || ((frame.Length == 2) && (frame[1] == (char)ControlCodes.ENQ)))
            {
                switch (frame[0])
                {
                    case (char)ControlCodes.ENQ:
                        received = true;
                        OnReceivedENQ();
                        break;
                    case (char)ControlCodes.ACK:
                        received = true;
                        OnReceivedACK();
                        break;
                    case (char)ControlCodes.NAK:
                        received = true;
                        OnReceivedNAK();
                        break;
                    case (char)ControlCodes.EOT:
                        received = true;
                        OnReceivedEOT();
                        break;
                }

                // The second char here is always ENQ, since the condition above required frame[1]
                // == ENQ.
                if (frame.Length == 2)
                {
                    received = true;
                    OnReceivedENQ();
                }
            }

            // Any batch not consumed as control codes is treated as frame data.
            if (received == false)
            {
                receivedBuffer += frame;
                // Bytes ahead of STX are noise and are dropped.
                receivedBuffer = receivedBuffer.Substring(Math.Max(0, receivedBuffer.IndexOf((char)ControlCodes.STX)));

                // When no STX is present, IndexOf returns -1 and Math.Max keeps the whole buffer.
                // The frame is complete only when it is longer than 5 chars, starts with STX and
                // ends with CR LF. The event receives the text between STX and CR LF: a 10-char
                // buffer yields Substring(1, 7).
                if ((receivedBuffer.Length > 5)
                    && (receivedBuffer[0] == (char)ControlCodes.STX)
                    && (receivedBuffer[receivedBuffer.Length - 2] == (char)ControlCodes.CR)
                    && (receivedBuffer[receivedBuffer.Length - 1] == (char)ControlCodes.LF)
                    )
                {
                    // Encontrada trama completa
                    // Enviar evento de trama recibida para procesamiento
                    OnReceivedFrame(receivedBuffer.Substring(1, receivedBuffer.Length - 3));
                    // Limpiar el buffer
                    receivedBuffer = string.Empty;
                }
            }
        }

        private void OnReceivedENQ()
        {
            // The delegate is copied to a local so that an unsubscribe between the null check and
            // the call cannot cause a null invocation; the other raisers follow the same pattern.
            EventHandler<EventArgs> ev = ReceivedENQ;

            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        private void OnReceivedACK()
        {
            EventHandler<EventArgs> ev = ReceivedACK;

            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        private void OnReceivedNAK()
        {
            EventHandler<EventArgs> ev = ReceivedNAK;

            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        private void OnReceivedEOT()
        {
            EventHandler<EventArgs> ev = ReceivedEOT;
            if (ev != null)
            {
                ev(this, EventArgs.Empty);
            }
        }

        private void OnReceivedFrame(string frame)
        {
            EventHandler<AstmMessageReceivedEventArgs> ev = ReceivedFrame;
            if (ev != null)
            {
                ev(this, new AstmMessageReceivedEventArgs(frame));
            }
        }

        public void SendCode(ControlCodes code)
        {
            try
            {
                // Pending output is discarded before the single control byte is written.
                serialPort.DiscardOutBuffer();
                serialPort.Write(new[] { (byte)code }, 0, 1);
            }
            catch (TimeoutException)
            {
            }
        }

        public void Send(string s)
        {
            // SerialPort.Write(string) encodes with the port's Encoding property, which this class
            // leaves at its default, not with the 1252 encoding used for reading.
            serialPort.Write(s);
        }
    }
}
