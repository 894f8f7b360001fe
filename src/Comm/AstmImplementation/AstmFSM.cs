/*
 * Runs one serial link through the ASTM low-level protocol by forwarding every call to the current
 * AstmState object. Serial manager events (ENQ, ACK, NAK, EOT and frames) enter through the
 * Received methods, and outgoing requests enter through SendENQ, SendMessage and CheckOnline. Each
 * call is passed to the state together with this FSM, so the state can move on through
 * ChangeState. The state objects raise message, timeout and online events, which this class
 * re-raises with itself as sender. One pending message can be parked so the receiver sends it once
 * the instrument finishes transmitting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.AstmImplementation
{
    public class AstmFSM : IAstmFSM, IDisposable
    {
        protected ISerialManager serialManager;
        private string pendingMessage;

        public event EventHandler<EventArgs> SendData;


        public event EventHandler<AstmMessageReceivedEventArgs> MessageReceived;
        public event EventHandler<EventArgs> MessageSent;
        public event EventHandler<EventArgs> InstrumentOnline;
        public event EventHandler<AstmStatusEventArgs> AstmStateChanged;
        /// <summary>
        /// The current state is kept in this static map under the instance's hash code rather than
        /// in an instance field. The getter returns null until the constructor's first ChangeState.
        /// </summary>
        static readonly ConcurrentDictionary<int, AstmState> states = new ConcurrentDictionary<int, AstmState>();

        private AstmState state
        {
            get
            {
                if (!states.ContainsKey(GetHashCode()))
                    return null;
                return states[GetHashCode()];
            }

            set
            {
                states[GetHashCode()] = value;
            }
        }


        /// <summary>
        /// The serial manager handlers are attached before the first state is set. Each instance
        /// starts in Idle, where an incoming ENQ begins reception and SendMessage begins sending.
        /// </summary>
        public AstmFSM(ISerialManager serialManager)
        {
            this.serialManager = serialManager;

            this.serialManager.ReceivedENQ += serialManager_ReceivedENQ;
            this.serialManager.ReceivedACK += serialManager_ReceivedACK;
            this.serialManager.ReceivedNAK += serialManager_ReceivedNAK;
            this.serialManager.ReceivedEOT += serialManager_ReceivedEOT;
            this.serialManager.ReceivedFrame += serialManager_ReceivedFrame;

            
            ChangeState(new AstmFSM_Idle(this.serialManager));
        }
        
        void serialManager_ReceivedFrame(object sender, AstmMessageReceivedEventArgs e)
        {
            ReceivedFrame(e.Message);
        }

        void serialManager_ReceivedEOT(object sender, EventArgs e)
        {
            ReceivedEOT();
        }

        void serialManager_ReceivedNAK(object sender, EventArgs e)
        {
           ReceivedNAK();
        }

        void serialManager_ReceivedACK(object sender, EventArgs e)
        {
            ReceivedACK();
        }

        void serialManager_ReceivedENQ(object sender, EventArgs e)
        {
            ReceivedENQ();
        }

        /// <summary>
        /// A timeout from the current state drops back to a new Idle state.
        /// </summary>
        void state_TimeOutNoFramesReceived(object sender, EventArgs e)
        {
            ChangeState(new AstmFSM_Idle(serialManager));
        }

        /// <summary>
        /// The event is re-raised with this FSM as sender and a new args object carrying the same
        /// message.
        /// </summary>
        void state_MessageReceived(object sender, AstmMessageReceivedEventArgs e)
        {
            var handler = MessageReceived;
            if (handler != null)
                handler(this, new AstmMessageReceivedEventArgs(e.Message));
        }

        void state_MessageSent(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handler = MessageSent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The old state's MessageSent, MessageReceived and TimeOutNoFramesReceived handlers are
        /// removed before the swap. Those events, if the old state raises them later (for example
        /// from a leftover timer), no longer reach this FSM. AstmStateChanged then carries the new
        /// state's status name.
        /// </summary>
        public void ChangeState(AstmState newState)
        {
            UnsubscribeStateEvents();
            state = newState;
            SubscribeStateEvents();

            EventHandler<AstmStatusEventArgs> handler = AstmStateChanged;
            if (handler != null)
                handler(this, new AstmStatusEventArgs(newState.Status.ToString()));
        }

        private void SubscribeStateEvents()
        {
            if (state == null)
                return;

            state.TimeOutNoFramesReceived += state_TimeOutNoFramesReceived;
            state.MessageReceived += state_MessageReceived;
            state.MessageSent += state_MessageSent;
            state.InstrumentoOnlineConfirmed += state_InstrumentoOnlineConfirmed;

        }

     

        private void UnsubscribeStateEvents()
        {
            if (state == null)
                return;

            state.MessageSent -= state_MessageSent;
            state.MessageReceived -= state_MessageReceived;
            state.TimeOutNoFramesReceived -= state_TimeOutNoFramesReceived;

        }



        public void SendENQ()
        {
            state.SendENQ(this);
        }


        public void SendACK()
        {
            state.SendACK(this);
        }


        /// <summary>
        /// The effect depends on the current state: Idle switches to Sender, which starts with ENQ.
        /// </summary>
        public void SendMessage(string message)
        {
            state.SendMessage(this, message);
        }

        /// <summary>
        /// This takes the same path as SendENQ. In Idle the ENQ goes out, and an ACK reply makes
        /// Idle send EOT and report the instrument online.
        /// </summary>
        public void CheckOnline()
        {
            state.SendENQ(this);
        }

        /// <summary>
        /// Only a single message is held, so a second call before the first is sent replaces it.
        /// The receiver sends it after the next EOT.
        /// </summary>
        public void AddPendingMesage(string message)
        {
            pendingMessage = message;
        }

        public void EmptyPendingMessage()
        {
            pendingMessage = string.Empty;
        }

        public AstmStatus Status
        {
            get { return state.Status; }
        }

        /// <summary>
        /// This never returns null, so the receiver's Length check works before any message has
        /// been added.
        /// </summary>
        public string PendingMessage
        {
            get
            {
                if (pendingMessage == null)
                {
                    pendingMessage = string.Empty;
                }
                return pendingMessage;
            }
        }

        public void ReceivedENQ()
        {
            state.ReceiveENQ(this);
        }

        public void ReceivedACK()
        {
            state.ReceiveACK(this);
        }
        
        public void ReceivedNAK()
        {
            state.ReceiveNAK(this);
        }

        public void ReceivedEOT()
        {
            state.ReceiveEOT(this);
        }

        public void ReceivedFrame(string frame)
        {
            state.ReceiveFrame(frame);
        }


        /// <summary>
        /// Adds the low byte of each character, keeps the low 8 bits of the sum and formats them as
        /// two uppercase hex digits. For example, "1AB" sums 49+65+66 = 180, giving "B4". A sum of
        /// 300 keeps 44, giving "2C".
        /// </summary>
        internal static string CalcCheckSum(string text)
        {
            int sum = 0;
            for (int i = 0; i < text.Length; i++)
            {
                sum += (Byte)text[i];
            }
            sum = sum & 0xFF;

            return string.Format("{0:X2}", sum);
        }

        private void state_InstrumentoOnlineConfirmed(object sender, EventArgs e)
        {
            EventHandler<EventArgs> handler = InstrumentOnline;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Only MessageReceived and MessageSent are cleared. The factory calls this before
        /// attaching a new caller's handlers.
        /// </summary>
        public void ResetEventHandlers()
        {
            MessageReceived = null;
            MessageSent = null;
        }

        public void Dispose()
        {
            
        }
    }
}
