/*
 * Maps Tecnica to Tecnicas, keyed by its string Codigo. Orden defaults to 0, and saving a test
 * cascades to its reference values.
 */
using System.Linq;
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class TecnicaMap : ClassMap<Tecnica> {

		public TecnicaMap() {
			Table("Tecnicas");
			Id(x => x.Codigo);
			Map(x => x.Nombre);
			Map(x => x.Unidades);
			Map(x => x.Decimales);
			Map(x => x.Grupo);
			Map(x => x.Formula);
			Map(x => x.Orden).Default("0");
			HasMany(x => x.ValoresReferencia).Cascade.All();
			HasManyToMany(x => x.Perfiles);
		}
	}
}
