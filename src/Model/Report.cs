/*
 * A stored report: name, master and default flags, and its data as a string.
 */
namespace SelriVan.Model
{
	public class Report
	{
		public virtual int ReportId { get; set; }
		public virtual string Nombre { get; set; }
		public virtual bool IsMaster { get; set; }
		public virtual bool IsDefault { get; set; }
		public virtual string ReportData { get; set; }

		public override string ToString()
		{
			return Nombre;
		}
	}
}
