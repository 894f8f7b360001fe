/*
 * Base class for the states of an ASTM state machine. Every Receive and Send hook does nothing
 * unless a subclass overrides it, except SendMessage, which queues the message on the machine
 * through AddPendingMesage. A state reaches the machine only through the IAstmFSM passed to each
 * call and switches it with ChangeState. The On methods raise this state object's own events for
 * whoever subscribed to it.
 */
using System;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.AstmImplementation
{
    public abstract class AstmState
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        protected ISerialManager serialManager;

        public abstract AstmStatus Status { get; }

        public event EventHandler<EventArgs> TimeOutNoFramesReceived;
        public event EventHandler<AstmMessageReceivedEventArgs> MessageReceived;
        public event EventHandler<EventArgs> MessageSent;
        public event EventHandler<EventArgs> InstrumentoOnlineConfirmed;

        #region constructors

        public AstmState()
        {
        }

        public AstmState(ISerialManager serialManager)
        {
            this.serialManager = serialManager;
        }

        #endregion

        #region Receive

        public virtual void ReceiveENQ(IAstmFSM fsm)
        {
        }

        public virtual void ReceiveACK(IAstmFSM fsm)
        {
        }

        /// <summary>
        /// Unlike the other hooks, this one takes the concrete AstmFSM rather than IAstmFSM, so
        /// overrides must use that signature.
        /// </summary>
        public virtual void ReceiveNAK(AstmFSM fsm)
        {
        }

        public virtual void ReceiveEOT(IAstmFSM fsm)
        {
        }

        public virtual void ReceiveFrame(string frame)
        {
        }

        #endregion

        #region Send

        public virtual void SendENQ(IAstmFSM fsm)
        {
        }

        public virtual void SendACK(IAstmFSM fsm)
        {
        }

        public virtual void SendEOT(IAstmFSM fsm)
        {
        }

        public virtual void SendMessage(IAstmFSM fsm, string message)
        {
            // By default a message is queued on the machine rather than written to the port.
            fsm.AddPendingMesage(message);
        }
        
        #endregion

        protected virtual void ChangeState(IAstmFSM fsm, AstmState newState)
        {
            // Only forwards to the machine, which performs the switch.
            fsm.ChangeState(newState);
        }

        internal void OnTimeOutNotFramesReceived()
        {
            EventHandler<EventArgs> eventHandler = TimeOutNoFramesReceived;
            if( eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        internal void OnMessageReceived(string messageReceived)
        {
            EventHandler<AstmMessageReceivedEventArgs> eventHandler = MessageReceived;
            if (eventHandler != null)
                eventHandler(this, new AstmMessageReceivedEventArgs(messageReceived));
        }

        internal void OnMessageSent()
        {
            EventHandler<EventArgs> eventHandler = MessageSent;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Protected, unlike the internal raisers above, so only subclasses can raise
        /// InstrumentoOnlineConfirmed.
        /// </summary>
        protected void OnInstrumentIsOnline()
        {
            EventHandler<EventArgs> eventHandler = InstrumentoOnlineConfirmed;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Carries a status as text; IAstmFSM.AstmStateChanged uses this type.
    /// </summary>
    public class AstmStatusEventArgs : EventArgs
    {
        private string status;

        public string Status { get { return status; } }

        public AstmStatusEventArgs(string status)
        {
            this.status = status;
        }
    }
}
