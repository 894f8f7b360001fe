/*
 * Accepts TCP connections on one port and reports each connection, decoded chunk, error and
 * disconnection through Notifications. Start opens the listener and starts an accept loop, which
 * numbers each client and starts a receive loop for it. The clients dictionary is shared by the
 * accept loop, every receive loop, Send and Stop, so each access to it takes its lock.
 * Notifications are raised on whatever thread completes the awaited socket call, because of
 * ConfigureAwait(false). Start must run before Send, SendCode or Stop, since they use the listener
 * and encoding it sets.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SelriVan.Comm
{
    /// <summary>
    /// TCP server the instrument connects to. Every chunk received is handed on as text decoded
    /// with the encoding given to Start; Send writes to every connected client.
    /// </summary>
    public class SocketServer
    {
        public enum Notification { Initialized, StatusChange, ReceivedData, Error, ClientConnected, ClientDisconnected }
        public enum Status { Listening, Connected, Stopped }

        /// <summary>
        /// Arguments are the kind, status, client number, remote end point and data: the decoded
        /// text for ReceivedData, the exception message for Error, otherwise null.
        /// </summary>
        public event Action<Notification, Status, int, string, object> Notifications;

        private readonly Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        private TcpListener listener;
        private Encoding encoding;
        /// <summary>
        /// Pre-incremented, so the first client is 1; numbers are not reused after a disconnect.
        /// </summary>
        private int lastClient;

        /// <summary>
        /// Listens on every address of this machine, so instruments on the network reach it; a
        /// port that cannot be opened throws
        /// SerialManagerException, as a serial port does.
        /// </summary>
        public void Start(int port, Encoding enc)
        {
            encoding = enc;
            listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException ex)
            {
                throw new SerialManagerException("Error abriendo puerto TCP " + port + Environment.NewLine + ex.Message);
            }
            // Not awaited: Start returns once the loop reaches its first await, and accepting goes
            // on in the background.
            AcceptClients(listener);
        }

        public void Stop()
        {
            // Stopping the listener ends the accept loop, and closing each socket ends its receive
            // loop, which then raises its own ClientDisconnected.
            listener.Stop();
            lock (clients)
            {
                foreach (var socket in clients.Values)
                {
                    socket.Close();
                }
                clients.Clear();
            }
            OnNotification(Notification.StatusChange, Status.Stopped, 0, null, null);
        }

        public void Send(string s)
        {
            Send(encoding.GetBytes(s));
        }

        public void SendCode(ControlCodes code)
        {
            // The enum value is sent as one raw byte, bypassing the encoding.
            Send(new[] { (byte)code });
        }

        private void Send(byte[] data)
        {
            // The same bytes go to every connected client; with none connected nothing is sent.
            lock (clients)
            {
                foreach (var socket in clients.Values)
                {
                    socket.Send(data);
                }
            }
        }

        private async void AcceptClients(TcpListener server)
        {
            try
            {
                while (true)
                {
                    Socket socket = await server.AcceptSocketAsync().ConfigureAwait(false);
                    int client;
                    lock (clients)
                    {
                        client = ++lastClient;
                        clients.Add(client, socket);
                    }
                    OnNotification(Notification.ClientConnected, Status.Connected, client, socket.RemoteEndPoint.ToString(), null);
                    // Not awaited, so each client gets its own receive loop while this loop goes
                    // back to accepting.
                    ReceiveFrom(client, socket, socket.RemoteEndPoint.ToString());
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
            {
                // Stop closed the listener.
            }
        }

        /// <summary>
        /// Chunks of one client are handed on one after another, in the order they arrive.
        /// </summary>
        private async void ReceiveFrom(int client, Socket socket, string ipaddress)
        {
            // One buffer per client, reused; each chunk is decoded before the next receive
            // overwrites it.
            var buffer = new byte[4096];
            try
            {
                int read;
                // A return of 0 means the remote side closed the connection, which ends the loop.
                while ((read = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), SocketFlags.None).ConfigureAwait(false)) > 0)
                {
                    OnNotification(Notification.ReceivedData, Status.Connected, client, ipaddress, encoding.GetString(buffer, 0, read));
                }
            }
            catch (Exception ex)
            {
                OnNotification(Notification.Error, Status.Connected, client, ipaddress, ex.Message);
            }
            // Reached both after a normal close and after an error, so the client is always
            // removed and ClientDisconnected raised.
            lock (clients)
            {
                clients.Remove(client);
            }
            socket.Close();
            OnNotification(Notification.ClientDisconnected, Status.Connected, client, ipaddress, null);
        }

        private void OnNotification(Notification notification, Status status, int client, string ipaddress, object data)
        {
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            var handler = Notifications;
            if (handler != null)
            {
                handler(notification, status, client, ipaddress, data);
            }
        }
    }
}
