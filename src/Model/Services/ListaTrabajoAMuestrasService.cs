/*
 * Transfers instrument work items into samples. Transferir groups the items by sample number and
 * loads or creates each sample. It writes each item's formatted result into that sample's result
 * for the item's test, and it can set the species and patient from tagged text in the item's
 * Estado. Each sample is then recalculated, saved in its own transaction and announced with an
 * added or updated event. Species lookups and new patients use short-lived sessions of their own,
 * separate from the main one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NHibernate;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model.Repositories;
using SelriVan.Properties;
using NHibernate.Criterion;

namespace SelriVan.Model.Services
{
   public class ListaTrabajoAMuestrasService: IListaTrabajoAMuestrasService
   {

      private readonly NumberFormatInfo decimalFormat;
      private readonly IRALVetSessionFactory sessionFactory;

      private readonly IEspeciesRepository reposEspecies;
      private readonly IClientesRepository reposClientes;
      private readonly IPacientesRepository reposPacientes;


      public ListaTrabajoAMuestrasService(IRALVetSessionFactory sessionFactory,IEspeciesRepository reposEspecies,
          IClientesRepository reposClientes, IPacientesRepository reposPacientes)
      {
         this.sessionFactory = sessionFactory;
         this.reposEspecies = reposEspecies;
         this.reposClientes = reposClientes;
         this.reposPacientes = reposPacientes;
         decimalFormat = new NumberFormatInfo { NumberDecimalSeparator = "." };
      }
      public List<Trabajo> Transferir(List<Trabajo> trabajosATransferir)
      {
         // One session serves every sample in the call and is disposed when the method returns.
         using var session = sessionFactory.Create();

         // Blank sample numbers, null ones included, are skipped.
         foreach (var numeroMuestra in trabajosATransferir.Select(t => t.Muestra).Distinct())
         {
            if (string.IsNullOrWhiteSpace(numeroMuestra)) continue;
            var trabajosDeLaMuestra = trabajosATransferir.Where(t => t.Muestra == numeroMuestra);
            var muestra = session.QueryOver<Muestra>().Where(m => m.NumeroMuestra == numeroMuestra).SingleOrDefault();
            if (muestra == null)
            {
               // An unknown sample number starts from the repository's default sample, which is
               // later saved as new.
               muestra = ResolveType.Of<IMuestrasRepository>().GetDefaultMuestra();
               muestra.NumeroMuestra = numeroMuestra;
            }

            foreach (var trabajo in trabajosDeLaMuestra)
            {
               // TecnicaId is both the key used to load the test and the code matched against
               // existing results.
               var prueba = session.Get<Tecnica>(trabajo.TecnicaId);
               if (prueba == null)
               {
                  OnLogMessage(string.Format("La técnica {0} no existe en SelriVan, compruebe las equivalencias del instrumento",
                                 trabajo.TecnicaId));
                  // An item for an unknown test is logged and skipped, but its sample is still
                  // saved with the other items.
                  continue;
               }
               var resultado = muestra.Resultados.Where(r => r.Prueba.Codigo.Equals(trabajo.TecnicaId)).
                  FirstOrDefault();
               // An existing result with the same code is overwritten in place, so when items
               // repeat a test only the last value is kept.
               if (resultado == null || string.IsNullOrEmpty(resultado.Prueba.Codigo))
               {
                  resultado = new Resultado
                  {
                      Muestra = muestra,
                      Prueba = prueba,
                      ValorString = trabajo.ResultadoFormatted
                  };
                  muestra.Resultados.Add(resultado);                  
               }
               else
               {
                   resultado.ValorString= trabajo.ResultadoFormatted;
               }       

               // This check runs for each item, so every item of the sample can supply the species
               // or the patient.
               if (HayQuePonerNombreDeEspecieONombreDePaciente(muestra, trabajo))
               {
                   SetEspecieONombrePacienteFromTrabajo(ref muestra, trabajo);
               }
            }

            var updateAction = UpdateAction.Updated;

            // Recalculation happens after all items are applied and before the save.
            muestra.Recalcular();

            using (var t = session.BeginTransaction())
            {
               if (muestra.MuestraId == 0) updateAction = UpdateAction.Added; // if id is not set yet it is a new record
               session.Save(muestra);
               t.Commit();
            }
            // The id read here is the one the save assigned, so a new sample publishes its new id.
            EventPublisher.Publish<MuestraUpdated>(new MuestraUpdated { Id = muestra.MuestraId, Fecha = muestra.Fecha, Action = updateAction });
            
         }
         session.Flush();

         return null;
      }
      /// <summary>
      /// True when Estado carries an ESPECIE: tag and the sample has no species selected, or when
      /// it carries a PACIENTE: tag and the patient's name differs from the not-specified text.
      /// </summary>
      private Boolean HayQuePonerNombreDeEspecieONombreDePaciente(Muestra muestra, Trabajo trabajo)
      {
          bool traigoEspecie = trabajo.Estado.Contains("ESPECIE:");
          bool traigoPaciente = trabajo.Estado.Contains("PACIENTE:");

          if(((!muestra.HayEspecieSeleccionada) && traigoEspecie)|| (muestra.Paciente.Nombre!= Resources.Global_NotSpecified && traigoPaciente))
          {
              return true;
          }

          return false;
      }
      private void SetEspecieONombrePacienteFromTrabajo(ref Muestra muestra, Trabajo trabajo)
      {
          Especie especie = null;
          string nombrePaciente = Resources.Global_Unknown;

          if (trabajo.Estado.Contains("ESPECIE:"))
          {
              especie = GetEspecieFromTrabajoEstado(trabajo);
          }

          if (trabajo.Estado.Contains("PACIENTE:"))
          {
              // For Estado "PACIENTE:<Rex>", i = 0 and '<' sits at 9, so k becomes 10. '>' sits at
              // 13, and the name is the 3 characters "Rex".
              int i = trabajo.Estado.IndexOf("PACIENTE");
              int k = trabajo.Estado.IndexOf('<', i);
              int j = trabajo.Estado.IndexOf('>', i);

              // Stepping past '<' turns a missing bracket (-1) into 0, which the check below
              // rejects. A missing '>', or one that comes too early, keeps the default unknown
              // name.
              k++;

              if (k > 0 && j > 0 && j > k)
              {
                  nombrePaciente = trabajo.Estado.Substring(k, j - k).Trim();
              }
          }

          // The patient is replaced only while the sample still holds the unknown placeholder
          // patient. The new patient belongs to the sample's client.
          if (muestra.Paciente.Nombre == Resources.Global_Unknown)
          {
              muestra.Paciente = new Paciente() { Nombre = nombrePaciente, Especie = especie, Cliente=muestra.Cliente};
          
              // The new patient is saved in its own session and transaction, apart from the
              // session that saves the sample.
              using(var s=this.sessionFactory.Create())
              {
                  using (var t = s.BeginTransaction())
                  {
                      // Without a known species the patient gets the "not specified" one.
                      muestra.Paciente.Especie = muestra.Paciente.Especie ?? reposEspecies.GetUnknownEspecie(s);
                      s.Save(muestra.Paciente);
                      t.Commit();
                  }
              }
            
          }
         
      }

      private Especie GetEspecieFromTrabajoEstado(Trabajo trabajo)
      {
          Especie especie = null;
          // The first bracketed value after "ESPECIE" is taken as the species name and upper-cased
          // before lookup. A missing '<' gives i = 0, which fails the check below.
          int e = trabajo.Estado.IndexOf("ESPECIE");
          int i = trabajo.Estado.IndexOf('<', e);
          int j = trabajo.Estado.IndexOf('>', e);
          i++;
          if (i <= 0 || j < 0 || j < i)
              return especie;

          var nombreEspecie = trabajo.Estado.Substring(i, j - i).Trim().ToUpper();
          especie = GetEspecie(nombreEspecie);

          return especie;
      }

      /// <summary>
      /// Species names must match exactly, which is why the caller upper-cases the tag value first.
      /// A species row without a positive id counts as not found.
      /// </summary>
      private Especie GetEspecie(string nombreEspecie)
      {
          Especie especie;           
          using (var s = this.sessionFactory.Create())
          {
              using (var t = s.BeginTransaction())
              {
                  especie = s.QueryOver<Especie>().Where(x => x.Nombre == nombreEspecie).SingleOrDefault();
                  t.Commit();
              }
          }

          if (especie != null && especie.EspecieId > 0)
          return especie;

          return null;
      }

      /// <summary>
      /// Log messages are published as events; nothing is written here.
      /// </summary>
      protected void OnLogMessage(string message)
      {
         EventPublisher.Publish<LogMessageGenerated>(new LogMessageGenerated { Message = message });
      }
   }
}
