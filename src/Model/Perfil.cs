/*
 * A test profile: a code, a name and a list of tests, with change notifications. Code and name
 * carry validator constraints against null or empty values. The constructor starts an empty list,
 * and ToString prints "code - name".
 */
using System.Collections.Generic;
using NHibernate.Validator.Constraints;

namespace SelriVan.Model
{
	public class Perfil : ModelBase
	{
		private string _perfilId;
		private string _nombre;
		private IList<Tecnica> _tecnicas;

		[NotNullNotEmpty]
		public virtual string PerfilId
		{
			get { return _perfilId; }
			set
			{
				_perfilId = value;
				OnPropertyChanged("PerfilId");
			}
		}

		[NotNullNotEmpty]
		public virtual string Nombre
		{
			get { return _nombre; }
			set
			{
				_nombre = value;
				OnPropertyChanged("Nombre");
			}
		}

		public virtual IList<Tecnica> Tecnicas
		{
			get { return _tecnicas; }
			set
			{
				_tecnicas = value;
				OnPropertyChanged("Tecnicas");
			}
		}

		public Perfil()
		{
			Tecnicas = new List<Tecnica>();
		}

		public override string ToString()
		{
			return string.Format("{0} - {1}", PerfilId, Nombre);
		}
	}
}
