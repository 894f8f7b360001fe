/*
 * The roles AstmState.Status reports: idle, receiver or sender.
 */
namespace SelriVan.Comm.AstmImplementation
{
	public enum AstmStatus
	{
		Idle,

		Receiver,
		Sender
	}
}
