/*
 * Caches one serial manager per port name and one AstmFSM per serial manager, so every caller
 * asking for the same port gets the same state machine. The message handlers passed in replace
 * those of the previous caller on that FSM. Reset detaches the handlers, releases each port and
 * empties both caches, after which the next request builds new objects.
 */
using System;
using System.Collections.Generic;
using SelriVan.Core.Services.LoggingService;

namespace SelriVan.Comm.AstmImplementation
{
    public static class AstmFSM_Factory
    { 
        private static readonly Dictionary<string, ISerialManager> serialManagerRepository = new Dictionary<string, ISerialManager>();
        private static readonly Dictionary<ISerialManager, IAstmFSM> astmRepository = new Dictionary<ISerialManager, IAstmFSM>();


        private static ISerialManager GetSerialManagerFromComm(CommConfig config)
        {
            // The cache is keyed by port only. A later config with the same port but a different
            // baud rate, parity or framing gets the existing manager with its original settings.
            if (!serialManagerRepository.ContainsKey(config.port))
            {
                serialManagerRepository.Add(config.port, new AstmSerialManager(config.port, config.baud, config.parity, config.dataBits, config.stopBits));
            }
            return serialManagerRepository[config.port];
        }

        public static IAstmFSM GetAstmFSMFromSerialManager(CommConfig config,
            EventHandler<AstmMessageReceivedEventArgs> MessageReceivedHandler, EventHandler<EventArgs> MessageSentHandler)
        {
            ISerialManager sm = GetSerialManagerFromComm(config);
            if (!astmRepository.ContainsKey(sm))
            {
                AstmFSM astm = new AstmFSM(sm);
                // Removing each handler before adding it keeps the same handler from being
                // attached twice.
                astm.MessageReceived -= MessageReceivedHandler;
                astm.MessageReceived += MessageReceivedHandler;
                astm.MessageSent -= MessageSentHandler;
                astm.MessageSent += MessageSentHandler;
                astmRepository.Add(sm, astm);
            }
            else
            {
                IAstmFSM fsm = astmRepository[sm];
                // Earlier handlers are cleared first, so only the latest caller receives
                // MessageReceived and MessageSent.
                fsm.ResetEventHandlers();
                fsm.MessageReceived += MessageReceivedHandler;
                fsm.MessageSent += MessageSentHandler;
            }
            return astmRepository[sm];
        }

        public static void Reset()
        {
            foreach(var astm in astmRepository)
            {
                astm.Value.ResetEventHandlers();
            }
            foreach(var sm in serialManagerRepository)
            {
                sm.Value.ReleasePort();
            }
            serialManagerRepository.Clear();
            astmRepository.Clear();
        }
    }
}
