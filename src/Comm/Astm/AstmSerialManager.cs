/*
 * Defines two event-argument classes of identical shape, each wrapping one string that is fixed at
 * construction and exposed through a read-only Message property.
 */
using System;

namespace SelriVan.Comm.Astm
{
    public class AstmSerialManagerLogMessageEventArgs : EventArgs
    {
        private string message = "";
        public string Message
        {
            get { return message; }
        }

        public AstmSerialManagerLogMessageEventArgs(string message)
        {
            // Stores the argument as given, so a null passed in replaces the empty default.
            this.message = message;
        }
    }

    public class AstmSerialManagerMessageReceivedEventArgs : EventArgs
    {
        private string message = "";
        public string Message
        {
            get { return message; }
        }

        public AstmSerialManagerMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }
    }
}
