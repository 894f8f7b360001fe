namespace SelriVan.Comm.Astm
{
    using System;

    public class ASTM_CommentRecord : RecordBase
    {
        /// <summary>
        /// Field positions within a comment record; each value is the index into fields.
        /// </summary>
        public enum Fields : Int32
        {
            /// <summary>
            /// Campo pos 0: Tipo de registro. 
            /// Constante
            /// </summary>
            RecordTypeId,
            /// <summary>
            /// Campo pos 1: Número secuencial (1-n).
            /// Numérico
            /// </summary>
            SecuenceNumber,
            /// <summary>
            /// Campo pos 2: Origen del comentario. 
            /// Hace referencia al autor del comentario: I(instrumento), L(laboratorio), O(otro).
            /// Texto codificado: 
            /// I
            /// </summary>
            CommentSource,
            /// <summary>
            /// Campo pos 3: Texto del comentario
            /// </summary>
            CommentText,
            /// <summary>
            /// (4) Tipo de comentario: G(Sin resultados disponibles), I(Repetición), F(Acido Serum-Index/flag), R(Mensaje de estado del resultado).
            /// </summary>
            CommentType,
        }

        public ASTM_CommentRecord(string delimiterDefinition) 
            : base(delimiterDefinition)
        {
            // Fixed five slots, matching the Fields enum.
            this.fields = new String[5];

            this.SetField(Fields.RecordTypeId, "C");
        }

        public String GetField(Fields fieldId)
        {
            return base.GetField((Int32)fieldId);
        }

        public void SetField(Fields fieldId, String value)
        {
            base.SetField((Int32)fieldId, value);
        }
    }
}
