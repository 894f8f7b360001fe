/*
 * Maps Muestra to the Muestras table. The text sample number carries a unique key, UpdatedAt is
 * indexed, and results are owned by their sample and deleted with it.
 */
using System;
using System.Linq;
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class MuestraMap : ClassMap<Muestra> {

		public MuestraMap() {
			Table("Muestras");
			Id(x => x.MuestraId);
			Map(x => x.NumeroMuestra).UniqueKey("NumeroMuestra_Index");
			// The repository takes the maximum of this numeric column, not of the text number,
			// when it picks the next sample number.
			Map(x => x.NumeroMuestraNumeric);
			Map(x => x.Fecha);
			Map(x => x.Comentarios);
			Map(x => x.UpdatedAt).Index("Muestras_UpdateAtIndex");
			References(x => x.Paciente);
			// Inverse = the other side holds the key for the relation
			HasMany(x => x.Resultados)
				.Inverse()
				.Cascade.AllDeleteOrphan();
		}
	}
}
