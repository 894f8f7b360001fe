/*
 * Holds an animal patient: name, identification number, species, owning client, optional birth
 * date and weight as text, each raising a change notification. Name and identification number are
 * indexed as tokenized text, and the client's indexed fields are embedded one level deep with the
 * prefix "Cliente_", so searches on patients can match client data. Edad turns the birth date into
 * a localized age text.
 */
using System;
using NHibernate.Search.Attributes;
using Index = NHibernate.Search.Attributes.Index;

namespace SelriVan.Model
{
	[Indexed]
	public class Paciente : ModelBase
	{
		private string _nombre;
		private string numeroIdentificacion;
		private Especie _especie;
		private Cliente _cliente;
		private DateTime? _fechaNacimiento;
		private string _peso;

		[DocumentId]
		public virtual long PacienteId { get; set; }

		[Field(Index = Index.Tokenized)]
		public virtual string Nombre
		{
			get { return _nombre; }
			set
			{
				_nombre = value;
				OnPropertyChanged("Nombre");
			}
		}

		[Field(Index = Index.Tokenized)]
		public virtual string NumeroIdentificacion
		{
			get { return numeroIdentificacion; }
			set
			{
				numeroIdentificacion = value;
				OnPropertyChanged("NumeroIdentificacion");
			}
		}

		public virtual Especie Especie
		{
			get { return _especie; }
			set
			{
				_especie = value;
				OnPropertyChanged("Especie");
			}
		}

		[IndexedEmbedded(Depth = 1, Prefix = "Cliente_")]
		public virtual Cliente Cliente
		{
			get { return _cliente; }
			set
			{
				_cliente = value;
				OnPropertyChanged("Cliente");
			}
		}

		public virtual DateTime? FechaNacimiento
		{
			get { return _fechaNacimiento; }
			set
			{
				_fechaNacimiento = value;
				OnPropertyChanged("FechaNacimiento");
				// Edad depends on the birth date, so its bindings are told to refresh as well.
				OnPropertyChanged("Edad");
			}
		}

		public virtual string Edad
		{
			get
			{
				if (!FechaNacimiento.HasValue)
					return Properties.Resources.Patient_Age_NotSpecified;

				var edad = string.Empty;
				// Age bands by days since birth: under 14 in days, then up to 60 in weeks (45 days
				// gives 6), up to 730 in months of 30 days (100 gives 3), otherwise years of 365.4
				// days (800 gives 2).
				TimeSpan difFechas = DateTime.UtcNow.Subtract(FechaNacimiento.Value);
				if (difFechas.TotalDays < 14)
					edad = string.Format(Properties.Resources.Patient_Age_Days, (int)difFechas.TotalDays);
				else if (difFechas.TotalDays > 14 && difFechas.TotalDays < 60)
					edad = string.Format(Properties.Resources.Patient_Age_Weeks, (int)(difFechas.TotalDays / 7));
				else if (difFechas.TotalDays > 30 && difFechas.TotalDays < 730)
					edad = string.Format(Properties.Resources.Patient_Age_Months, (int)(difFechas.TotalDays / 30.0));
				else
					edad = string.Format(Properties.Resources.Patient_Age_Years, (int)(difFechas.TotalDays / 365.4));

				return edad;
			}
		}

		public virtual string Peso
		{
			get { return _peso; }
			set
			{
				_peso = value;
				OnPropertyChanged("Peso");
			}
		}

		public override string ToString()
		{
			return Nombre;
		}
	}
}
