/*
 * One test result within a sample. The value is kept as an uppercase string and parsed to a
 * decimal on each read; numeric input is reformatted with the test's decimal count. LimitesGValor
 * places the value on a 0 to 100 bar whose lower limit sits at one third and upper limit at two
 * thirds, for the sample's species, and Grafico caches the bar image until the value changes.
 * UpdateStatus compares the value with the test's limits. Equality and hashing use only the test,
 * so a sample's result set holds at most one result per test.
 */
using System;
using System.Drawing;
using SelriVan.Infrastructure;
using SelriVan.Properties;
using Tellavan.ExpressionParser;

namespace SelriVan.Model
{
	public class Resultado : ModelBase
	{
		/// <summary>
		/// 100 / 3, about 33.33: each third of the bar is one band (below, within, above the
		/// limits).
		/// </summary>
		static readonly decimal oneThird = 100.0m / 3.0m; // Use a constant oneThird in case one day we want double instead of decimal
		private ResultadoStatus _estado;
		private ExpressionParser formulaParser;

		public virtual long ResultadoId { get; set; }

		private Tecnica _prueba;
		public virtual Tecnica Prueba
		{
			get { return _prueba; }
			set
			{
				_prueba = value;
				OnPropertyChanged("Prueba");
			}
		}

		public virtual int Orden { get { return this.Prueba.Orden; } }

		private Muestra _muestra;
		public virtual Muestra Muestra
		{
			get { return _muestra; }
			set
			{
				_muestra = value;
				OnPropertyChanged("Muestra");
			}
		}

		private string _valorString;
		public virtual string ValorString
		{
			get { return _valorString; }
			set
			{
				// A null value is ignored: the old text stays and nothing is notified.
				if (value != null)
				{
					_valorString = value.ToUpper();

					// Reset current image status and create a new one corresponding to the new result
					// This will lead to the recreation of the image next time it's displayed
					if (_grafico != null)
					{
						_grafico.Dispose();
						_grafico = null;
					}

					// With Decimales 2, input "3.14159" is stored as "3.14" under a culture using
					// "." for decimals; the N format may also add group separators, which Valor
					// still parses back.
					if (this.Valor.HasValue && this.Prueba != null)
					{
						this._valorString = this.Valor.Value.ToString("N" + this.Prueba.Decimales);
					}

					OnPropertyChanged("ValorString");
				}
			}
		}

		public virtual decimal? Valor
		{
			get
			{
				// Blank text or non-numeric text such as "?" gives null.
				if (string.IsNullOrWhiteSpace(ValorString))
					return null;

				decimal res = 0;
				if (decimal.TryParse(ValorString, out res))
					return res;
				return null;
			}
		}

		public virtual bool EsCalculado { get { return Prueba.EsCalculado; } }
		public virtual string Unidades { get { return Prueba.Unidades; } }
		public virtual string Grupo { get { return Prueba.Grupo; } }
		public virtual string LimitesTexto
		{
			get 
			{
				// Without a species no limits are shown, which also hides the bar through
				// LimitesGVisible.
				if (this.Muestra.Especie == null)
					return string.Empty;

				return Prueba.GetLimitesTexto(this.Muestra.Especie.EspecieId); 
		
			}
		}
		
		public virtual bool LimitesGVisible
		{
			get { return Valor.HasValue && !string.IsNullOrEmpty(LimitesTexto); }
		}
		
		public virtual decimal LimitesGValor
		{
			get
			{
				if (!Valor.HasValue)
					return 0;

				if (this.Muestra.Especie == null)
					return 0;
				

				// With limits 10 and 20: 5 maps to 16.67, 15 to 50, 25 to 83.33 and anything from
				// 30 up to 100.
				var limInferior = Prueba.GetLimiteInferior(this.Muestra.Especie.EspecieId);
				var limSuperior = Prueba.GetLimiteSuperior(this.Muestra.Especie.EspecieId);
				var valor = Valor.Value;

				if (valor < 0)
					return 0;


				if (valor == limInferior)
					return (oneThird * 100) / 100;

				if (valor == limSuperior)
					return (oneThird * 2 * 100) / 100;


				if (valor < limInferior)
				{
					return (valor * 100 / limInferior * oneThird) / 100;
				}
				else if (valor > limSuperior)
				{
					// The value that would land at 100: for upper limit 20 it is 20 * 100 / 66.67
					// = 30.
					var valorMaximo = (limSuperior * 100) / (oneThird * 2);
					if (valor > valorMaximo)
						return 100m;

					return (valor * 100) / valorMaximo;
				}
				else
				{
					// This branch runs only when the value lies strictly between the limits, since
					// equal values returned above.
					var range = limSuperior - limInferior;
					var valGrafico = (((valor - limInferior) * 100 / range) * oneThird) / 100;
					return oneThird + valGrafico;
				}
			}
		}

		protected internal virtual void Recalcular(ExpressionParser.GetParametersDelegate function)
		{
			if (!EsCalculado)
				return;

			ExpressionParser parser = new ExpressionParser(this.Prueba.Formula, function);
			var result = parser.Calculate();
			// When the parser yields no value the text becomes "?", so Valor then reads as null.
			ValorString = result.HasValue ? ((decimal)result.Value).ToString() : "?";
		}

		public virtual ResultadoStatus Estado
		{
			get { return _estado; }
		}

		private Image _grafico;
		public virtual Image Grafico
		{
			get
			{
				if (_grafico == null)
					_grafico = PrintHelperClass.GetBar((int)LimitesGValor);
				return _grafico;
			}
		}

		public virtual void UpdateStatus()
		{
			// Without a sample the status keeps its previous value; with a value, the sample's
			// species must not be null.
			if (this.Muestra == null) return;
			if (this.Valor.HasValue)
			{
				this._estado = this.Prueba.GetResultadoStatus(this.Valor.Value, this.Muestra.Especie.EspecieId);
			}
			else
			{
				this._estado = ResultadoStatus.NotSet;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			var that = obj as Resultado;
			if (that == null) return false;

			// Two results whose tests are both null count as equal.
			return object.Equals(this.Prueba, that.Prueba);
		}

		public override int GetHashCode()
		{
			var hash = 13;
			if (this.Prueba != null)
			{
				hash = (hash * 7) + this.Prueba.GetHashCode();
			}
			return hash;
		}
	}
}
