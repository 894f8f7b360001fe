using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class InstrumentoMap : ClassMap<Instrumento> {
		public InstrumentoMap() {
			Table("Instrumentos");
			Id(x => x.InstrumentoId);
			Map(x => x.Enabled);
			Map(x => x.ModeloId);
			Map(x => x.Nombre);
			// The column default applies at the database, not to new objects in code.
			Map(x => x.Puerto).Default("COM1");
			Map(x => x.Velocidad);
			Map(x => x.StopBits);
			Map(x => x.DataBits);
			Map(x => x.Paridad);
			Map(x => x.IpAddress);
			Map(x => x.TcpPort);
			Map(x => x.Prefix);

			// Each test row holds the key, and tests removed from the list are deleted with the
			// instrument. The rows come back in the order they were entered, which the drivers
			// that read results by position rely on.
			HasMany(x => x.Pruebas).Inverse().Cascade.AllDeleteOrphan().OrderBy("rowid");
		}
	}

	public class InstrumentoTecnicaMap : ClassMap<InstrumentoTecnica> {
		public InstrumentoTecnicaMap() {
			Table("InstrumentosTecnicas");
			Id(x => x.Id);
			Map(x => x.CodigoTecnicaInstrumento);
			// Maps the instrument's own test code to this program's technique code.
			Map(x => x.CodigoTecnicaSelriVan);
			References(x => x.Instrumento);
		}
	}
}
