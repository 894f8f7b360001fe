/*
 * Finds the default patient: the one named by the Global_Unknown resource whose species is the
 * not-specified species from the species repository.
 */
using NHibernate.Criterion;

namespace SelriVan.Model.Repositories {
	public class PacientesRepository : IPacientesRepository {
		private readonly NHibernate.ISession _session;
		private readonly IEspeciesRepository _reposEspecies;
		private readonly IClientesRepository _reposClientes;

		public PacientesRepository(IRALVetSessionFactory sessionFactory, IEspeciesRepository reposEspecies, IClientesRepository reposClientes) {
			_session = sessionFactory.Create();
			_reposEspecies = reposEspecies;
			_reposClientes = reposClientes;
		}

		public Paciente GetDefaultPatient(NHibernate.ISession session) {
			Paciente result = null;
			// The query runs in the given session, inside its transaction.
			using (var tx = session.BeginTransaction()) {
				// The species lookup runs in this same session, inside this transaction.
				// UniqueResult returns null when no patient matches and throws when several do.
				result = session.CreateCriteria<Paciente>()
							.Add(Restrictions.Eq("Nombre", SelriVan.Properties.Resources.Global_Unknown))
							.Add(Restrictions.Eq("Especie", _reposEspecies.GetUnknownEspecie(session)))
							.SetFirstResult(0)
							.UniqueResult<Paciente>();
				tx.Commit();
			}
			return result;
		}
	}
}
