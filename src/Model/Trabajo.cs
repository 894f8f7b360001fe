/*
 * Holds one work item for an instrument: the instrument, model, sample and test ids, the sample
 * text, the send and update times, the state and the result. The constructor sets every string to
 * empty and both dates to DateTime.MinValue, so no field starts null.
 */
using System;
using System.Collections.Generic;

namespace SelriVan.Model {
	public class Trabajo {
		private int instrumentoId;
		private int modeloId;
		private int muestraId;
		private string tecnicaId;
		private string muestra;
		private DateTime fechaEnvio;
		private DateTime fechaActualizacion;
		private string estado;
		private string resultado;

		public int InstrumentoId
		{
			get { return instrumentoId; }
			set { instrumentoId = value; }
		}

		public int ModeloId
		{
			get { return modeloId; }
			set { modeloId = value; }
		}

		public int MuestraId
		{
			get { return muestraId; }
			set { muestraId = value; }
		}

		public string TecnicaId
		{
			get { return tecnicaId; }
			set { tecnicaId = value; }
		}

		public string Muestra
		{
			get { return muestra; }
			set { muestra = value; }
		}

		public DateTime FechaEnvio
		{
			get { return fechaEnvio; }
			set { fechaEnvio = value; }
		}

		public DateTime FechaActualizacion
		{
			get { return fechaActualizacion; }
			set { fechaActualizacion = value; }
		}

		public string Estado
		{
			get { return estado; }
			set { estado = value; }
		}

		public string Resultado
		{
			get { return resultado; }
			// The value is stored with surrounding whitespace trimmed; it must not be null,
			// because Trim is called on it.
			set { resultado = value.Trim(); }
		}

		public string ResultadoFormatted {
			get {
				// Uppercases the result and turns each '.' into the current culture's decimal
				// separator. Under a comma culture, "1.5e3" becomes "1,5E3".
				return Resultado.ToUpper().Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
			}
		}

		public Trabajo() {
			this.modeloId = 0;
			this.instrumentoId = 0;
			this.muestraId = 0;
			this.tecnicaId = string.Empty;
			this.muestra = string.Empty;
			this.fechaEnvio = DateTime.MinValue;
			this.fechaActualizacion = DateTime.MinValue;
			this.estado = string.Empty;
			this.resultado = string.Empty;
		}

		public static List<Trabajo> GetListTrabajo(int instrumentoId) {
			return new List<Trabajo>();
		}

		public static void SaveList(List<Trabajo> list, int instrumentoId) {
		}

		public static void DeleteListaTrabajo(int instrumentoId) {
		}
	}
}
