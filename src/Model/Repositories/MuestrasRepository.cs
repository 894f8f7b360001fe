/*
 * Builds new samples and checks sample numbers. The regular session is handed to the patients
 * repository to fetch the default patient. The number checks use a stateless session, which
 * bypasses the session cache. GetDefaultMuestra fills in the current time, the next number and the
 * default patient, but it does not save the sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;
using SelriVan.Infrastructure;

namespace SelriVan.Model.Repositories {
	public class MuestrasRepository : IMuestrasRepository {
		private readonly ISession _session;
		private readonly IStatelessSession _statelessSession;
		private readonly IRALVetSessionFactory _sessionFactory;
		private readonly IPacientesRepository _reposPacientes;

		public MuestrasRepository(IRALVetSessionFactory sessionFactory, IPacientesRepository reposPacientes) {
			_sessionFactory = sessionFactory;
			_session = sessionFactory.Create();
			_statelessSession = sessionFactory.CreateStatelessSession();
			_reposPacientes = reposPacientes;
		}

		public Muestra GetDefaultMuestra() {
			Muestra m = new Muestra();
			Paciente p = _reposPacientes.GetDefaultPatient(_session);
			m.Fecha = DateTime.Now;
			m.NumeroMuestra = GetNextNumeroMuestra();
			m.Paciente = p;
			return m;
		}

		/// <summary>
		/// Returns true when a sample with a different id already has this number. Passing the
		/// edited sample's own id lets it keep its current number.
		/// </summary>
		public bool ExisteNumeroMuestra(string numeroMuestra, long idToExclude) {
			using (var tx = _statelessSession.BeginTransaction()) {
				var list = _statelessSession.CreateCriteria<Muestra>()
							.Add(Restrictions.Eq("NumeroMuestra", numeroMuestra))
							.Add(Restrictions.Not(Restrictions.IdEq(idToExclude)))
							.List<Muestra>();
				return list.Count > 0;
			}
		}

		public string GetNextNumeroMuestra() {
			long max = 0;
			using (var tx = _statelessSession.BeginTransaction()) {
				max = _statelessSession.CreateCriteria(typeof(Muestra))
					.SetProjection(Projections.Max("NumeroMuestraNumeric"))
					.UniqueResult<long>();
				tx.Commit();
			}
			// Example: a highest numeric number of 41 with length 6 gives 42, padded to "000042".
			// A number longer than the padding is not cut.
			max++;
			// 6 is passed as the default length for the setting.
			int padding = PropertyService.Get<int>(PropertyService.NumeroMuestraLength, 6);
			return max.ToString().PadLeft(padding, '0');
		}
	}
}
