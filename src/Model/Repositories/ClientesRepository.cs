/*
 * Finds the placeholder client, the one whose name equals the localized Global_Unknown resource,
 * by querying in a session the caller supplies. Dispose closes the session this repository creates
 * itself.
 */
using System.Linq;
using NHibernate;
using NHibernate.Criterion;

namespace SelriVan.Model.Repositories {
	public class ClientesRepository : IClientesRepository {
		private readonly ISession _session;

		public ClientesRepository(IRALVetSessionFactory sessionFactory) {
			_session = sessionFactory.Create();
		}

		/// <summary>
		/// SingleOrDefault returns null when no client has that name and throws when more than one
		/// does.
		/// </summary>
		public Cliente GetNotDefinedClient(NHibernate.ISession session) {
			Cliente result = null;
			using (var tx = session.BeginTransaction()) {
				result = session.QueryOver<Cliente>().Where(x => x.Nombre == SelriVan.Properties.Resources.Global_Unknown).SingleOrDefault();
				tx.Commit();
			}
			return result;
		}

		public void Dispose() {
			_session.Dispose();
		}
	}
}
