/*
 * Builds a flat transfer copy of a sample, with a patient copy and one result copy for each entry
 * of ResultadosReport. The sample's UpdatedAt becomes LastUpdated.
 */
using System;
using System.Collections.Generic;

namespace SelriVan.Model.Dto
{
   public class MuestraDto
   {
      public string NumeroMuestra { get; set; }
      public DateTime Fecha { get; set; }
      public PacienteDto Paciente { get; set; }
      public List<ResultadoDto> Resultados { get; set; }
      public string Comentarios { get; set; }
      public DateTime LastUpdated { get; set; }
      public MuestraDto()
      {
      }
      /// <summary>
      /// The sample and its patient must be non-null, because the patient copy is always built.
      /// </summary>
      public MuestraDto( Muestra m)
      {
          NumeroMuestra = m.NumeroMuestra;
          Fecha = m.Fecha;
          Comentarios = m.Comentarios;
          LastUpdated = m.UpdatedAt;
          Paciente = new PacienteDto(m.Paciente);
          Resultados = new List<ResultadoDto>();
         foreach (var rm in m.ResultadosReport)
         {
            Resultados.Add(new ResultadoDto(rm));
         }
      }
   }
}
