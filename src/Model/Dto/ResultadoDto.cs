/*
 * Flat transfer copy of one result. Code, name, units and group come from its test, the sample
 * number from its sample, and the value and limits come across as text.
 */
namespace SelriVan.Model.Dto
{
   public class ResultadoDto
   {
      public string CodigoPrueba { get; set; }
      public string Prueba { get; set; }
      public string Muestra { get; set; }
      
      public string Valor { get; set; }
      public string Unidades { get; set; }
      public string Grupo { get; set; }


      public string LimitesTexto { get; set; }
      public ResultadoDto()
      { 
      
      }
      /// <summary>
      /// Both the result's test and its sample must be set.
      /// </summary>
      public ResultadoDto(Resultado r)
      {
          CodigoPrueba = r.Prueba.Codigo;
          Prueba = r.Prueba.Nombre;
          Muestra = r.Muestra.NumeroMuestra;
          Valor = r.ValorString;
          Unidades = r.Prueba.Unidades;
          Grupo = r.Prueba.Grupo;
         
          LimitesTexto = r.LimitesTexto;
      }
   }
}
