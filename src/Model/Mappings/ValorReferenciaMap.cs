/*
 * Maps ValorReferencia to ValoresReferencia: a min and max range tied to one Tecnica and one
 * Especie.
 */
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class ValorReferenciaMap : ClassMap<ValorReferencia> {

		public ValorReferenciaMap() {
			Table("ValoresReferencia");
			Id(x => x.ValorReferenciaId);
			References(x => x.Tecnica);
			References(x => x.Especie);
			Map(x => x.MinValor);
			Map(x => x.MaxValor);
		}
	}
}
