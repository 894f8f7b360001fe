/*
 * Flat transfer copy of a patient that reduces the species to its name and nests a copy of the
 * owning client.
 */
using System;

namespace SelriVan.Model.Dto
{
   public class PacienteDto
   {
      public long PacienteId { get; set; }
      public string Nombre { get; set; }
      public string NumeroIdentificacion { get; set; }
      public string Especie { get; set; }
      public ClienteDto Cliente { get; set; }
      public DateTime? FechaNacimiento { get; set; }
      public String Peso { get; set; }
      public PacienteDto()
      {

      }
      public PacienteDto(Paciente p)
      {
          PacienteId = p.PacienteId;
          Nombre = p.Nombre;
          NumeroIdentificacion = p.NumeroIdentificacion;
          // A patient without a species gets an empty species name, not null.
          Especie = p.Especie!=null?p.Especie.Nombre:string.Empty;
          FechaNacimiento = p.FechaNacimiento;
          Peso = p.Peso;
          // A null client still yields a ClienteDto, with all of its properties at their defaults.
          Cliente = new ClienteDto(p.Cliente);
      }
   }
}
