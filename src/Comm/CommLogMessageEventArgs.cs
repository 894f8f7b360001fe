/*
 * Immutable event data carrying an instrument id and a log message, both fixed at construction and
 * exposed read-only.
 */
using System;

namespace SelriVan.Comm
{
    public class CommLogMessageEventArgs : EventArgs
    {
        private int instrumentoId;
        private string message;
        public int InstrumentoId
        {
            get { return instrumentoId; }
        }

        public string Message
        {
            get { return message; }
        }
        public CommLogMessageEventArgs(int instrumentoId, String message)
        {
            this.instrumentoId = instrumentoId;
            this.message = message;
        }
    }
}
