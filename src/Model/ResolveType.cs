using Castle.MicroKernel.Registration;
using Castle.Windsor;
using SelriVan.Infrastructure;
using SelriVan.Model.Repositories;
using SelriVan.Model.Services;

namespace SelriVan.Model
{
	/// <summary>
	/// Static Windsor container; Initialize must run once before any Of call.
	/// </summary>
	public class ResolveType
	{
		protected static IWindsorContainer IoC;

		public static void Initialize()
		{
			// Initialize the IoC
			IoC = new WindsorContainer();
			// Each interface maps to one implementation under Windsor's default lifestyle, but for the
			// species repository, whose users dispose it, and the correction-factor service, whose
			// session would otherwise keep the values of its first use: each of their users gets its own.
			IoC.Register(Component.For<IEspeciesRepository>().ImplementedBy<EspeciesRepository>().LifestyleTransient());
			IoC.Register(Component.For<IInstrumentosRepository>().ImplementedBy<InstrumentosRepository>());
			IoC.Register(Component.For<IRALVetSessionFactory>().ImplementedBy<BootStrapper>());
			IoC.Register(Component.For<IClientesRepository>().ImplementedBy<ClientesRepository>());
			IoC.Register(Component.For<IMuestrasRepository>().ImplementedBy<MuestrasRepository>());
			IoC.Register(Component.For<IPacientesRepository>().ImplementedBy<PacientesRepository>());
			IoC.Register(Component.For<ITecnicasRepository>().ImplementedBy<TecnicasRepository>());
			IoC.Register(Component.For<IPerfilesRepository>().ImplementedBy<PerfilesRepository>());
			IoC.Register(Component.For<IListaTrabajoAMuestrasService>().ImplementedBy<ListaTrabajoAMuestrasService>());
			IoC.Register(Component.For<IReportsService>().ImplementedBy<ReportsService>());
			IoC.Register(Component.For<IPopulateInitialDataService>().ImplementedBy<PopulateInitialDataService>());
			IoC.Register(Component.For<IFactorCorreccionService>().ImplementedBy<FactorCorreccionService>().LifestyleTransient());
		}

		public static T Of<T>()
		{
			// Throws when the type was not registered above.
			return IoC.Resolve<T>();
		}

		public static object Of(System.Type type)
		{
			return IoC.Resolve(type);
		}
	}
}
