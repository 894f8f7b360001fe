/*
 * Carries one technique record in six settable properties, which the constructor sets without
 * checking them.
 */
namespace SelriVan.Model.Dto
{
    public class TecnicaDto
    {
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public int Decimales { get; set; }
        public string Unidades { get; set; }
        public string Grupo { get; set; }
        public int Orden { get; set; }

        /// <summary>
        /// Both int parameters are passed by position, so swapping decimales and orden still
        /// compiles.
        /// </summary>
        public TecnicaDto(string codigo, string nombre, int decimales, string unidades, string grupo, int orden)
        {
            Codigo = codigo;
            Nombre = nombre;
            Decimales = decimales;
            Unidades = unidades;
            Grupo = grupo;
            Orden = orden;
        }
    }
}
