/*
 * Checks that saving, changing and deleting patients through NHibernate sessions keeps the Lucene
 * patient index in step, and that InitIndex rebuilds it. Guardar commits a patient with a new
 * client, and Buscar then opens a fresh reader on the index folder and returns the matching
 * PacienteId values. Each assertion therefore sees whatever the preceding save, update or delete
 * committed to the index.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using SelriVan.Infrastructure;
using SelriVan.Model;
using Xunit;

namespace SelriVan.Tests
{
	/// <summary>
	/// The patient index as the listeners and InitIndex write it, read as the Home screen reads it:
	/// the folder of the setting IndexFolderName, the same fields, analyzer and trailing *.
	/// </summary>
	[Collection("Database")]
	public class SearchTests
	{
		private static List<long> Buscar(string texto)
		{
			// When the setting is absent this falls back to BootStrapper's default folder; the
			// patient documents sit in its Paciente subfolder.
			string carpeta = Path.Combine(PropertyService.Get<string>("IndexFolderName", BootStrapper.GetDefaultIndexFolder()), "Paciente");
			// A new reader on each call sees the index as last committed, so results reflect the
			// session work that just finished; the reader is closed before returning.
			using var reader = DirectoryReader.Open(FSDirectory.Open(carpeta));
			var searcher = new IndexSearcher(reader);
			// The query covers the patient name, the identification number, and the owner's name,
			// surnames, both phones and e-mail, so a hit in any of these fields returns the
			// patient.
			var parser = new MultiFieldQueryParser(LuceneVersion.LUCENE_48,
				new[] { "Nombre", "NumeroIdentificacion", "Cliente_Nombre", "Cliente_Apellidos", "Cliente_Telefono1", "Cliente_Telefono2", "Cliente_EMail" },
				new SimpleAnalyzer(LuceneVersion.LUCENE_48)) { AllowLeadingWildcard = true };
			// The appended * turns each term into a prefix match: "Zubi" becomes Zubi*, which the
			// parser lowercases to zubi* so that it matches the token zubiri. int.MaxValue returns
			// every hit, and Distinct keeps each PacienteId once if several documents carry it.
			return searcher.Search(parser.Parse(texto + "*"), int.MaxValue).ScoreDocs
				.Select(d => long.Parse(searcher.Doc(d.Doc).Get("PacienteId"))).Distinct().ToList();
		}

		private static Paciente Guardar(string nombre, string apellidos, string telefono, string email = null)
		{
			// The owner's first name is always Ana, so the tests tell patients apart by patient
			// name and owner surname.
			var paciente = new Paciente { Nombre = nombre, Cliente = new Cliente { Nombre = "Ana", Apellidos = apellidos, Telefono1 = telefono, EMail = email } };
			using (var session = BootStrapper.SessionFactory.OpenSession())
			using (var tx = session.BeginTransaction())
			{
				session.Save(paciente);
				tx.Commit();
			}
			return paciente;
		}

		[Fact]
		public void Guardar_ElPacienteSeEncuentraPorSuNombreYPorElApellidoTelefonoYCorreoDelCliente_YBorrarloLoQuita()
		{
			var paciente = Guardar("Bartolo", "Quiroga Zubiri", "91-755-4321", "ana.lopez@vet.test");

			// The query bartol matches Bartolo only because of the trailing wildcard.
			Assert.Equal(new[] { paciente.PacienteId }, Buscar("bartol"));
			Assert.Equal(new[] { paciente.PacienteId }, Buscar("Zubi"));
			Assert.Equal(new[] { paciente.PacienteId }, Buscar("91-755-4321"));
			Assert.Equal(new[] { paciente.PacienteId }, Buscar("ana.lopez@vet.test"));

			using (var session = BootStrapper.SessionFactory.OpenSession())
			using (var tx = session.BeginTransaction())
			{
				session.Delete(session.Get<Paciente>(paciente.PacienteId));
				tx.Commit();
			}
			// Deleting the patient must remove its document, so the same prefix then finds
			// nothing.
			Assert.Empty(Buscar("bartol"));
		}

		[Fact]
		public void CambiarElCliente_ReindexaSusPacientes()
		{
			var paciente = Guardar("Casimiro", "Olmedilla", "600111222");

			using (var session = BootStrapper.SessionFactory.OpenSession())
			using (var tx = session.BeginTransaction())
			{
				session.Get<Cliente>(paciente.Cliente.ClienteId).Apellidos = "Villalpando";
				tx.Commit();
			}

			// Editing only the Cliente must rewrite the documents of its patients: the new surname
			// is found and the old one no longer is.
			Assert.Equal(new[] { paciente.PacienteId }, Buscar("villalp"));
			Assert.Empty(Buscar("olmedil"));
		}

		[Fact]
		public void InitIndex_ReconstruyeElIndiceDesdeLaBaseDeDatos()
		{
			var cliente = new Cliente { Nombre = "Luis", Apellidos = "Fuensanta" };
			var paciente = new Paciente { Nombre = "Fulgencio", Cliente = cliente };
			using (var session = BootStrapper.SessionFactory.OpenStatelessSession())
			using (var tx = session.BeginTransaction())
			{
				session.Insert(cliente);
				session.Insert(paciente);
				tx.Commit();
			}
			// A stateless session inserts without touching the index, so the patient is not found
			// yet. The hits below can therefore come only from InitIndex rebuilding the index from
			// the database.
			Assert.Empty(Buscar("fulgen"));

			BootStrapper.InitIndex();

			Assert.Equal(new[] { paciente.PacienteId }, Buscar("fulgen"));
			Assert.Equal(new[] { paciente.PacienteId }, Buscar("fuensan"));
		}
	}
}
