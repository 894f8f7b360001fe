/*
 * Maps Resultado to Resultados. Its Prueba is loaded through a join, and ValorString is read and
 * written through its underscore-prefixed field.
 */
using System.Linq;
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class ResultadoMap : ClassMap<Resultado> {

		public ResultadoMap() {
			Table("Resultados");
			Id(x => x.ResultadoId);
			References(x => x.Muestra);
			References(x => x.Prueba).Fetch.Join();
			Map(x => x.ValorString).Access.CamelCaseField(Prefix.Underscore);
		}
	}
}
