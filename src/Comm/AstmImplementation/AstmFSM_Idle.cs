/*
 * The waiting state, with no exchange in progress. An ENQ from the instrument is acknowledged and
 * hands control to a new receiver. A message to send hands control to a new sender. An ENQ sent
 * from here that gets an ACK serves as an online check, which is closed with EOT.
 */
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.AstmImplementation
{
    public class AstmFSM_Idle : AstmState
    {
        public override AstmStatus Status
        {
            get { return AstmStatus.Idle; }
        }

        public AstmFSM_Idle(ISerialManager serialManager)
        {
            this.serialManager = serialManager;
        }

        public override void ReceiveENQ(IAstmFSM fsm)
        {
            serialManager.SendCode(ControlCodes.ACK);
            ChangeState(fsm, new AstmFSM_Receiver(serialManager));
        }

        public override void ReceiveEOT(IAstmFSM fsm)
        {

        }

        /// <summary>
        /// The switch happens first so the re-dispatched call reaches the Sender. Calling
        /// fsm.SendMessage while still in Idle would land back in this method.
        /// </summary>
        public override void SendMessage(IAstmFSM fsm, string message)
        {
            ChangeState(fsm, new AstmFSM_Sender(serialManager));
            fsm.SendMessage(message);
        }

        public override void SendENQ(IAstmFSM fsm)
        {
            serialManager.SendCode(ControlCodes.ENQ);
        }

        public override void ReceiveACK(IAstmFSM fsm)
        {
            serialManager.SendCode(ControlCodes.EOT);
            OnInstrumentIsOnline();
        }
    }
}
