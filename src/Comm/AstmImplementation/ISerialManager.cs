/*
 * Link-layer port contract: it raises one event per received ENQ, ACK, NAK or EOT and per complete
 * frame, writes control bytes or text, and releases the port.
 */
using System;

namespace SelriVan.Comm.AstmImplementation
{
    public interface ISerialManager
    {
        event EventHandler<EventArgs> ReceivedENQ;
        event EventHandler<EventArgs> ReceivedACK;
        event EventHandler<EventArgs> ReceivedNAK;
        event EventHandler<EventArgs> ReceivedEOT;
        event EventHandler<AstmMessageReceivedEventArgs> ReceivedFrame;

        void SendCode(ControlCodes code);
        void Send(string s);
        void ReleasePort();
    }
}
