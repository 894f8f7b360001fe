using System;

namespace SelriVan.Comm.AstmImplementation {
	/// <summary>
	/// Event args for any ASTM message received
	/// </summary>
	public class AstmMessageReceivedEventArgs : EventArgs {
		#region Private members

		private string message;

		#endregion

		#region Public accessors
		
		/// <summary>
		/// The ASTM message that was received
		/// </summary>
		public string Message {
			// There is no setter, so every listener of one event reads the same text.
			get { return message; }
		}

		#endregion

		/// <summary>
		/// Constructor that assigns the ASTM message
		/// </summary>
		/// <param name="message">The ASTM message</param>
		public AstmMessageReceivedEventArgs(string message) {
			// Stored as passed, with no null or empty check, so listeners must handle a null
			// message themselves.
			this.message = message;
		}
	}
}
