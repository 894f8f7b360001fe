/*
 * Maps Report to the Reports table, with its name, master and default flags, and stored report
 * data.
 */
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class ReportMap : ClassMap<Report> {

		public ReportMap() {
			Table("Reports");
			Id(x => x.ReportId);
			Map(x => x.Nombre);
			Map(x => x.IsMaster);
			Map(x => x.IsDefault);
			Map(x => x.ReportData);
		}
	}
}
