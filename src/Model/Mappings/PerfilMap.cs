/*
 * Maps Perfil to Perfiles and links profiles to Tecnica rows through the PerfilesTecnicas join
 * table.
 */
using FluentNHibernate.Mapping;

namespace SelriVan.Model.Mappings {
	public class PerfilMap : ClassMap<Perfil> {

		public PerfilMap() {
			Table("Perfiles");
			Id(x => x.PerfilId);
			Map(x => x.Nombre);
			HasManyToMany(x => x.Tecnicas).Table("PerfilesTecnicas");
		}
	}
}
