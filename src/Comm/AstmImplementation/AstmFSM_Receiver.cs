/*
 * Collects one incoming message. Each frame is checked by checksum and frame number, answered with
 * ACK or NAK, and its text is appended. EOT closes the message and delivers it. A 30-second
 * one-shot timer restarts on each frame and reports a timeout if it fires. After EOT, control
 * passes to a sender if the FSM holds a pending message, otherwise back to Idle.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.AstmImplementation
{
    public class AstmFSM_Receiver : AstmState
    {
        private const int TIME_OUT_NO_FRAMES = 30000;
        

        private Timer timeOut;
        /// <summary>
        /// The next frame number expected, cycling 1 to 7, then 0, 1 and so on.
        /// </summary>
        private int expectedFrame;

        private readonly StringBuilder messageReceived;
        /// <summary>
        /// Holds the text of ETB-ended frames until the frame that ends the record arrives.
        /// </summary>
        StringBuilder intermediateFramesReceived = new StringBuilder();

        /// <summary>
        /// Until a frame has been accepted, only frame number 1 is valid.
        /// </summary>
        bool isFirstFrame = true;

        public override AstmStatus Status
        {
            get { return AstmStatus.Receiver; }
        }

        public AstmFSM_Receiver(ISerialManager serialManager)
        {
            this.serialManager = serialManager;
            // A period of -1 makes the timer fire only once.
            timeOut = new Timer(TimeOutNoFramesReceivedCallback, null, TIME_OUT_NO_FRAMES, -1);
            messageReceived = new StringBuilder();
            expectedFrame = 1;
        }

        /// <summary>
        /// The timer is disposed before the timeout is reported through the base class.
        /// </summary>
        private void TimeOutNoFramesReceivedCallback(Object state)
        {
            ResetTimeOut();
            OnTimeOutNotFramesReceived();
        }   
    
        private void ResetTimeOut()
        {
            if (timeOut != null)
            {
                timeOut.Change(Timeout.Infinite, Timeout.Infinite);
                timeOut.Dispose();
                timeOut = null;
            }
        }

        /// <summary>
        /// A new ENQ abandons any partial message. The state goes to Idle and the ENQ is replayed
        /// through the FSM, so Idle acknowledges it and starts a fresh receiver.
        /// </summary>
        public override void ReceiveENQ(IAstmFSM fsm)
        {
            ResetTimeOut();
            ChangeState(fsm, new AstmFSM_Idle(serialManager));
            fsm.ReceivedENQ();
        }

        public override void ReceiveEOT(IAstmFSM fsm)
        {
            ResetTimeOut();
            // Only completed records are in messageReceived. ETB text with no final frame is not
            // delivered.
            if (messageReceived.Length > 0)
            {
                OnMessageReceived(messageReceived.ToString());
            }

            if (fsm.PendingMessage.Length > 0)
            {
                // The switch comes before SendMessage so the call reaches the Sender. The pending
                // text is copied and cleared first, so a later EOT will not send it again.
                ChangeState(fsm, new AstmFSM_Sender(serialManager));

                string aux = (string)fsm.PendingMessage.Clone();
                fsm.EmptyPendingMessage();
                fsm.SendMessage(aux);
            }
            else
            {
                ChangeState(fsm, new AstmFSM_Idle(serialManager));
            }
        }

        public override void ReceiveFrame(string frame)
        {
            ResetTimeOut();
            // Every frame restarts the 30-second window, even one that fails the checks below.
            timeOut = new Timer(TimeOutNoFramesReceivedCallback, null, TIME_OUT_NO_FRAMES, -1);

            if (!CheckSumFrameIsValid(frame) || !FrameNumberIsValid(frame))
            {
                LoggingService.Error(string.Format("AstmFSM_Receiver - Error Checksum o FrameNumber: {0}", frame));
                serialManager.SendCode(ControlCodes.NAK);
                return;
            }
            // A repeat of the previous frame (its ACK was lost) is acknowledged again, not kept twice.
            if (frame[0] - '0' != expectedFrame)
            {
                serialManager.SendCode(ControlCodes.ACK);
                return;
            }
            AddFrameToMessage(frame);
            // After frame 7 is accepted, 8 % 8 gives 0 as the next expected number.
            expectedFrame++;
            expectedFrame %= 8;
            isFirstFrame = false;
            serialManager.SendCode(ControlCodes.ACK);
        }

        private void AddFrameToMessage(string frame)
        {
            //El caracter 0x17 es el END OF TRANSMISSION BLOCK.
            //Los frames intermedios se acumulan en una cadena intermedia
            //hasta que llega el frame final del mensaje
            if (frame.Contains(((char)ControlCodes.ETB).ToString()))
            {
                // The substring drops the frame number and the last three characters, which are
                // ETB and the two checksum digits. For example, "2ABC" + ETB + "XY" keeps "ABC".
                intermediateFramesReceived.Append(frame.Substring(1, frame.Length - 4));
            }
            else
            {
                // Pending ETB parts go first, so the record is joined in order before its final
                // part is added.
                if(intermediateFramesReceived.Length > 0)
                {
                    messageReceived.Append(intermediateFramesReceived.ToString());
                    intermediateFramesReceived = new StringBuilder();
                }
                // In a final frame the CR before ETX is kept: "1ABC\r" + ETX + "XY" keeps "ABC\r",
                // so records stay separated by CR.
                messageReceived.Append(frame.Substring(1, frame.Length - 4));     
            }
        }

        /// <summary>
        /// Accepts the expected number or the one just before it. When 0 is expected, 7 also passes
        /// as a repeat.
        /// </summary>
        private bool FrameNumberIsValid(string frame)
        {
            int frameNumber = 0;
            
            if(!int.TryParse(frame[0].ToString(), out frameNumber))
            {
                return false;
            }
            if ((isFirstFrame && frameNumber != 1) || ((frameNumber != expectedFrame) && (frameNumber != (expectedFrame + 7) % 8)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The last two characters must match the checksum of everything before them. A null frame
        /// or one shorter than four characters fails.
        /// </summary>
        private bool CheckSumFrameIsValid(string frame)
        {
            if (frame == null || frame.Length < 4)
                return false;

            string checkSum = frame.Substring(frame.Length - 2);
            string checkSumComparison = AstmFSM.CalcCheckSum(frame.Substring(0, frame.Length - 2));

            return checkSumComparison.Equals(checkSum);
        }
    }
}
