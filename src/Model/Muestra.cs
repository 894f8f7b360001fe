/*
 * Holds a lab sample: its number, date, patient and a set of results, with the client, species and
 * phones read through the patient. The constructor creates an empty patient, client and species,
 * so those derived getters work on a new sample. Recalcular recomputes each calculated result,
 * giving its formula parser ResolveFormulaParameters to look up the values of the other results by
 * test code. ResultadosReport refreshes every result's status before returning them sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Search.Attributes;
using Index = NHibernate.Search.Attributes.Index;
using Tellavan.ExpressionParser;

namespace SelriVan.Model
{
	[Indexed]
	public class Muestra : ModelBase, IAuditInformation
	{
		private string _numeroMuestra;
		private DateTime _fecha;
		private Paciente _paciente;
		private ISet<Resultado> _resultados;

		[DocumentId]
		public virtual long MuestraId { get; set; }

		/// <summary>
		/// Indexed as one whole term and stored in the index.
		/// </summary>
		[Field(Index.UnTokenized, Store = Store.Yes)]
		public virtual string NumeroMuestra
		{
			get { return _numeroMuestra; }
			set
			{
				_numeroMuestra = value;
				// Non-numeric numbers give 0: "0123" sets 123, "A12" sets 0.
				long number = 0;
				long.TryParse(_numeroMuestra, out number);
				NumeroMuestraNumeric = number;
				OnPropertyChanged("NumeroMuestra");
			}
		}

		public virtual long NumeroMuestraNumeric { get; set; }

		public virtual DateTime Fecha
		{
			get { return _fecha; }
			set
			{
				_fecha = value;
				OnPropertyChanged("Fecha");
			}
		}

		/// <summary>
		/// Each derived getter returns null when a link is missing, except Telefonos, which returns
		/// an empty string.
		/// </summary>
		public virtual Cliente Cliente { get { if (Paciente == null) return null; return Paciente.Cliente; } }
		public virtual string ClienteNombre { get { if (Cliente == null) return null; return Cliente.ToString(); } }
		public virtual string Telefonos { get { if (Cliente == null) return string.Empty; return Cliente.Telefonos; } }

		public virtual Paciente Paciente
		{
			get { return _paciente; }
			set
			{
				_paciente = value;
				OnPropertyChanged("Paciente");
			}
		}

		public virtual Especie Especie { get { if (Paciente == null) return null; return Paciente.Especie; } }

		public virtual bool HayEspecieSeleccionada
		{
			// A species counts as chosen unless it is null or its name equals the resource text
			// for "not specified".
			get { return this.Especie != null && this.Especie.Nombre != Properties.Resources.Global_NotSpecified; }
		}


		public virtual ISet<Resultado> Resultados
		{
			get { return _resultados; }
			set
			{
				_resultados = value;
				OnPropertyChanged("Resultados");
			}
		}
		public virtual List<Resultado> ResultadosReport
		{
			get
			{
				// Status is updated on every result before the copy, so the report shows statuses
				// for the current values.
				foreach (var resultado in _resultados)
					resultado.UpdateStatus();
				return new List<Resultado>(_resultados.OrderBy(x => x.Orden));
			}
			
		}
		public virtual string Comentarios { get; set; }
		public virtual DateTime UpdatedAt { get; set; }

		public Muestra()
		{
			Resultados = new HashSet<Resultado>();
			Fecha = DateTime.Now;
			this.Paciente = new Paciente();
			this.Paciente.Cliente = new Cliente();
			this.Paciente.Especie = new Especie();
		}

		public virtual void Recalcular()
		{
			// Only calculated results are recomputed, in set order, so a formula using another
			// calculated result sees that result's value as it stands at that moment.
			this.Resultados.Where(r => r.EsCalculado).ToList().ForEach(r =>
			{
				r.Recalcular(ResolveFormulaParameters);
			});
		}

		public virtual void AddPrueba(Tecnica prueba)
		{
			// Because Resultado equality is by test, adding a test the sample already has leaves
			// the set unchanged.
			if (_resultados == null)
				_resultados = new HashSet<Resultado>();

			_resultados.Add(new Resultado() { Muestra = this, Prueba = prueba });
		}

		private Dictionary<string, decimal?> ResolveFormulaParameters(string[] variables)
		{
			var variablesDic = new Dictionary<string, decimal?>();
			var resultados = this._resultados.ToList();
			for (int cont = 0; cont < variables.Length; cont++)
			{
				// Matching ignores case: variable "[glu]" finds the result whose test code is
				// "GLU"; keys are stored uppercase.
				var result = resultados.Find(r => "[" + r.Prueba.Codigo.ToUpper() + "]" == variables[cont].ToUpper());
				if (result != null)
				{
					// A variable listed twice is added once; a variable with no matching result is
					// left out of the dictionary, and a result with no numeric value maps to null.
					if (!variablesDic.ContainsKey(variables[cont].ToUpper()))
					{
						decimal? resultDecimal = null;
						if (result.Valor.HasValue)
							resultDecimal = result.Valor;

						variablesDic.Add(variables[cont].ToUpper(), resultDecimal);
					}
				}
			}
			return variablesDic;
		}
	}
}
