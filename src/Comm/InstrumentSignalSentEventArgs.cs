using System;

namespace SelriVan.Comm
{
    public class InstrumentSignalSentEventArgs : EventArgs
     {
        private int instrumentoId;
        public int InstrumentoId
        {
            get { return instrumentoId; }
        }
        public InstrumentSignalSentEventArgs(int instrumentoId)
        {
            this.instrumentoId = instrumentoId;
        }
    }
}
