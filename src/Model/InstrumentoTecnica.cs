/*
 * One mapping between an instrument's test code and the application's test code. Two mappings are
 * equal when they belong to the same instrument id and have the same instrument code; the
 * application code plays no part, and GetHashCode follows the same two values.
 */
using System;

namespace SelriVan.Model
{
	public class InstrumentoTecnica
	{
		public virtual Guid Id { get; set; }

		public virtual string CodigoTecnicaInstrumento { get; set; }

		public virtual string CodigoTecnicaSelriVan { get; set; }

		public virtual Instrumento Instrumento { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as InstrumentoTecnica;
            if (other == null)
                return false;

            // Reads Instrumento and CodigoTecnicaInstrumento on both objects, so either being null
            // throws NullReferenceException here.
            return this.Instrumento.InstrumentoId == other.Instrumento.InstrumentoId && this.CodigoTecnicaInstrumento.Equals(other.CodigoTecnicaInstrumento);
        }

        public override int GetHashCode()
        {
            // With no instrument, code "X" hashes to 13 * 7 + "X".GetHashCode(); with one, the id
            // hash is folded in first.
            var hash = 13;
            if (this.Instrumento != null)
            {
                hash = hash * 7 + this.Instrumento.InstrumentoId.GetHashCode();
            }
            hash = hash * 7 + this.CodigoTecnicaInstrumento.GetHashCode();
            return hash;
        }
    }
}
