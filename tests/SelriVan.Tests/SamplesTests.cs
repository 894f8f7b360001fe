/*
 * Tests the model against the fixture's database, relying on its species (PERRO, GATO) and
 * techniques (PROT, ALBU, GLOB, GLUC, UREA, CREZ). Guardar stores a new patient and sample in its
 * own transaction. Leer reloads a sample in another session and loads its lazy parts before that
 * session closes, so grading works afterwards. Values are compared as text formatted in the
 * current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NHibernate;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Repositories;
using SelriVan.Model.Services;
using Xunit;

namespace SelriVan.Tests
{
	[Collection("Database")]
	public class SamplesTests
	{
		/// <summary>Saves a sample of a new patient of that species with the given code=value results.</summary>
		static Muestra Guardar(string especie, DateTime fecha, params string[] resultados)
		{
			var m = new Muestra { NumeroMuestra = ResolveType.Of<IMuestrasRepository>().GetNextNumeroMuestra(), Fecha = fecha };
			using (var s = BootStrapper.SessionFactory.OpenSession())
			using (var t = s.BeginTransaction())
			{
				// Species are matched by exact name; an unknown name leaves the patient with none.
				m.Paciente = new Paciente { Nombre = "Rex", Especie = s.QueryOver<Especie>().Where(e => e.Nombre == especie).SingleOrDefault() };
				s.Save(m.Paciente);
				foreach (var r in resultados.Select(x => x.Split('=')))
					m.Resultados.Add(new Resultado { Muestra = m, Prueba = s.Get<Tecnica>(r[0]), ValorString = r[1].Length == 0 ? "" : decimal.Parse(r[1], CultureInfo.InvariantCulture).ToString() });
				// The patient is saved before the sample that refers to it.
				s.Save(m);
				t.Commit();
				return m;
			}
		}

		static Muestra Leer(string numero)
		{
			using (var s = BootStrapper.SessionFactory.OpenSession())
			{
				var m = s.QueryOver<Muestra>().Where(x => x.NumeroMuestra == numero).SingleOrDefault();
				// The session closes on return, so results, species and each test's reference
				// values must be loaded now.
				NHibernateUtil.Initialize(m.Resultados);
				NHibernateUtil.Initialize(m.Paciente.Especie);
				foreach (var r in m.Resultados)
					NHibernateUtil.Initialize(r.Prueba.ValoresReferencia);
				return m;
			}
		}

		static string Valor(Muestra m, string codigo)
		{
			return m.Resultados.Single(r => r.Prueba.Codigo == codigo).ValorString;
		}

		[Fact]
		public void CalculatedResultsComeFromTheirFormula()
		{
			// GLOB is filled by Recalcular; the expected values trace as PROT minus ALBU, 6.8 −
			// 3.1 = 3.7, and as ? once ALBU is empty.
			var m = Guardar("PERRO", DateTime.Now, "PROT=6.8", "ALBU=3.1", "GLOB=");
			m.Recalcular();
			Assert.Equal(3.7m.ToString("N1"), Valor(m, "GLOB"));
			m.Resultados.Single(r => r.Prueba.Codigo == "ALBU").ValorString = "";
			m.Recalcular();
			Assert.Equal("?", Valor(m, "GLOB"));
		}

		[Fact]
		public void ResultsAreGradedAgainstTheLimitsOfTheSpecies()
		{
			// For a dog, GLUC 200 is Warning against a limit value of 100, and UREA 30 is Normal.
			var m = Leer(Guardar("PERRO", DateTime.Now, "GLUC=200", "UREA=30").NumeroMuestra);
			var glu = m.ResultadosReport.Single(r => r.Prueba.Codigo == "GLUC");
			Assert.Equal(ResultadoStatus.Warning, glu.Estado);
			Assert.Equal(ResultadoStatus.Normal, m.ResultadosReport.Single(r => r.Prueba.Codigo == "UREA").Estado);
			Assert.Equal(100m, glu.LimitesGValor);
			Assert.Equal(glu.Prueba.GetLimitesTexto(m.Especie.EspecieId), glu.LimitesTexto);
			int gato = Leer(Guardar("GATO", DateTime.Now, "GLUC=130").NumeroMuestra).Especie.EspecieId;
			Assert.Equal(ResultadoStatus.Normal, glu.Prueba.GetResultadoStatus(130, gato));
			Assert.Equal(ResultadoStatus.Normal, glu.Prueba.GetResultadoStatus(-5));
		}

		[Fact]
		public void ValidationReportsTheBrokenConstraint()
		{
			var perfil = new Perfil { PerfilId = "", Nombre = "x" };
			// The indexer returns an error text for a property, or null; IsValid stays false while
			// PerfilId is empty, even though Nombre has no error.
			Assert.NotNull(perfil["PerfilId"]);
			Assert.False(perfil.IsValid);
			Assert.Null(perfil["Nombre"]);
			Assert.False(perfil.IsValid);
			// A minimum above the maximum fails AreLimitsOk; equal limits of 10 pass.
			var valor = new ValorReferencia { MinValor = 10, MaxValor = 5 };
			Assert.Equal("Los límites son incorrectos", valor["AreLimitsOk"]);
			valor.MaxValor = 10;
			Assert.Null(valor["AreLimitsOk"]);
		}

		[Fact]
		public void ResultsWhoseTestIsNotSetYetGoInASet()
		{
			// Two results without a test compare equal, so the set keeps one.
			Assert.Single(new HashSet<Resultado> { new Resultado(), new Resultado() });
		}

		[Fact]
		public void AnalyzerResultsLandInTheSample()
		{
			string numero = ResolveType.Of<IMuestrasRepository>().GetNextNumeroMuestra();
			// The number is not yet stored. GLOB has no result and is calculated, 7.2 − 3.2 = 4.0,
			// and NOEXISTE names no technique, so three results remain.
			var trabajos = new List<Trabajo>
			{
				new Trabajo { Muestra = numero, TecnicaId = "PROT", Resultado = "7.2", Estado = " ESPECIE: <gato>" },
				new Trabajo { Muestra = numero, TecnicaId = "ALBU", Resultado = "3.2", Estado = "" },
				new Trabajo { Muestra = numero, TecnicaId = "GLOB", Resultado = "", Estado = "" },
				new Trabajo { Muestra = numero, TecnicaId = "NOEXISTE", Resultado = "1", Estado = "" },
			};
			ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(trabajos);
			var m = Leer(numero);
			Assert.Equal(7.2m.ToString("N1"), Valor(m, "PROT"));
			Assert.Equal(4.0m.ToString("N1"), Valor(m, "GLOB"));
			Assert.Equal(3, m.Resultados.Count);
			// The lower-case <gato> in Estado matched the GATO species.
			Assert.Equal("GATO", m.Especie.Nombre);

			// A job with no sample number is skipped.
			ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(new List<Trabajo> { new Trabajo { Muestra = null, TecnicaId = "GLUC", Resultado = "1", Estado = "" }, new Trabajo { Muestra = numero, TecnicaId = "PROT", Resultado = "7.6", Estado = "" } });
			m = Leer(numero);
			// Only PROT changes, to 7.6, so GLOB is recalculated with the stored ALBU: 7.6 − 3.2 =
			// 4.4.
			Assert.Equal(4.4m.ToString("N1"), Valor(m, "GLOB"));
		}

		[Fact]
		public void APatientNamedByTheAnalyzerWithoutSpeciesGetsTheUnspecifiedOne()
		{
			string numero = ResolveType.Of<IMuestrasRepository>().GetNextNumeroMuestra();
			ResolveType.Of<IListaTrabajoAMuestrasService>().Transferir(new List<Trabajo> { new Trabajo { Muestra = numero, TecnicaId = "GLUC", Resultado = "90", Estado = " PACIENTE: <Toby>" } });
			var m = Leer(numero);
			Assert.Equal("Toby", m.Paciente.Nombre);
			Assert.Equal(Properties.Resources.Global_NotSpecified, m.Especie.Nombre);
			Assert.Single(m.ResultadosReport);
		}

		[Fact]
		public void MergingJoinsTheResultsIntoTheFirstSampleOrSaysWhyNot()
		{
			// gato differs in species and repetida repeats GLUC; b and repetida are then moved to
			// a's patient, which gets a client.
			var a = Guardar("PERRO", DateTime.Now, "GLUC=90");
			var b = Guardar("PERRO", DateTime.Now, "UREA=30");
			var gato = Guardar("GATO", DateTime.Now, "CREZ=1");
			var repetida = Guardar("PERRO", DateTime.Now, "GLUC=91");
			using (var s = BootStrapper.SessionFactory.OpenSession())
			using (var t = s.BeginTransaction())
			{
				s.Get<Muestra>(b.MuestraId).Paciente = s.Get<Paciente>(a.Paciente.PacienteId);
				s.Get<Muestra>(repetida.MuestraId).Paciente = s.Get<Paciente>(a.Paciente.PacienteId);
				s.Get<Paciente>(a.Paciente.PacienteId).Cliente = new Cliente { Nombre = "Eva", Apellidos = "Sanz" };
				t.Commit();
			}
			using (var s = BootStrapper.SessionFactory.OpenSession())
			{
				var servicio = new UnificarMuestrasService(s);
				// Both refusals throw before the real merge, which keeps the first sample in the
				// list.
				Assert.Throws<UnificarMuestrasService.DistintaEspecieException>(() => servicio.Unificar(new List<Muestra> { a, gato }));
				Assert.Throws<UnificarMuestrasService.ResultadosRepetidosException>(() => servicio.Unificar(new List<Muestra> { a, repetida }));
				// Resultados evicts a sample's patient, with its client, when it reads the sample again.
				s.Evict(s.Get<Muestra>(a.MuestraId).Paciente);
				var unida = servicio.Unificar(new List<Muestra> { a, b });
				Assert.Equal(a.MuestraId, unida.MuestraId);
			}
			var leida = Leer(a.NumeroMuestra);
			// a now holds its own GLUC and b's UREA, and b is gone.
			Assert.Equal(new[] { "GLUC", "UREA" }, leida.Resultados.Select(r => r.Prueba.Codigo).OrderBy(c => c));
			using (var s = BootStrapper.SessionFactory.OpenSession())
				Assert.Null(s.Get<Muestra>(b.MuestraId));
		}

		[Fact]
		public void MergingSamplesOfDifferentClientsIsRefused()
		{
			// Only b's patient gets a client, so the samples differ in client and the merge is
			// refused.
			var a = Guardar("PERRO", DateTime.Now, "GLUC=90");
			var b = Guardar("PERRO", DateTime.Now, "UREA=30");
			using (var s = BootStrapper.SessionFactory.OpenSession())
			using (var t = s.BeginTransaction())
			{
				s.Get<Paciente>(b.Paciente.PacienteId).Cliente = new Cliente { Nombre = "Ana", Apellidos = "Ruiz" };
				t.Commit();
			}
			using (var s = BootStrapper.SessionFactory.OpenSession())
				Assert.Throws<UnificarMuestrasService.DistintoClienteException>(() => new UnificarMuestrasService(s).Unificar(new List<Muestra> { a, b }));
		}

		[Fact]
		public void CorrectionFactorCountsWithoutChangingAndAppliesValueTimesAPlusB()
		{
			// From and To are both the day's date, so only m is counted; the next-day and
			// three-days-later samples fall outside. Counting changes no value.
			var dia = new DateTime(2020, 3, 4, 10, 0, 0);
			var m = Guardar("PERRO", dia, "CREZ=1.25");
			var otra = Guardar("PERRO", dia.AddDays(3), "CREZ=2");
			var manana = Guardar("PERRO", dia.Date.AddDays(1), "CREZ=2");
			var factor = new Factor { Test = Leer(m.NumeroMuestra).Resultados.Single(r => r.Prueba.Codigo == "CREZ").Prueba, From = dia.Date, To = dia.Date, A = 20, B = -0.5m };
			Assert.Equal(string.Format(Properties.Resources.CorrectionFactor_AffectedResults, 1), factor.ResultsAffectedCount);
			Assert.Equal(1.25m.ToString("N2"), Valor(Leer(m.NumeroMuestra), "CREZ"));

			// A is a percentage: 1.25 × (1 + 20/100) − 0.5 = 1.00, and samples outside the range
			// keep 2.
			factor.Apply();

			Assert.Equal(1m.ToString("N2"), Valor(Leer(m.NumeroMuestra), "CREZ"));
			Assert.Equal(2m.ToString("N2"), Valor(Leer(otra.NumeroMuestra), "CREZ"));
			Assert.Equal(2m.ToString("N2"), Valor(Leer(manana.NumeroMuestra), "CREZ"));
			Assert.Equal(string.Format(Properties.Resources.CorrectionFactor_Formula, 1 + 20m / 100, -0.5m), factor.FormulaText);

			// A later use starts from the values stored since, not from those it saw before.
			using (var s = BootStrapper.SessionFactory.OpenSession())
			using (var t = s.BeginTransaction())
			{
				s.Get<Muestra>(m.MuestraId).Resultados.Single().ValorString = 5m.ToString("N2");
				t.Commit();
			}
			// With A = 0 and B = 1, the stored 5 becomes 5 × 1 + 1 = 6.
			new Factor { Test = factor.Test, From = dia.Date, To = dia.Date, A = 0, B = 1 }.Apply();
			Assert.Equal(6m.ToString("N2"), Valor(Leer(m.NumeroMuestra), "CREZ"));
		}
	}
}
