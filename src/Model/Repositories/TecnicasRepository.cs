/*
 * Loads tests by code in a session the caller supplies, and lists the distinct group names through
 * the repository's own session.
 */
using System.Collections.Generic;
using System.Linq;
using NHibernate;

namespace SelriVan.Model.Repositories {
	public class TecnicasRepository : ITecnicasRepository {
		private readonly ISession _session;

		public TecnicasRepository(IRALVetSessionFactory sessionFactory) {
			_session = sessionFactory.Create();
		}

		public Tecnica Get(NHibernate.ISession session, string codigo) {
			Tecnica result = null;
			using (var tx = session.BeginTransaction()) {
				result = session.Get<Tecnica>(codigo);
				tx.Commit();
			}
			return result;
		}

		public List<string> Groups() {
			// The distinct projection returns each Grupo value once; a test with no group adds a
			// null entry.
			var query = _session.QueryOver<Tecnica>().Select(NHibernate.Criterion.Projections.Distinct(NHibernate.Criterion.Projections.Property<Tecnica>(x => x.Grupo)));
			return query.List<string>().ToList<string>();
		}

		public void Dispose() {
			_session.Dispose();
		}
	}
}
