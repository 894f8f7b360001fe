/*
 * Maps Settings to its table, with the database version and the license data.
 */
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class SettingsMap : ClassMap<Settings> {
		public SettingsMap() {
			Table("Settings");
			Id(x => x.Id);
			Map(x => x.DbVersion);
			Map(x => x.LicenseData);
		}
	}
}
