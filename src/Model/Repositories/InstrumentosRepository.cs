/*
 * Saves and loads instruments. Each call opens and disposes its own session and transaction rather
 * than holding one.
 */
using NHibernate;
using System.Linq;
using NHibernate.Linq;
using System.Windows;

namespace SelriVan.Model.Repositories {
	public class InstrumentosRepository : IInstrumentosRepository {
		private readonly IRALVetSessionFactory sessionFactory;

		public InstrumentosRepository(IRALVetSessionFactory sessionFactory) {
			this.sessionFactory = sessionFactory;
		}

		public void Install(Instrumento instrumento) {
			using (var session = sessionFactory.Create())
			using (var tx = session.BeginTransaction()) {
				session.Save(instrumento);
				tx.Commit();
			}
		}

		public Instrumento GetInstrumentoFromModel(int modelId) {
			using (var session = sessionFactory.Create())
			using (var tx = session.BeginTransaction()) {
				// Pruebas is fetched eagerly so the collection can be read after the session
				// closes; null is returned when no instrument has this model id.
				Instrumento instrumento = session.QueryOver<Instrumento>().Fetch(x => x.Pruebas).Eager.Where(x => x.ModeloId == modelId).SingleOrDefault();
				tx.Commit();
				return instrumento;
			}
		}
	}
}
