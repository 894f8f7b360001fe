/*
 * Contract for the ASTM state machine. It takes received control codes and frames, holds one
 * pending outgoing message and switches between AstmState objects. It reports data, messages,
 * online confirmation and state changes through events, and it is disposable.
 */
using System;

namespace SelriVan.Comm.AstmImplementation
{
    public interface IAstmFSM:  IDisposable
    {
        event EventHandler<EventArgs> SendData;
        event EventHandler<AstmMessageReceivedEventArgs> MessageReceived;
        event EventHandler<EventArgs> MessageSent;
        event EventHandler<EventArgs> InstrumentOnline;
        event EventHandler<AstmStatusEventArgs> AstmStateChanged;

        AstmStatus Status { get; }
        string PendingMessage { get; }

        void ReceivedENQ();
        void ReceivedACK();
        void ReceivedEOT();
        void ReceivedFrame(string frame);
        void ChangeState(AstmState state);
        void SendENQ();
        void SendACK();
        void ReceivedNAK();
        void SendMessage(string message);
        void CheckOnline();
        void AddPendingMesage(string message);
        void EmptyPendingMessage();
        void ResetEventHandlers();

    }
}
