/*
 * Maps Paciente to Pacientes. Every operation on a patient cascades to its Cliente, while Especie
 * is only referenced.
 */
using System.Linq;
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class PacienteMap : ClassMap<Paciente> {
		public PacienteMap() {
			Table("Pacientes");
			Id(x => x.PacienteId);
			Map(x => x.Nombre);
			Map(x => x.NumeroIdentificacion);
			Map(x => x.FechaNacimiento);
			Map(x => x.Peso);
			References(x => x.Especie);
			References(x => x.Cliente).Cascade.All();
		}
	}
}
