/*
 * Deletes species and finds the not-specified species. Deletion runs in the repository's own
 * session. The lookup runs in a session the caller passes in and caches its result in a static
 * field shared by every instance.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using NHibernate.Criterion;

namespace SelriVan.Model.Repositories {
	public class EspeciesRepository : IEspeciesRepository {
		private readonly ISession _session;
		private readonly IRALVetSessionFactory _sessionFactory;
		/// <summary>
		/// After the first successful lookup this is kept for the life of the process. A null
		/// result is not kept, so the query runs again on the next call.
		/// </summary>
		private static Especie unknownEspecie;

		public EspeciesRepository(IRALVetSessionFactory sessionFactory) {
			_sessionFactory = sessionFactory;
			_session = sessionFactory.Create();
		}

		public bool DeleteEspecie(Especie especie)
		{
			using (var tx = this._session.BeginTransaction()) {
				var count = _session.Query<ValorReferencia>().Where(c => c.Especie == especie).Count();
				// When any reference value still points at this species, nothing is deleted and
				// false is returned; the transaction is disposed without a commit.
				if (count > 0 ) {
					return false;
				}
				_session.Delete(especie);
				tx.Commit();
				return true;
			}
		}

		public Especie GetUnknownEspecie(NHibernate.ISession session) {
			if (unknownEspecie == null) {
				unknownEspecie = session.CreateCriteria<Especie>()
							.Add(Restrictions.Eq("Nombre", SelriVan.Properties.Resources.Global_NotSpecified))
							.UniqueResult<Especie>();
			}
			return unknownEspecie;
		}

		public void Dispose() {
			_session.Dispose();
		}
	}
}
