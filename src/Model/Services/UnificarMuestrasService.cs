/*
 * Merges several samples into the first of them. The samples are reloaded in the injected session.
 * They must share a species and a client, and no test code may appear twice across them; otherwise
 * an exception derived from UnificarMuestrasException is thrown before anything changes. New
 * result rows are then added to the first sample, the other samples are deleted, and the first is
 * saved in one transaction and flushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using NHibernate;
using NHibernate.Criterion;

namespace SelriVan.Model.Services
{
    public class UnificarMuestrasService : IUnificarMuestrasService
    {
        private readonly ISessionFactory sessionFactory;
        private readonly ISession session;

        public UnificarMuestrasService(ISession session)
        {
            this.session = session;
        }
        public Muestra Unificar(List<Muestra> muestrasOriginalesAUnificar)
        {
            List<Muestra> muestrasAUnificar = new List<Muestra>();
            // Reloading by id ties every sample to this session, so the later deletes and the save
            // act on its entities. An empty list makes First throw below.
            muestrasOriginalesAUnificar.ForEach(m => muestrasAUnificar.Add(session.Get<Muestra>(m.MuestraId)));
            
            var especie = muestrasAUnificar.First().Especie;
            // Species and client are compared by their ids, since the samples' entities may have
            // been loaded in different sessions.
            var igualEspecie = muestrasAUnificar.TrueForAll(m => m.Especie?.EspecieId == especie?.EspecieId);
            // Samples without a species compare equal to each other, because their null ids match.
            if (!igualEspecie) throw new DistintaEspecieException();

            var cliente = muestrasAUnificar.First().Cliente;
            var igualCliente = muestrasAUnificar.TrueForAll(m => m.Cliente?.ClienteId == cliente?.ClienteId);
            if (!igualCliente) throw new DistintoClienteException();

            // Counts test codes across all samples. For samples holding A, B and B, C, the count
            // for B is 2, and the exception lists B.
            var resultadosSet = new Dictionary<string, int>();
            muestrasAUnificar.ForEach(x => x.Resultados.ToList()
                                               .ForEach(r => 
                                               {
                                                  if (resultadosSet.ContainsKey(r.Prueba.Codigo))
                                                     resultadosSet[r.Prueba.Codigo] += 1;
                                                  else resultadosSet.Add(r.Prueba.Codigo, 1); 
                                               }));

            var resultadosRepetidos = resultadosSet.Where(p => p.Value > 1).Select(p => p.Key);
            if (resultadosRepetidos.Count() > 0)
            {
                throw new ResultadosRepetidosException(string.Join(", ", resultadosRepetidos));
            }
            

            // The first reloaded sample survives. Samples are told apart by NumeroMuestra, so a
            // sample that shares its number is neither merged nor deleted.
            var muestraPrincipal = muestrasAUnificar.First();
            muestrasAUnificar.ForEach((Muestra m) =>
                                          {
                                              if (m.NumeroMuestra != muestraPrincipal.NumeroMuestra)
                                              {
                                                  foreach (var r in muestraPrincipal.Resultados.Union(m.Resultados))
                                                  {
                                                      var resultado = new Resultado()
                                                      { Muestra = muestraPrincipal, Prueba = r.Prueba, ValorString = r.ValorString };
                                                      muestraPrincipal.Resultados.Add(resultado);
                                                  }
                                              }
                                          });

            // The deletes and the save share one transaction, so if either fails before the
            // commit, neither is committed.
            using (var t = session.BeginTransaction())
            {
                muestrasAUnificar.ForEach(m =>
                {
                    if (m.NumeroMuestra != muestraPrincipal.NumeroMuestra)
                    {
                        session.Delete(m);
                    }
                });
                session.Save(muestraPrincipal);
                t.Commit();
            }
            session.Flush();

            return muestraPrincipal;
        }

        /// <summary>
        /// Base class of every merge refusal, so callers can catch all of them with one handler.
        /// The protected constructor supports serialization.
        /// </summary>
        [Serializable]
        public class UnificarMuestrasException : Exception
        {
            public UnificarMuestrasException()
            {
            }
            public UnificarMuestrasException(string message) : base(message)
            {
            }
            public UnificarMuestrasException(string message, Exception innerException) : base(message, innerException)
            {
            }

            protected UnificarMuestrasException(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        [Serializable]
        public class DistintaEspecieException: UnificarMuestrasException
        {
            public DistintaEspecieException() : base("Las muestras seleccionadas no pertenecen a la misma especie")
            {}
        }
        
        [Serializable]
        public class DistintoClienteException : UnificarMuestrasException
        {
            public DistintoClienteException()
                : base("Las muestras seleccionadas no pertenencen al mismo cliente")
            {
            }
        }

        [Serializable]
        public class DistintoPacienteException : UnificarMuestrasException
        {
            public DistintoPacienteException()
                : base("Las muestras seleccionadas no pertenecen al mismo paciente")
            {
            }
        }

        /// <summary>
        /// The message lists the repeated test codes, separated by commas.
        /// </summary>
        [Serializable]
        public class ResultadosRepetidosException : UnificarMuestrasException
        {
            public ResultadosRepetidosException(string pruebas)
                : base(string.Format("Las muestras seleccionadas tienen pruebas repetidas: {0}", pruebas))
            {
            }
        }
    }
}
