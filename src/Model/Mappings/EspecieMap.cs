/*
 * Maps Especie to the Especies table, with a many-to-one reference to a parent species.
 */
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class EspecieMap : ClassMap<Especie> {
		public EspecieMap() {
			Table("Especies");
			Id(x => x.EspecieId);
			Map(x => x.Nombre);
			References(x => x.ParentEspecie);
		}
	}
}
