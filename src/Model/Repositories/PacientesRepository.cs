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
			// The transaction is on the given session while the query runs on this repository's
			// own session.
			using (var tx = session.BeginTransaction()) {
				result = _session.CreateCriteria<Paciente>()
							.Add(Restrictions.Eq("Nombre", SelriVan.Properties.Resources.Global_Unknown))
							.Add(Restrictions.Eq("Especie", _reposEspecies.GetUnknownEspecie(_session)))
							.SetFirstResult(0)
							.UniqueResult<Paciente>();
				tx.Commit();
			}
			return result;
		}
	}
}
