/*
 * Loads a profile by key in a session the caller supplies, wrapping the lookup in a committed
 * transaction.
 */
using NHibernate.Linq;
using NHibernate;

namespace SelriVan.Model.Repositories {
	public class PerfilesRepository : IPerfilesRepository {
		private readonly ISession _session;

		public PerfilesRepository(IRALVetSessionFactory sessionFactory) {
			_session = sessionFactory.Create();
		}

		public Perfil Get(NHibernate.ISession session, string codigo) {
			Perfil result = null;
			using (var tx = session.BeginTransaction()) {
				// Get returns null when no profile has this key.
				result = session.Get<Perfil>(codigo);
				tx.Commit();
			}
			return result;
		}

		public void Dispose() {
			_session.Dispose();
		}
	}
}
