/*
 * Sends one message. PrepareMessage cuts it into numbered, checksummed frames, and ENQ opens the
 * link. Each ACK sends the next frame; after the last one, MessageSent is reported and EOT returns
 * the FSM to Idle. currentFrame is -1 during the ENQ phase, which is how a NAK is classified.
 * After a NAK to ENQ it waits and repeats the ENQ; after a NAK to a frame it waits and resends
 * that frame, giving up after six consecutive NAKs. One timer field holds whichever wait is
 * active, and it is reset before each new one starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace SelriVan.Comm.AstmImplementation
{
    public class AstmFSM_Sender : AstmState
    {
        private const int TIME_OUT_NO_FRAMES = 15000;
        private const int TIME_OUT_ENQNAK = 10000;
        private const int TIME_OUT_RETRYFRAME = 5000;
        private const int MAX_FRAME_RETRIES = 6;

        private Timer timeOut;
        private int currentFrame;
        private int retries;

        private ReadOnlyCollection<string> framesToSend;

        public override AstmStatus Status
        {
            get { return AstmStatus.Sender; }
        }

        public AstmFSM_Sender(ISerialManager serialManager)
        {
            this.serialManager = serialManager;
        }



        public override void SendMessage(IAstmFSM fsm, string message)
        {
            framesToSend = PrepareMessage(message);
            // -1 marks the ENQ phase, and the first ACK advances it to frame 0.
            currentFrame = -1;
            SendENQ(fsm);
        }

        public override void SendEOT(IAstmFSM fsm)
        {
            serialManager.SendCode(ControlCodes.EOT);
            ChangeState(fsm, new AstmFSM_Idle(serialManager));
        }

        public override void SendENQ(IAstmFSM fsm)
        {
            ResetTimeOutTimer();
            serialManager.SendCode(ControlCodes.ENQ);
            // If no ACK comes within 15 seconds, the callback sends EOT and reports the timeout
            // through the base class.
            timeOut = new Timer(TimeOutNoAckReceivedAfterENQ, null, TIME_OUT_NO_FRAMES, -1);
        }

        public override void ReceiveACK(IAstmFSM fsm)
        {
            ResetTimeOutTimer();
            // Each ACK clears the NAK count, so the retry limit counts consecutive NAKs of one
            // frame.
            retries = 0;
            SendFrame(fsm);
        }

        private void SendFrame(IAstmFSM fsm)
        {
            currentFrame++;
            if (currentFrame >= framesToSend.Count)
            {
                OnMessageSent();
                SendEOT(fsm);
                return;
            }

            serialManager.Send(framesToSend[currentFrame]);
        }

        private void TimeOutNoAckReceivedAfterENQ(object state)
        {
            ResetTimeOutTimer();
            serialManager.SendCode(ControlCodes.EOT);
            OnTimeOutNotFramesReceived();
        }

        /// <summary>
        /// Unlike the receiver, this does not replay the incoming ENQ to Idle, so the ENQ is not
        /// acknowledged here and the remaining frames are not sent.
        /// </summary>
        public override void ReceiveENQ(IAstmFSM fsm)
        {
            ResetTimeOutTimer();
            ChangeState(fsm, new AstmFSM_Idle(serialManager));
        }

        public override void ReceiveNAK(AstmFSM fsm)
        {
            //detenemos el timer si estaba corriendo
            ResetTimeOutTimer();

            //Si es el primer frame enviado el NAK indica fallo del ENQ
            //para ese caso esperamos un timeout y reenviamos ENQ 
            if (currentFrame < 0)
            {
                timeOut = new Timer(TimeOutNAKAfterENQ, null, TIME_OUT_ENQNAK, -1);
                return;
            }

            // Stepping back makes the next SendFrame resend the same frame: frame 2 NAKed becomes
            // 1, and after 5 seconds SendFrame moves to 2 again. The sixth consecutive NAK ends
            // with EOT and no MessageSent, so a frame goes out at most six times.
            currentFrame--;
            retries++;
            if (retries >= MAX_FRAME_RETRIES)
            {
                SendEOT(fsm);
                return;
            }
            timeOut = new Timer(TimeOutRetryFrame, fsm, TIME_OUT_RETRYFRAME, -1);
        }

        private void TimeOutRetryFrame(object state)
        {
            ResetTimeOutTimer();
            SendFrame(state as IAstmFSM);
        }

        /// <summary>
        /// The ENQ is sent again without starting a new timer.
        /// </summary>
        private void TimeOutNAKAfterENQ(object state)
        {
            ResetTimeOutTimer();
            serialManager.SendCode(ControlCodes.ENQ);
        }

        private ReadOnlyCollection<string> PrepareMessage(string message)
        {
            // The loop stops before the last part, which is the text after the final CR. For
            // example, "H|...\rL|1\r" splits into "H|...", "L|1" and a trailing empty part, and
            // only the first two are sent.
            string[] lines = message.Split('\r');
            List<string> frames = new List<string>();
            StringBuilder resultFrame = null;
            int currentFrame = 1;
            // A record longer than 240 characters goes out in several frames; all but its last end in ETB.
            for (int i = 0; i <= lines.Length - 2; i++)
            for (int start = 0; start == 0 || start < lines[i].Length; start += 240)
            {
                // A 500-character record gives chunks of 240, 240 and 20 characters starting at 0,
                // 240 and 480. The first two end in ETB and the last in CR ETX. An empty record
                // still gives one frame, because start == 0 enters the loop once.
                bool last = start + 240 >= lines[i].Length;
                resultFrame = new StringBuilder(300);
                resultFrame.Append(currentFrame.ToString() + lines[i].Substring(start, Math.Min(240, lines[i].Length - start)) + (last ? "\r\x0003" : "\x0017"));
                // The checksum covers the frame number through the ETX or ETB. The CR LF and the
                // leading STX are added after it.
                String checksumText = AstmFSM.CalcCheckSum(resultFrame.ToString());
                resultFrame.Append(checksumText);
                resultFrame.Append('\r');
                resultFrame.Append('\n');
                resultFrame.Insert(0, (char)ControlCodes.STX);
                frames.Add(resultFrame.ToString());
                currentFrame++;
                // Frame numbers run 1 to 7, then 0, 1 and so on across records, matching what the
                // receiver expects.
                currentFrame = currentFrame % 8;
            }

            return new ReadOnlyCollection<string>(frames);
        }

        private void ResetTimeOutTimer()
        {
            if (timeOut != null)
            {
                timeOut.Change(Timeout.Infinite, Timeout.Infinite);
                timeOut.Dispose();
                timeOut = null;
            }
        }
    }
}
