/*
 * Adapts a TCP socket server to the serial-manager interface, so instrument code can receive and
 * send text over TCP as it would over a serial line. The constructor starts the server on the
 * given port and then subscribes to its notifications. Received-data notifications are cast to
 * string and re-raised as MessageReceived, and every other handled notification becomes a
 * LogMessage text. Outgoing text goes straight to the server, and closing stops the server and
 * clears IsOpen.
 */
using System;
using System.Text;

namespace SelriVan.Comm
{
    public class TcpServerManager:ISerialManager
    {
        private readonly SocketServer server;
        private string receivedBuffer;

        public bool IsOpen { get; private set; }
        public Encoding StringEncoding { get; set; }

        public TcpServerManager(int tcpPort)
        {
            // The encoding is set before Start because Start is handed it; changing StringEncoding
            // later only changes how the byte-array SendMessage overload decodes its bytes here,
            // not the running server.
            StringEncoding=Encoding.GetEncoding("Windows-1252");
            server = new SocketServer();
            server.Start(tcpPort, StringEncoding);
            // IsOpen becomes true as soon as Start returns, and ReleasePort is the only place that
            // sets it back to false.
            IsOpen = true;
            server.Notifications += server_Notifications;
        }

        private void server_Notifications(SocketServer.Notification notification, SocketServer.Status status, int client, String ipaddress, object data)
        {
            switch (notification)
            {
                case SocketServer.Notification.StatusChange:
                    if (status == SocketServer.Status.Listening) OnLogMessage("TCP Server listening...");
                    if (status == SocketServer.Status.Stopped) OnLogMessage("TCP Server stopped.");
                    if (status == SocketServer.Status.Connected) 
                        OnLogMessage("TCP Server connected.");
                break;

                case SocketServer.Notification.ClientConnected:
                    OnLogMessage("Client connected "+ipaddress);
                break;
                case SocketServer.Notification.ClientDisconnected:
                    OnLogMessage("Client disconnected " + ipaddress);
                break;
                case SocketServer.Notification.Error:
                    OnLogMessage("TCP Server error: "+data);
                break;
                case SocketServer.Notification.Initialized:
                    OnLogMessage("TCP Server initialized");
                break;
                case SocketServer.Notification.ReceivedData:
                    // The payload of a ReceivedData notification is taken to be a string, and any
                    // other payload type makes this cast throw.
                    ProcessDataReceived((string)data);
                break;
            }
        }

        private void ProcessDataReceived(string dataReceived)
        {
            OnMessageReceived(dataReceived);
        }

        public void SendCode(ControlCodes code)
        {
            server.SendCode(code);
        }

        public void Send(string s) {
            server.Send(s);
        }

        public void ClosePort()
        {
            ReleasePort();
        }

        public void ReleasePort()
        {
            server.Stop();
            IsOpen = false;
        }

        public bool Listen()
        {
            return true;
        }

        public void SendMessage(string message, int timeout)
        {
            Send(message);
        }

        public void SendMessage(byte[] message, int timeout)
        {
            // The bytes are decoded with StringEncoding and sent through the string path, so they
            // reach the server as text rather than as raw bytes.
            Send(StringEncoding.GetString(message));
        }

        public event EventHandler<SerialManagerLogMessageEventArgs> LogMessage;
        public void OnMessageReceived(string message)
        {
            // The handler is copied to a local before the null check, so a handler removed between
            // the check and the call cannot cause a null invocation.
            EventHandler<SerialManagerMessageReceivedEventArgs> e = this.MessageReceived;
            if (e != null)
            {
                e(this, new SerialManagerMessageReceivedEventArgs(message));
            }
        }
        private void OnLogMessage(string message)
        {
            EventHandler<SerialManagerLogMessageEventArgs> e = this.LogMessage;
            if (e != null)
            {
                e(this, new SerialManagerLogMessageEventArgs(message));
            }
        }
        public event EventHandler<SerialManagerMessageReceivedEventArgs> MessageReceived;
    }
}
