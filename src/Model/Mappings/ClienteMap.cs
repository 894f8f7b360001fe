/*
 * Maps the Cliente entity to the Clientes table, with its name, phone and email columns and its
 * one-to-many Animales collection.
 */
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class ClienteMap : ClassMap<Cliente> {
		public ClienteMap() {
			Table("Clientes");
			Id(x => x.ClienteId);
			Map(x => x.Nombre);
			Map(x => x.Apellidos);
			Map(x => x.Telefono1);
			Map(x => x.Telefono2);
			Map(x => x.EMail);
			HasMany(x => x.Animales);
		}
	}
}
