/*
 * Holds one reference range, a minimum and maximum value for a Tecnica and an Especie, and each
 * setter raises a property-change notification.
 */
using NHibernate.Validator.Constraints;

namespace SelriVan.Model {
	public class ValorReferencia : ModelBase {
		private int _valorReferenciaId;
		private Tecnica _tecnica;
		private Especie _especie;
		private decimal _minValor;
		private decimal _maxValor;

		public virtual int ValorReferenciaId
		{
			get { return _valorReferenciaId; }
			set
			{
				_valorReferenciaId = value;
				OnPropertyChanged("ValorReferenciaId");
			}
		}

		public virtual Tecnica Tecnica
		{
			get { return _tecnica; }
			set
			{
				_tecnica = value;
				OnPropertyChanged("Tecnica");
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

		public virtual decimal MinValor
		{
			get { return _minValor; }
			set
			{
				_minValor = value;
				OnPropertyChanged("MinValor");
			}
		}

		public virtual decimal MaxValor
		{
			get { return _maxValor; }
			set
			{
				_maxValor = value;
				OnPropertyChanged("MaxValor");
			}
		}

		/// <summary>
		/// The validator attribute requires this to be true, so a range is valid only when MinValor
		/// does not exceed MaxValor; equal bounds pass.
		/// </summary>
		[AssertTrue(Message = "Los límites son incorrectos")]
		public virtual bool AreLimitsOk {
			get {
				return MinValor <= MaxValor;
			}
		}

		/// <summary>
		/// Renders as "min - max", for example "5 - 10", the same pattern Tecnica.GetLimitesTexto
		/// uses.
		/// </summary>
		public override string ToString() {
			return string.Format("{0} - {1}", MinValor, MaxValor);
		}
	}
}
