/*
 * Port contract covering Listen, IsOpen, message and log events, timed string or byte sends,
 * single control codes, and ClosePort.
 */
namespace SelriVan.Comm
{
    using System;

    public interface ISerialManager
    {
        event EventHandler<SerialManagerLogMessageEventArgs> LogMessage;
        event EventHandler<SerialManagerMessageReceivedEventArgs> MessageReceived;

        bool IsOpen { get; }

        bool Listen();
        void SendMessage(string message, int timeout);
        void SendMessage(byte[] message, int timeout);

        void SendCode(ControlCodes code);
        void ClosePort();
    }
}
