/*
 * Event data wrapping one received message string, set only by the constructor and exposed
 * read-only through Message.
 */
using System;

namespace SelriVan.Comm
{
    public class SerialManagerMessageReceivedEventArgs : EventArgs
    {
        private string message;

        public string Message
        {
            get { return message; }
        }

        public SerialManagerMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }
    }
}
