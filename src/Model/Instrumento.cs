/*
 * Describes a connected instrument: its serial or TCP connection settings and its list of code
 * mappings between the instrument's test codes and the application's test codes. GetCommData
 * chooses the connection type from TcpPort. The two lookup methods each build a dictionary from
 * Pruebas on their first call and reuse it afterwards, so changes to Pruebas are not seen until
 * ResetPruebasCache clears both dictionaries.
 */
using System.Collections.Generic;
using SelriVan.Comm;
using SelriVan.Model;
using SelriVan.Model.Repositories;
using System.IO.Ports;
using System.Windows.Media.Imaging;
using System;

namespace SelriVan.Model
{
    public class Instrumento
    {
        public virtual Guid InstrumentoId { get; set; }
        public virtual int ModeloId { get; set; }
        public virtual string Nombre { get; set; }
        public virtual bool Enabled { get; set; }
        public virtual string Puerto { get; set; }
        public virtual int Velocidad { get; set; }
        public virtual int DataBits { get; set; }
        public virtual int StopBits { get; set; }
        public virtual int Paridad { get; set; }
        
		public virtual string IpAddress { get; set; }
		public virtual int TcpPort { get; set; }
		public virtual string Prefix { get; set; }

		public virtual CommConfig GetCommData()
		{
			CommConfig cc;
			// A TcpPort of 0 selects the serial settings; the stored integers are cast to the
			// System.IO.Ports enums, so StopBits 1 is StopBits.One and Paridad 2 is Parity.Even.
			if (TcpPort == 0)
			{
				cc = new CommConfig(Puerto, Velocidad, DataBits, (StopBits)StopBits, (Parity)Paridad, TcpPort);
			}
			else
			{
				cc = new CommConfig(IpAddress, TcpPort);
			}
			return cc;
		}

		public virtual BitmapImage InstrumentImage { get; set; }

		private IList<InstrumentoTecnica> _pruebas = new List<InstrumentoTecnica>();
		public virtual IList<InstrumentoTecnica> Pruebas { get { return _pruebas; } set { _pruebas = value; } }

		
		/// <summary>
		/// Maps instrument test code to application test code; null until the first lookup.
		/// </summary>
		Dictionary<string, string> pruebasSelriVanInstrumento = null;
		public virtual string GetPruebaSelriVan(string tecnicaInstrumento)
		{
			if (this.pruebasSelriVanInstrumento == null)
			{
				this.pruebasSelriVanInstrumento = new Dictionary<string, string>();
				foreach (InstrumentoTecnica tecnicaInstrumentoAsociacion in this.Pruebas)
				{
					// Dictionary.Add throws if two mappings share an instrument code or the code
					// is null, so the list must hold unique, non-null codes.
					this.pruebasSelriVanInstrumento.Add(tecnicaInstrumentoAsociacion.CodigoTecnicaInstrumento, tecnicaInstrumentoAsociacion.CodigoTecnicaSelriVan);
				}
			}

			// An unknown code gives an empty string rather than an exception.
			if (!this.pruebasSelriVanInstrumento.ContainsKey(tecnicaInstrumento))
				return string.Empty;

			return this.pruebasSelriVanInstrumento[tecnicaInstrumento];
		}

		Dictionary<string, string> pruebasInstrumentoSelriVan = null;
        public virtual string GetPruebaInstrumento(string tecnicaSelriVan)
		{
			if (this.pruebasInstrumentoSelriVan == null)
			{
				this.pruebasInstrumentoSelriVan = new Dictionary<string, string>();
				foreach (InstrumentoTecnica tecnicaInstrumentoAsociacion in this.Pruebas)
				{
					// Keyed the other way, so here the application codes must be unique and
					// non-null.
					this.pruebasInstrumentoSelriVan.Add(tecnicaInstrumentoAsociacion.CodigoTecnicaSelriVan, tecnicaInstrumentoAsociacion.CodigoTecnicaInstrumento);
				}
			}

			if (!this.pruebasInstrumentoSelriVan.ContainsKey(tecnicaSelriVan))
				return string.Empty;

			return this.pruebasInstrumentoSelriVan[tecnicaSelriVan];
		}

		/// <summary>
		/// Must be called after Pruebas changes, so the next lookup in each direction rebuilds from
		/// the current list.
		/// </summary>
		public virtual void ResetPruebasCache()
		{
			this.pruebasSelriVanInstrumento = null;
			this.pruebasInstrumentoSelriVan = null;
		}
	}
}
