/*
 * Holds a client's name, two phone numbers, email and set of animals (Paciente), and raises a
 * change notification through ModelBase from each setter except Animales'. The name, phone and
 * email properties are indexed as tokenized text for NHibernate.Search. Setting either phone also
 * notifies the derived Telefonos value.
 */
using System.Collections.Generic;
using NHibernate.Search.Attributes;

namespace SelriVan.Model
{

	[Indexed]
	public class Cliente : ModelBase
	{
		private string _nombre;
		private string _apellidos;
		private string _telefono1;
		private string _telefono2;
		private string _eMail;
		private ISet<Paciente> _animales;

		[DocumentId]
		public virtual long ClienteId { get; set; }

		[Field(Index.Tokenized)]
		public virtual string Nombre
		{
			get { return _nombre; }
			set
			{
				_nombre = value;
				OnPropertyChanged("Nombre");
			}
		}

		[Field(Index.Tokenized)]
		public virtual string Apellidos
		{
			get { return _apellidos; }
			set
			{
				_apellidos = value;
				OnPropertyChanged("Apellidos");
			}
		}

		[Field(Index.Tokenized)]
		public virtual string Telefono1
		{
			get { return _telefono1; }
			set
			{
				_telefono1 = value;
				OnPropertyChanged("Telefono1");
				OnPropertyChanged("Telefonos");
			}
		}

		[Field(Index.Tokenized)]
		public virtual string Telefono2
		{
			get { return _telefono2; }
			set
			{
				_telefono2 = value;
				OnPropertyChanged("Telefono2");
				OnPropertyChanged("Telefonos");
			}
		}

		[Field(Index.Tokenized)]
		public virtual string EMail
		{
			get { return _eMail; }
			set
			{
				_eMail = value;
				OnPropertyChanged("EMail");
			}
		}

		public virtual string Telefonos
		{
			get
			{
				// Telefono1 is returned as is, even when null, if Telefono2 is null or empty;
				// "600" and "700" give "600 / 700".
				var telefonos = Telefono1;
				if (!string.IsNullOrEmpty(Telefono2)) 
					telefonos += " / " + Telefono2;

				return telefonos;
			}
		}

		/// <summary>
		/// ContainedIn marks the animals as the indexed entities that embed this client (see
		/// Paciente.Cliente), so changes to a client lead NHibernate.Search to update its animals'
		/// index entries.
		/// </summary>
		[ContainedIn]
		public virtual ISet<Paciente> Animales
		{
			get { return _animales; }
			set
			{
				_animales = value;
			}
		}

		public Cliente()
		{
			// A new client starts with an empty set, so Animales is not null unless a caller sets
			// it to null.
			_animales = new HashSet<Paciente>();
		}

		public override string ToString()
		{
			// Shows surname first, e.g. "Pérez, Ana".
			return string.Format("{0}, {1}", Apellidos, Nombre);
		}
	}
}
