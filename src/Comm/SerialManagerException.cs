using System;

namespace SelriVan.Comm
{
    /// <summary>
    /// Excepción propia de la clase SerialManager.
    /// </summary>
    public class SerialManagerException : ApplicationException
    {
        /// <summary>
        /// Thrown for port open and send failures so callers can catch communication errors
        /// separately.
        /// </summary>
        public SerialManagerException(string message) : base(message) { }
    }
}
