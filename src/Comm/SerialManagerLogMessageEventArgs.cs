/*
 * Event data holding a single log message string, set once in the constructor and exposed
 * read-only.
 */
using System;

namespace SelriVan.Comm
{
    public class SerialManagerLogMessageEventArgs : EventArgs
    {
        private string message;

        public string Message
        {
            get { return message; }
        }

        public SerialManagerLogMessageEventArgs(string message)
        {
            this.message = message;
        }
    }
}
