/*
 * A species with an optional parent species, so species can form a tree, which notifies changes to
 * its name and parent and prints as its name.
 */
namespace SelriVan.Model
{
	public class Especie : ModelBase
	{
		public virtual int EspecieId { get; protected set; }
		private string _nombre;
		public virtual string Nombre
		{
			get { return _nombre; }
			set
			{
				_nombre = value;
				OnPropertyChanged("Nombre");
			}
		}

		private Especie _parentEspecie;

		public virtual Especie ParentEspecie
		{
			get { return _parentEspecie; }
			set
			{
				_parentEspecie = value;
				OnPropertyChanged("ParentEspecie");
			}
		}

		public override string ToString()
		{
			return Nombre;
		}
	}
}
