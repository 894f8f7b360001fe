/*
 * Event arguments carrying a single progress message, which is set in the constructor and can only
 * be read afterwards.
 */
using System;

namespace SelriVan.Model.Services
{
    public class TransferProgressArgs : EventArgs
    {
        private readonly string message;

        public string Message
        {
            get { return message; }
        }

        public TransferProgressArgs(string message)
        {
            this.message = message;
        }
    }
}
