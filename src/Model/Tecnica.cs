/*
 * Describes a lab test: its code, name, units, decimals, group, formula, order, profiles and
 * per-species reference ranges. Each setter raises a property-change notification through
 * ModelBase. GetResultadoStatus checks a value against the range that GetLimiteInferior and
 * GetLimiteSuperior find for a species, and GetLimitesTexto renders that range. Throughout, a
 * bound of 0 counts as not set.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelriVan.Model {
	public class Tecnica : ModelBase {
		private string _codigo;
		private string _nombre;
		private int _decimales;
		private string _unidades;
		private string _grupo;
		private string _formula;
		private IEnumerable<Perfil> _perfiles;
		/// <summary>
		/// Starts empty, so the range lookups and Count work on a new test before any range is
		/// added.
		/// </summary>
		private ISet<ValorReferencia> _valoresReferencia = new HashSet<ValorReferencia>();
		private int orden;

		public Tecnica() { }

		public virtual string Codigo
		{
			get { return _codigo; }
			set
			{
				_codigo = value;
				OnPropertyChanged("Codigo");
			}
		}

		public virtual string Nombre
		{
			get { return _nombre; }
			set
			{
				_nombre = value;
				OnPropertyChanged("Nombre");
			}
		}

		public virtual int Decimales
		{
			get { return _decimales; }
			set
			{
				_decimales = value;
				OnPropertyChanged("Decimales");
			}
		}

		public virtual string Unidades
		{
			get { return _unidades; }
			set
			{
				_unidades = value;
				OnPropertyChanged("Unidades");
			}
		}

		public virtual string Grupo
		{
			get { return _grupo; }
			set
			{
				_grupo = value;
				OnPropertyChanged("Grupo");
			}
		}

		/// <summary>
		/// A test counts as calculated when its formula holds any non-whitespace text.
		/// </summary>
		public virtual bool EsCalculado {
			get {
				return !string.IsNullOrWhiteSpace(Formula);
			}
		}

		public virtual string Formula
		{
			get { return _formula; }
			set
			{
				_formula = value;
				OnPropertyChanged("Formula");
			}
		}

		public virtual IEnumerable<Perfil> Perfiles
		{
			get { return _perfiles; }
			set
			{
				_perfiles = value;
				OnPropertyChanged("Perfiles");
			}
		}

		public virtual ISet<ValorReferencia> ValoresReferencia
		{
			get { return _valoresReferencia; }
			set
			{
				_valoresReferencia = value;
				OnPropertyChanged("ValoresReferencia");
			}
		}

		public virtual int Orden
		{
			get { return orden; }
			set
			{
				orden = value;
				OnPropertyChanged("Orden");
			}
		}

		public virtual ResultadoStatus GetResultadoStatus(decimal value) {
			// Uses species id 0, so only a range whose species has id 0 is found.
			return GetResultadoStatus(value, 0);
		}

		public virtual ResultadoStatus GetResultadoStatus(decimal value, int especieId) {
			decimal limiteInferior = GetLimiteInferior(especieId);
			decimal limiteSuperior = GetLimiteSuperior(especieId);

			bool hasTimeVariation = false;

			// A zero bound means no bound, so with both bounds at 0 every value is Normal.
			bool hasLimites = limiteInferior != 0 || limiteSuperior != 0;

			//if no limits are set or time variation, return normal status
			if (!hasLimites && !hasTimeVariation) {
				return ResultadoStatus.Normal;
			}
			ResultadoStatus status = ResultadoStatus.Normal;

			//verify if results are between limits
			if (hasLimites) {
				// Each side passes when its bound is 0 or the value reaches it inclusively.
				// Example: with range 5 to 10, the values 5, 7.5 and 10 are Normal, while 4.9 and
				// 11 give Warning. With range 0 to 10, -3 is Normal.
				bool above = (limiteInferior != 0 && value >= limiteInferior) || limiteInferior == 0;
				bool below = (limiteSuperior != 0 && value <= limiteSuperior) || limiteSuperior == 0;

				if (above && below) {
					status = ResultadoStatus.Normal;
				} else {
					status = ResultadoStatus.Warning;
				}
			}

			return status;
		}

		public virtual string GetNumberFormatted(decimal value) {
			// Uses the "N" format with Decimales digits in the current culture, including group
			// separators. With 2 decimals under en-US, 1234.5 becomes "1,234.50".
			return value.ToString("N" + Decimales.ToString());
		}

		public virtual decimal GetLimiteInferior(int especieId) {
			if (ValoresReferencia == null || ValoresReferencia.Count == 0) {
				return decimal.Zero;
			}

			// Takes the first reference value for this species. The set has no defined order, so
			// if one species has two ranges either may be picked. GetLimiteSuperior repeats this
			// same lookup.
			var valor = ValoresReferencia.Where(valorReferencia => valorReferencia.Especie.EspecieId == especieId).FirstOrDefault();

			// No range for this species gives 0, which the status check treats as no bound.
			if (valor == null) {
				return decimal.Zero;
			}

			return valor.MinValor;
		}

		public virtual decimal GetLimiteSuperior(int especieId) {
			if (ValoresReferencia == null || ValoresReferencia.Count == 0) {
				return decimal.Zero;
			}

			var valor = ValoresReferencia.Where(valorReferencia => valorReferencia.Especie.EspecieId == especieId).FirstOrDefault();

			if (valor == null) {
				return decimal.Zero;
			}

			return valor.MaxValor;
		}

		public override string ToString() {
			return this.Nombre;
		}

		public virtual string GetLimitesTexto(int especieId) {
			string limitesTexto = string.Format("{0} - {1}",
				GetLimiteInferior(especieId),
				GetLimiteSuperior(especieId));


			// When no range is found, or both limits are 0, the text is "0 - 0" and an empty
			// string is returned. Otherwise limits of 5 and 10 give "5 - 10".
			if (limitesTexto != "0 - 0")
				return limitesTexto;

			return string.Empty;
		}
	}
}
