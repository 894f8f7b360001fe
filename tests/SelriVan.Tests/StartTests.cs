/*
 * Tests the application start against the shared database fixture: the first start creates the
 * database file and the configuration file and seeds lookup data, and a second start changes no
 * counts. It also checks that settings round-trip numbers whatever the culture and that a licence
 * not signed for this machine is refused. The remaining tests check that the sample, technique,
 * profile and species repositories number and find seeded rows, and that a species still in use
 * cannot be deleted.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NHibernate;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Repositories;
using SelriVan.Model.Services;
using Xunit;

namespace SelriVan.Tests
{
	/// <summary>
	/// This class shares the Database collection with the search tests, so xUnit runs them one at a
	/// time rather than in parallel.
	/// </summary>
	[Collection("Database")]
	public class StartTests
	{
		/// <summary>
		/// Returns the number of rows in T's table through a QueryOver RowCount.
		/// </summary>
		static long Count<T>(ISession s) where T : class
		{
			return s.QueryOver<T>().RowCount();
		}

		[Fact]
		public void FirstStartCreatesAndSeedsTheDatabaseAndSecondStartKeepsIt()
		{
			Assert.True(File.Exists(Path.Combine(DatabaseFixture.Home, "Documents", "SelriVan", "selrivan.db")));
			Assert.True(File.Exists(Path.Combine(BootStrapper.GetConfigFolder(), "SelriVan.xml")));
			long[] before;
			using (var s = BootStrapper.SessionFactory.OpenSession())
			{
				before = new[] { Count<Especie>(s), Count<Tecnica>(s), Count<Perfil>(s), Count<ValorReferencia>(s), Count<Report>(s), Count<Paciente>(s) };
				Assert.Contains(s.QueryOver<Especie>().List(), e => e.Nombre == "PERRO");
				Assert.Equal("[PROT]-[ALBU]", s.Get<Tecnica>("GLOB").Formula);
				Assert.Equal(4, s.Get<Perfil>("HEP").Tecnicas.Count);
				Assert.NotNull(s.Get<Settings>(1));
			}
			// The seeded counts, in order, are 4 species, 9 techniques, 3 profiles, 18 reference
			// values and 3 reports. Patients are left out because tests in this collection add
			// them; the patient count is only compared across the restart below.
			Assert.Equal(new long[] { 4, 9, 3, 18, 3 }, before.Take(5).ToArray());
			Assert.False(Licenser.IsLicensed());

			// Running the start a second time must neither reseed the lookup data nor add a second
			// Settings row.
			DatabaseFixture.Start();

			using (var s = BootStrapper.SessionFactory.OpenSession())
			{
				Assert.Equal(before, new[] { Count<Especie>(s), Count<Tecnica>(s), Count<Perfil>(s), Count<ValorReferencia>(s), Count<Report>(s), Count<Paciente>(s) });
				Assert.Equal(1, s.QueryOver<Settings>().RowCount());
			}
		}

		[Fact]
		public void SettingsKeepNumbersWhateverTheCulture()
		{
			// Under es-ES the value 1.5 is written as 1,5, so saving under this culture tests
			// whether the stored text depends on the culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
			PropertyService.Set("Prueba.Double", 1.5);
			PropertyService.Save();
			// Load discards the in-memory 2.5 and rereads the saved 1.5.
			PropertyService.Set("Prueba.Double", 2.5);
			PropertyService.Load();
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			Assert.Equal(1.5, PropertyService.Get("Prueba.Double", 0.0));
			// Read under en-US, the raw text is 1.5 with a dot even though it was written under
			// es-ES.
			Assert.Equal("1.5", PropertyService.Get("Prueba.Double"));
			// A key that is absent returns the supplied default.
			Assert.Equal(7, PropertyService.Get("NoExiste", 7));
		}

		[Fact]
		public void ALicenceThatIsNotSignedForThisMachineIsRefused()
		{
			// The activation code is five groups of four uppercase hexadecimal digits joined by
			// hyphens.
			Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){4}$", Licenser.GetActivationCode());
			// A 256-byte licence that is not signed for this machine must leave the program
			// unlicensed.
			Licenser.SetNewLicense(new byte[256]);
			Assert.False(Licenser.IsLicensed());
		}

		[Fact]
		public void RepositoriesNumberSamplesAndFindTheSeededRows()
		{
			var muestras = ResolveType.Of<IMuestrasRepository>();
			string siguiente = muestras.GetNextNumeroMuestra();
			// Without the setting, the sample number is 6 characters long.
			Assert.Equal(PropertyService.Get("NumeroMuestraLength", 6), siguiente.Length);
			Muestra m = muestras.GetDefaultMuestra();
			Assert.Equal(siguiente, m.NumeroMuestra);
			Assert.Equal(Properties.Resources.Global_Unknown, m.Paciente.Nombre);
			Assert.Equal(Properties.Resources.Global_NotSpecified, m.Paciente.Especie.Nombre);
			// The second argument is a sample id to leave out of the check; 0 leaves out none, so
			// before saving the number is still free.
			Assert.False(muestras.ExisteNumeroMuestra(siguiente, 0));
			using (var s = BootStrapper.SessionFactory.OpenSession())
			using (var t = s.BeginTransaction())
			{
				// Before the sample is saved, its default patient is replaced by the same row
				// loaded in this session.
				m.Paciente = s.Get<Paciente>(m.Paciente.PacienteId);
				s.Save(m);
				t.Commit();
			}
			Assert.True(muestras.ExisteNumeroMuestra(siguiente, 0));
			// When the saved sample's own id is excluded, its number no longer counts as taken, as
			// happens when that sample is edited.
			Assert.False(muestras.ExisteNumeroMuestra(siguiente, m.MuestraId));
			// The next number follows the one just saved: if siguiente parses to 41, the next
			// number parses to 42.
			Assert.Equal(long.Parse(siguiente) + 1, long.Parse(muestras.GetNextNumeroMuestra()));

			using (var s = BootStrapper.SessionFactory.OpenSession())
			{
				Assert.Equal("Glucosa", ResolveType.Of<ITecnicasRepository>().Get(s, "GLUC").Nombre);
				Assert.Equal("Hemograma", ResolveType.Of<IPerfilesRepository>().Get(s, "HEM").Nombre);
				Assert.Equal(Properties.Resources.Global_NotSpecified, ResolveType.Of<IEspeciesRepository>().GetUnknownEspecie(s).Nombre);
			}
			Assert.Contains("Hematología", ResolveType.Of<ITecnicasRepository>().Groups());
		}

		[Fact]
		public void ASpeciesIsDeletedOnlyWhenNoReferenceValueUsesIt()
		{
			// The species screen disposes its repository when it is left; the next one still works.
			ResolveType.Of<IEspeciesRepository>().Dispose();
			var repos = ResolveType.Of<IEspeciesRepository>();
			var nueva = new Especie { Nombre = "HURON" };
			Especie perro;
			using (var s = BootStrapper.SessionFactory.OpenSession())
			using (var t = s.BeginTransaction())
			{
				s.Save(nueva);
				t.Commit();
				perro = s.QueryOver<Especie>().Where(e => e.Nombre == "PERRO").SingleOrDefault();
			}
			// The seeded PERRO species is used by reference values, so its deletion is refused;
			// the new HURON species has none and is deleted.
			Assert.False(repos.DeleteEspecie(perro));
			Assert.True(repos.DeleteEspecie(nueva));
		}
	}
}
