/*
 * Edits a linear correction, new value = current value * A + B, for one test over a date range.
 * The test, From and To setters pass their values to a correction service resolved in the
 * constructor, and also notify ResultsAffectedCount, so bindings re-read the affected count. A and
 * B go to the service only when FormulaText is read or Apply runs. Apply then executes the
 * correction through the service.
 */
using System;
using SelriVan.Model.Services;

namespace SelriVan.Model
{
	public class Factor : ModelBase
	{
		private Tecnica _tecnica;
		private DateTime _from;
		private DateTime _to;
		private decimal _a;
		private decimal _b;
		private readonly IFactorCorreccionService service;

		public virtual Tecnica Test
		{
			get { return _tecnica; }
			set
			{
				_tecnica = value;
				// Reads Codigo from the new test, so a null value throws here, before any
				// notification.
				service.Tecnica = _tecnica.Codigo;
				OnPropertyChanged("Test");
				OnPropertyChanged("ResultsAffectedCount");
			}
		}

		public virtual DateTime From
		{
			get { return _from; }
			set
			{
				_from = value;
				service.Desde = _from;

				OnPropertyChanged("From");
				OnPropertyChanged("ResultsAffectedCount");
			}
		}

		public virtual DateTime To
		{
			get { return _to; }
			set
			{
				_to = value;
				service.Hasta = _to;

				OnPropertyChanged("To");
				OnPropertyChanged("ResultsAffectedCount");
			}
		}

		public virtual decimal A
		{
			get { return _a; }
			set
			{
				_a = value;
				OnPropertyChanged("A");
				OnPropertyChanged("FormulaText");
			}
		}

		public virtual decimal B
		{
			get { return _b; }
			set
			{
				_b = value;
				OnPropertyChanged("B");
				OnPropertyChanged("FormulaText");
			}
		}

		public virtual string ResultsAffectedCount
		{
			// Calls the service on each read and fills the count into the resource text.
			get { return string.Format(Properties.Resources.CorrectionFactor_AffectedResults, service.GetAffectedResultsCount()); }
		}

		public virtual string FormulaText
		{
			// Built from the current A and B each time it is read.
			get { return service.GetCorrectionFormula(_a,_b).ToString(); }
		}

		public Factor()
		{
			service = ResolveType.Of<IFactorCorreccionService>();
		}

		public void Apply()
		{
			// The formula call uses the current A and B and runs before Execute; its return value
			// is not used here.
			service.GetCorrectionFormula(_a, _b);
			service.Execute();
		}

		public override string ToString()
		{
			// Positive B prints as "+ 1.5", negative as "- 1.234" and zero as "+ 0", up to three
			// decimals.
			return string.Format("Nuevo valor = (valor actual * {0}) {1:+ #.###;- #.###;+ 0}", _a, _b);
		}
	}
}
