/*
 * Integration tests that install and activate analyzer drivers against the test database, play the
 * analyzer's side over a loopback TCP connection or a pseudo-terminal, and then poll the stored
 * samples until the results appear. Activar prepares the instrument row and its test mapping, and
 * returns the program's test codes in the same order as the analyzer codes, so the assertions
 * index them by position. Resultados polls the database. Pty queues every byte the program writes
 * on a background thread, so Leer, LeerTrama and the session helpers read the program's replies in
 * order, each waiting at most 20 s. Tests on a pseudo-terminal call AstmFSM_Factory.Reset in
 * finally, and driver tests call DesactivarComunicacion, so a later test can open the same link
 * again; xUnit runs the tests of the "Database" collection one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using SelriVan.Comm;
using SelriVan.Comm.AstmImplementation;
using SelriVan.Comm.Dirui;
using SelriVan.Comm.Dravotra;
using SelriVan.Comm.Humastar;
using SelriVan.Comm.Metrolab;
using SelriVan.Comm.NihonKohden;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Repositories;
using Xunit;

namespace SelriVan.Tests
{
	/// <summary>
	/// Each driver is installed, enabled and activated as CommService does; the test then acts as
	/// the analyzer on 127.0.0.1 or on a pseudo-terminal and reads the stored samples back.
	/// </summary>
	[Collection("Database")]
	public class CommTests
	{
		/// <summary>
		/// STX, ETX, EOT, ENQ and ACK are the ASTM E1381 link characters; VT and FS CR wrap each
		/// HL7 message on TCP.
		/// </summary>
		const char STX = '\x02', ETX = '\x03', EOT = '\x04', ENQ = '\x05', ACK = '\x06', VT = '\x0B', FS = '\x1C', CR = '\r';

		[Fact]
		public void Astm_Cs240_GuardaLosResultadosDeCadaSesionSinReenviarLosAnteriores()
		{
			using (var pty = new Pty())
			{
				// codigos[0] is the program test mapped to GLU and codigos[1] the one mapped to
				// UREA; TCP port 0 and the pty path make the driver use the serial link.
				var codigos = Activar(new Cs240(), 0, pty.Path, "GLU", "UREA");
				try
				{
					// The UREA result carries *** instead of a number, and the assertion below
					// expects no result stored for it.
					pty.Sesion(@"H|\^&", "P|1", "O|1|7001^1||^^^GLU", "R|1|^^^GLU|5.6|mmol/L", "R|2|^^^UREA|***", "L|1|N");
					// The order sends 7001, but the sample is looked up as 007001: the stored
					// number is expected to be zero-padded to six digits, as in every test below.
					var resultados = Resultados("007001", 1);
					Assert.Equal(5.6m, resultados[codigos[0]]);
					Assert.False(resultados.ContainsKey(codigos[1]));

					// Edited in the program after the first session: a later session must leave it alone.
					CambiarResultado("007001", codigos[0], "77");
					pty.Sesion(@"H|\^&", "P|1", "O|1|7002||^^^UREA", "R|1|^^^UREA|30", "L|1|N");
					Assert.Equal(30m, Resultados("007002", 1)[codigos[1]]);
					Assert.Equal(77m, Resultados("007001", 1)[codigos[0]]);
				}
				finally
				{
					AstmFSM_Factory.Reset();
				}
			}
		}

		[Fact]
		public void Astm_Metrolab_RecibirPideLosResultadosDelRangoDeFechas()
		{
			using (var pty = new Pty())
			{
				var metrolab = new Metrolab();
				Activar(metrolab, 0, pty.Path);
				try
				{
					metrolab.Recibir(new DateTime(2024, 1, 5, 10, 30, 0), new DateTime(2024, 1, 6, 23, 59, 0));
					Assert.Equal(ENQ, pty.Leer());
					var tramas = new List<string>();
					// Each ACK lets the program send its next frame (header, query, terminator);
					// the fourth ACK, after the terminator, is answered with EOT.
					for (int i = 0; i < 3; i++)
					{
						pty.Escribir(ACK.ToString());
						tramas.Add(pty.LeerTrama());
					}
					pty.Escribir(ACK.ToString());
					Assert.Equal(EOT, pty.Leer());

					foreach (var trama in tramas)
					{
						// The body runs from the frame number after STX through ETX; the last four
						// characters are the two checksum hex digits and CR LF.
						var cuerpo = trama.Substring(1, trama.Length - 5);
						Assert.Equal(Checksum(cuerpo) + "\r\n", trama.Substring(trama.Length - 4));
					}
					Assert.StartsWith("\x02" + @"1H|\^&|||Software version 1.0|", tramas[0]);
					// The start is sent from the start of its day (10:30 becomes 000000), while
					// the end keeps its time, 235900.
					Assert.StartsWith("\x02" + "2Q|1|ALL||ALL||20240105000000|20240106235900|", tramas[1]);
					Assert.StartsWith("\x02" + "3L|1|c\r\x03", tramas[2]);
				}
				finally
				{
					AstmFSM_Factory.Reset();
				}
			}
		}

		[Fact]
		public void Hl7_Chemray120_GuardaLosObxYContestaConAck()
		{
			int puerto = PuertoLibre();
			var driver = new Chemray120();
			var codigos = Activar(driver, puerto, null, "GLU", "UREA");
			try
			{
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					// The control id 42 in MSH must come back in the MSA of the acknowledgement,
					// and the 7101 in OBR names the sample.
					Enviar(analizador, VT + "MSH|^~\\&|X||||20240105||ORU^R01|42|P|2.3.1\rPID|1||\rOBR|1||7101\rOBX|1|NM||GLU|5.6\rOBX|2|NM||UREA|30\r" + FS + CR);
					var ack = Recibir(analizador);
					Assert.StartsWith(VT + "MSH|", ack);
					Assert.Contains("MSA|AA|42", ack);
					Assert.EndsWith(FS.ToString() + CR, ack);
				}
				var resultados = Resultados("007101", 2);
				Assert.Equal(5.6m, resultados[codigos[0]]);
				Assert.Equal(30m, resultados[codigos[1]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void StxEtx_Ms4s_GuardaResultadosEspecieYPaciente()
		{
			string especie;
			using (var session = BootStrapper.SessionFactory.OpenSession())
			{
				// Takes the first stored species whose name is already upper case and is neither
				// the not-specified nor the unknown placeholder; the name is sent in the message
				// and compared with the patient's species afterwards.
				especie = session.QueryOver<Especie>().List().Select(e => e.Nombre)
					.First(n => n == n.ToUpper() && n != Properties.Resources.Global_NotSpecified && n != Properties.Resources.Global_Unknown);
			}
			int puerto = PuertoLibre();
			var driver = new Ms4s();
			var codigos = Activar(driver, puerto, null, "WBC", "RBC");
			try
			{
				// Entries by position: 3 is the species, 9 the sample number, 10 the patient name,
				// and then one result per entry, whose value is the number between spaces (12.30
				// is read as 12.3).
				var lineas = new[] { "0012", "", "1", especie, "", "", "", "", "", "7201", "REX", "", "WBC.  12.30  x", "RBC.   6.10  x" };
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					Enviar(analizador, STX + string.Join(CR, lineas) + ETX);
				}
				var resultados = Resultados("007201", 2);
				Assert.Equal(12.3m, resultados[codigos[0]]);
				Assert.Equal(6.1m, resultados[codigos[1]]);
				using (var session = BootStrapper.SessionFactory.OpenSession())
				{
					var muestra = session.QueryOver<Muestra>().Where(m => m.NumeroMuestra == "007201").SingleOrDefault();
					Assert.Equal("REX", muestra.Paciente.Nombre);
					Assert.Equal(especie, muestra.Paciente.Especie.Nombre);
				}
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Eot_MScan2_JuntaLosTrozosHastaElEot()
		{
			int puerto = PuertoLibre();
			var driver = new MScan2();
			var codigos = Activar(driver, puerto, null, "GLU");
			try
			{
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					Enviar(analizador, "MSCAN\rA\rB\rC\rID;7301\rD\rE\r");
					// The pause lets the first part arrive on its own, so the result is stored
					// only if the driver joins the parts until EOT.
					Thread.Sleep(300);
					// The separator of 30 '=' precedes the results; the value is the fourth
					// ;-separated field, 98.
					Enviar(analizador, new string('=', 30) + "\rGLU;x;x;98\r" + EOT);
				}
				Assert.Equal(98m, Resultados("007301", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Humastar_GuardaCadaRegistro()
		{
			int puerto = PuertoLibre();
			var driver = new HumastarH150();
			var codigos = Activar(driver, puerto, null, "GLU");
			try
			{
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					// Split on '|', field 0 holds R and the sample, field 8 the test code and
					// field 10 the value.
					Enviar(analizador, "R 7401|a|b|c|d|e|f|g|GLU|x|5.4|" + CR);
				}
				Assert.Equal(5.4m, Resultados("007401", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Mek6450_DescartaUnMensajeCortoYGuardaElSiguientePorPosicion()
		{
			int puerto = PuertoLibre();
			var driver = new MEK6450();
			var codigos = Activar(driver, puerto, null, "WBC", "RBC");
			// After installation, the instrument row for model 10 must have its serial parity
			// stored as Even.
			var instrumento = ResolveType.Of<IInstrumentosRepository>().GetInstrumentoFromModel(10);
			Assert.Equal((int)Parity.Even, instrumento.Paridad);
			try
			{
				// The 20 parameters in the order the message gives them; each value is placed by
				// position, not by name.
				var orden = new[] { "WBC", "LY%", "MO%", "EO%", "GR%", "LY", "MO", "EO", "GR", "RBC", "HGB", "HCT", "MCV", "MCH", "MCHC", "RDW", "PLT", "PCT", "MPV", "PDW" };
				// The first entry starts with ACK, as the STX ACK prefix of this family does, and
				// the second is the sample number.
				var lineas = new List<string> { ACK + "10000180120-0000", "7501" };
				// WBC gets 6.98 and RBC gets "3.73 H" (a flag after the value); every other
				// parameter gets its 1-based position as its value.
				lineas.AddRange(orden.Select((c, i) => c == "WBC" ? "6.98" : c == "RBC" ? "3.73 H" : (i + 1).ToString()));
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					// A three-line message, shorter than a full result, sent first; the test then
					// checks only that the full message after it is stored. ToString keeps STX +
					// ACK from being added as two char codes.
					Enviar(analizador, STX.ToString() + ACK + "x" + CR + "7500" + CR + "1.0" + ETX);
					Thread.Sleep(300);
					Enviar(analizador, STX + string.Join(CR, lineas) + ETX);
				}
				var resultados = Resultados("007501", 2);
				Assert.Equal(6.98m, resultados[codigos[0]]);
				// "3.73 H" is stored as 3.73, without the flag.
				Assert.Equal(3.73m, resultados[codigos[1]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Instalar_GuardaLaTablaQueTraduceLosCodigosDelAnalizador()
		{
			new Metrolab().Install();
			var instrumento = ResolveType.Of<IInstrumentosRepository>().GetInstrumentoFromModel(1);
			Assert.Equal("COLE", instrumento.GetPruebaSelriVan("COLEST"));
			Assert.Equal("AT3", instrumento.GetPruebaSelriVan("ATINM"));
			Assert.Equal("CK", instrumento.GetPruebaSelriVan("CK"));
			// An analyzer code with no row in the table gives an empty string.
			Assert.Equal(string.Empty, instrumento.GetPruebaSelriVan("XYZ"));
		}

		[Fact]
		public void CadaAnalizadorTieneSuImagen()
		{
			foreach (var tipo in CommHelper.GetAvailableInstruments(true))
			{
				// Every available instrument type must carry ModelIdAttribute, or this line
				// throws.
				var id = ((ModelIdAttribute)Attribute.GetCustomAttribute(tipo, typeof(ModelIdAttribute))).InstrumentId;
				using (var imagen = CommHelper.GetInstrumentModel(id, new Instrumento()).GetImageStream())
				{
					// The type name becomes the failure message, so a failing run names the
					// instrument without an image.
					Assert.True(imagen != null && imagen.Length > 0, tipo.Name);
				}
			}
		}

		[Fact]
		public void StxEtx_Ms4sCreadoConSuInstrumento_DetectaElFinDeTrama()
		{
			int puerto = PuertoLibre();
			// The same message family, but the driver is built through its constructor that takes
			// an Instrumento.
			var driver = new Ms4s(new Instrumento());
			var codigos = Activar(driver, puerto, null, "WBC");
			try
			{
				var lineas = new[] { "0012", "", "1", "", "", "", "", "", "", "7202", "", "", "WBC.  12.30  x" };
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					Enviar(analizador, STX + string.Join(CR, lineas) + ETX);
				}
				Assert.Equal(12.3m, Resultados("007202", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Metrolab_OrdenLlevaLosCodigosDeSusPruebas()
		{
			// With the delimiters |\^&, several tests go into one field separated by the repeat
			// delimiter \; a single test has none.
			Assert.Contains("|^^^GLUC\\^^^UREA|", new Metrolab2300_OrderRecord("Metrolab", @"|\^&", "7001", new List<string> { "GLUC", "UREA" }).GetRecord());
			Assert.Contains("|^^^GLUC|", new Metrolab2300_OrderRecord("Metrolab", @"|\^&", "7001", "GLUC").GetRecord());
		}

		[Fact]
		public void Cs240_OrdenConTipoDeMuestraTrasElPunto()
		{
			// The sample type after the dot must stay in the order record with the sample number.
			Assert.Contains("7001.SU", new Cs240ConOrden().Orden("7001.SU"));
		}

		/// <summary>
		/// Exists only to reach CreateOrderRecord from the test.
		/// </summary>
		class Cs240ConOrden : Cs240
		{
			public string Orden(string muestra)
			{
				return CreateOrderRecord("Dirui_CS240", @"|\^&", muestra, "GLU").GetRecord();
			}
		}

		[Fact]
		public void Hl7_Mnchip_UnFsSueltoAntesDelMensajeNoLoBloquea()
		{
			int puerto = PuertoLibre();
			var driver = new Comm.Mnchip.Mnchip();
			var codigos = Activar(driver, puerto, null, "GLU");
			try
			{
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					// The empty string keeps FS + VT from adding the two char codes as integers.
					// The stray FS before VT must not keep the message that follows from being
					// read and acknowledged.
					Enviar(analizador, FS + "" + VT + "MSH|^~\\&|X||||20240105||ORU^R01|43|P|2.3.1\rPID|1||7601\rOBR|1||7601\rOBX|1|NM||GLU|5.6\r" + FS + CR);
					Assert.Contains("MSA|AA|43", Recibir(analizador));
				}
				Assert.Equal(5.6m, Resultados("007601", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Hl7_Mnchip_UnMensajeQueFallaNoSeRepiteConLosSiguientes()
		{
			int puerto = PuertoLibre();
			var driver = new Comm.Mnchip.Mnchip();
			var codigos = Activar(driver, puerto, null, "GLU");
			try
			{
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					// This message has no PID or OBR and so names no sample; its reply is read but
					// not checked, and the next connection's message must be handled on its own.
					Enviar(analizador, VT + "MSH|^~\\&|X||||20240105||ORU^R01|44|P|2.3.1\rOBX|1|NM||GLU|1\r" + FS + CR);
					Recibir(analizador);
				}
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					Enviar(analizador, VT + "MSH|^~\\&|X||||20240105||ORU^R01|45|P|2.3.1\rPID|1||7602\rOBR|1||7602\rOBX|1|NM||GLU|6.1\r" + FS + CR);
					Assert.Contains("MSA|AA|45", Recibir(analizador));
				}
				Assert.Equal(6.1m, Resultados("007602", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Mek6318_DescartaUnMensajeDeUnaLineaYGuardaElSiguiente()
		{
			int puerto = PuertoLibre();
			var driver = new MEK6318();
			var codigos = Activar(driver, puerto, null, "WBC");
			try
			{
				// A single-line message comes first; in the full one, entry 1 is the sample and
				// the first value, 6.5, is WBC.
				var lineas = new[] { "x", "7701", "6.5", "3.69", "8.7", "26.3", "71", "23.6", "33.1", "232" };
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					Enviar(analizador, STX + "x" + ETX);
					Thread.Sleep(300);
					Enviar(analizador, STX + string.Join(CR, lineas) + ETX);
				}
				Assert.Equal(6.5m, Resultados("007701", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Mek6450_DescartaUnMensajeDeUnaLineaYGuardaElSiguiente()
		{
			int puerto = PuertoLibre();
			var driver = new MEK6450();
			var codigos = Activar(driver, puerto, null, "WBC");
			try
			{
				var lineas = new List<string> { "x", "7502" };
				// Twenty values after the sample number; the first, 6.98, is WBC.
				lineas.AddRange(Enumerable.Range(1, 20).Select(i => i == 1 ? "6.98" : i.ToString()));
				using (var analizador = new TcpClient("127.0.0.1", puerto))
				{
					Enviar(analizador, STX + "x" + ETX);
					Thread.Sleep(300);
					Enviar(analizador, STX + string.Join(CR, lineas) + ETX);
				}
				Assert.Equal(6.98m, Resultados("007502", 1)[codigos[0]]);
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		/// <summary>
		/// Installs the driver, enables its row on the TCP port or serial port given, maps each
		/// analyzer code to an existing test with the most decimals (returned in the same order) and
		/// activates the driver.
		/// </summary>
		static string[] Activar(IInstrument driver, int tcpPort, string puerto, params string[] codigosAnalizador)
		{
			driver.Install();
			string[] codigos;
			using (var session = BootStrapper.SessionFactory.OpenSession())
			using (var tx = session.BeginTransaction())
			{
				// Install has created the row for this model; SingleOrDefault throws if there are
				// two.
				var instrumento = session.QueryOver<Instrumento>().Where(i => i.ModeloId == driver.ModelId).SingleOrDefault();
				// Program tests already mapped to analyzer codes other than the ones asked for are
				// excluded, so each chosen test is bound to one code only.
				var otros = instrumento.Pruebas.Where(p => !codigosAnalizador.Contains(p.CodigoTecnicaInstrumento)).Select(p => p.CodigoTecnicaSelriVan).ToList();
				// Tests with a formula are left out; the chosen codes are returned in the analyzer
				// codes' order.
				codigos = session.QueryOver<Tecnica>().List().Where(t => string.IsNullOrEmpty(t.Formula) && !otros.Contains(t.Codigo))
					.OrderByDescending(t => t.Decimales).Select(t => t.Codigo).Take(codigosAnalizador.Length).ToArray();
				instrumento.Enabled = true;
				instrumento.TcpPort = tcpPort;
				// Exactly one of the two is meant to be used: TCP tests pass a null serial port,
				// and pty tests pass TCP port 0.
				instrumento.Puerto = puerto;
				for (int i = 0; i < codigosAnalizador.Length; i++)
				{
					// A code already mapped by the installed table is given the new test; only a
					// missing code gets a new row.
					var prueba = instrumento.Pruebas.FirstOrDefault(p => p.CodigoTecnicaInstrumento == codigosAnalizador[i]);
					if (prueba == null)
					{
						instrumento.Pruebas.Add(prueba = new InstrumentoTecnica { Instrumento = instrumento, CodigoTecnicaInstrumento = codigosAnalizador[i] });
					}
					prueba.CodigoTecnicaSelriVan = codigos[i];
				}
				// The mapping is committed before the driver is activated below.
				tx.Commit();
			}
			// Called with no analyzer codes, the mapping is left as installed and codigos is
			// empty.
			Assert.True(driver.ActivarComunicacion());
			return codigos;
		}

		/// <summary>
		/// Waits until the sample has at least the given number of results and reads them as
		/// numbers, whichever decimal separator they were stored with.
		/// </summary>
		static Dictionary<string, decimal> Resultados(string numeroMuestra, int cuantos)
		{
			for (int intento = 0; ; intento++)
			{
				using (var session = BootStrapper.SessionFactory.OpenSession())
				{
					var muestra = session.QueryOver<Muestra>().Where(m => m.NumeroMuestra == numeroMuestra).SingleOrDefault();
					// && binds tighter than ||, so the loop stops when enough results are stored
					// or on try 100, after 101 queries and 100 pauses of 100 ms, about 10 s in
					// all.
					if (muestra != null && muestra.Resultados.Count >= cuantos || intento == 100)
					{
						// On timeout a missing sample fails here; a sample with too few results
						// fails later, when a caller looks up an absent code.
						Assert.NotNull(muestra);
						// Keys are the program's test codes; "5,6" and "5.6" both become 5.6m.
						return muestra.Resultados.ToDictionary(r => r.Prueba.Codigo, r => decimal.Parse(r.ValorString.Replace(',', '.'), CultureInfo.InvariantCulture));
					}
				}
				Thread.Sleep(100);
			}
		}

		static void CambiarResultado(string numeroMuestra, string codigo, string valor)
		{
			using (var session = BootStrapper.SessionFactory.OpenSession())
			using (var tx = session.BeginTransaction())
			{
				var muestra = session.QueryOver<Muestra>().Where(m => m.NumeroMuestra == numeroMuestra).SingleOrDefault();
				// Single throws unless exactly one result has that test code.
				muestra.Resultados.Single(r => r.Prueba.Codigo == codigo).ValorString = valor;
				tx.Commit();
			}
		}

		static int PuertoLibre()
		{
			// Port 0 makes the system choose a free port, which is read back and released so the
			// driver can bind it.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return puerto;
		}

		static void Enviar(TcpClient cliente, string texto)
		{
			cliente.GetStream().Write(Encoding.Latin1.GetBytes(texto));
		}

		static string Recibir(TcpClient cliente)
		{
			var buffer = new byte[4096];
			cliente.GetStream().ReadTimeout = 10000;
			// A single read with a 10 s limit: only what arrives in that read is returned.
			return Encoding.Latin1.GetString(buffer, 0, cliente.GetStream().Read(buffer, 0, buffer.Length));
		}

		static string Checksum(string texto)
		{
			// The byte values are added modulo 256 and written as two upper-case hex digits; for
			// "1A\r\x03" that is 0x31 + 0x41 + 0x0D + 0x03 = 0x82, giving "82".
			return (texto.Sum(c => (byte)c) & 0xFF).ToString("X2");
		}

		/// <summary>
		/// A pseudo-terminal: the driver opens Path as its serial port, the test reads and writes
		/// the other end.
		/// </summary>
		sealed class Pty : IDisposable
		{
			readonly int master, slave;
			readonly BlockingCollection<char> recibido = new BlockingCollection<char>();
			public readonly string Path;

			public Pty()
			{
				// openpty returns 0 on success; master is the test's end and slave the device the
				// driver opens.
				Assert.Equal(0, openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
				var termios = new byte[256];
				tcgetattr(slave, termios);
				// Raw mode turns off echo, line buffering and CR/LF translation on the slave, so
				// frames pass byte for byte.
				cfmakeraw(termios);
				tcsetattr(slave, 0, termios);
				// ptsname on the master gives the path of the slave device.
				Path = Marshal.PtrToStringAnsi(ptsname(master));
				// Each byte read becomes a char with the same code, as Latin-1 does; the loop ends
				// when read returns 0 or -1, and the background flag keeps it from holding the
				// process open.
				new Thread(() =>
				{
					var buffer = new byte[1024];
					nint leidos;
					while ((leidos = read(master, buffer, buffer.Length)) > 0)
					{
						for (int i = 0; i < leidos; i++) recibido.Add((char)buffer[i]);
					}
				}) { IsBackground = true }.Start();
			}

			public void Escribir(string texto)
			{
				var bytes = Encoding.Latin1.GetBytes(texto);
				write(master, bytes, bytes.Length);
			}

			public char Leer()
			{
				// Waits at most 20 s for the next byte from the program.
				Assert.True(recibido.TryTake(out char c, 20000), "no llega nada del programa");
				return c;
			}

			public string LeerTrama()
			{
				var trama = new StringBuilder();
				while (trama.Length == 0 || trama[trama.Length - 1] != '\n') trama.Append(Leer());
				return trama.ToString();
			}

			/// <summary>
			/// An ASTM E1381 session from the analyzer: ENQ, numbered frames with checksum, EOT;
			/// each step waits for the program's ACK.
			/// </summary>
			public void Sesion(params string[] registros)
			{
				// Frames are numbered from 1; Trama takes the number modulo 8, so the eighth frame
				// carries 0.
				Tramas(registros.Select((registro, i) => Trama(i + 1, registro)).ToArray());
			}

			/// <summary>
			/// The same session with the frames as given, so a test can repeat or number them itself.
			/// </summary>
			public void Tramas(params string[] tramas)
			{
				Escribir(ENQ.ToString());
				Assert.Equal(ACK, Leer());
				foreach (var trama in tramas)
				{
					Escribir(trama);
					Assert.Equal(ACK, Leer());
				}
				// No ACK is awaited after EOT.
				Escribir(EOT.ToString());
			}

			public void Dispose()
			{
				// Closing both descriptors ends the reader thread's read loop.
				close(slave);
				close(master);
			}

			[DllImport("libc")] static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
			[DllImport("libc")] static extern IntPtr ptsname(int fd);
			[DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
			[DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
			[DllImport("libc")] static extern void cfmakeraw(byte[] termios);
			[DllImport("libc")] static extern nint read(int fd, byte[] buffer, nint count);
			[DllImport("libc")] static extern nint write(int fd, byte[] buffer, nint count);
			[DllImport("libc")] static extern int close(int fd);
		}

		// ASTM link, port table and instrument activation.

		[Fact]
		public void Astm_ComentariosSeguidosSeGuardanTodos()
		{
			// Two comments follow the order and two follow the result; each pair must attach in
			// full to the record before it.
			var mensaje = new Comm.Astm.AstmMessage("H|\\^&\rP|1\rO|1|7001||^^^GLU\rC|1|I|a|G\rC|2|I|b|G\rR|1|^^^GLU|5.6\rC|1|I|c|G\rC|2|I|d|G\rL|1|N\r");
			var orden = mensaje.Patients[0].orderRecords[0];
			Assert.Equal(2, orden.commentRecords.Count);
			Assert.Equal(2, orden.resultRecords[0].commentRecords.Count);
		}

		[Fact]
		public void Astm_UnaTramaRepetidaNoSeGuardaDosVeces()
		{
			using (var pty = new Pty())
			{
				var mensajes = new BlockingCollection<string>();
				EnlaceAstm(pty, mensajes);
				try
				{
					// Frame 2 is sent twice with the same number, and P|1 must appear once in the
					// message.
					Assert.Equal("H|\\^&\rP|1\rL|1|N\r", SesionAstm(pty, mensajes, Trama(1, @"H|\^&"), Trama(2, "P|1"), Trama(2, "P|1"), Trama(3, "L|1|N")));
				}
				finally
				{
					AstmFSM_Factory.Reset();
				}
			}
		}

		[Fact]
		public void Astm_UnByteSueltoAntesDeLaTramaNoLaPierde()
		{
			using (var pty = new Pty())
			{
				var mensajes = new BlockingCollection<string>();
				EnlaceAstm(pty, mensajes);
				try
				{
					// Two stray bytes before ENQ; after the pause, the session must still be
					// received whole.
					pty.Escribir("xy");
					Thread.Sleep(300);
					Assert.Equal("H|\\^&\rL|1|N\r", SesionAstm(pty, mensajes, Trama(1, @"H|\^&"), Trama(2, "L|1|N")));
				}
				finally
				{
					AstmFSM_Factory.Reset();
				}
			}
		}

		[Fact]
		public void Astm_SinEotElReceptorVuelveAReposoYPuedeEnviar()
		{
			using (var pty = new Pty())
			{
				var astm = EnlaceAstm(pty, new BlockingCollection<string>());
				try
				{
					pty.Escribir(ENQ.ToString());
					Assert.Equal(ACK, pty.Leer());
					pty.Escribir(Trama(1, @"H|\^&"));
					Assert.Equal(ACK, pty.Leer());
					// ASTM E1381 gives the receiver 30 s to wait for a frame; after 31 s without
					// EOT the link must be idle again, and SendMessage must start with ENQ.
					Thread.Sleep(31000);
					astm.SendMessage("H|\\^&\rL|1|N\r");
					Assert.Equal(ENQ, pty.Leer());
					Assert.Equal("H|\\^&\rL|1|N\r", TramasEnviadas(pty));
				}
				finally
				{
					AstmFSM_Factory.Reset();
				}
			}
		}

		[Fact]
		public void Astm_UnRegistroLargoSeEnviaEnVariasTramas()
		{
			using (var pty = new Pty())
			{
				var astm = EnlaceAstm(pty, new BlockingCollection<string>());
				try
				{
					// A 300-character comment makes the record longer than one frame can hold, so
					// it must be split and joined back exactly.
					var mensaje = "H|\\^&\rC|1|I|" + new string('x', 300) + "|G\rL|1|N\r";
					astm.SendMessage(mensaje);
					Assert.Equal(ENQ, pty.Leer());
					Assert.Equal(mensaje, TramasEnviadas(pty));
				}
				finally
				{
					AstmFSM_Factory.Reset();
				}
			}
		}

		[Fact]
		public void Astm_MaquinasCreadasALaVezGuardanCadaUnaSuEstado()
		{
			// Four long-running tasks each build 25,000 state machines at once, 100,000 in all;
			// every one must start Idle.
			var hilos = Enumerable.Range(0, 4).Select(h => System.Threading.Tasks.Task.Factory.StartNew(
				() => Enumerable.Range(0, 25000).Select(i => new AstmFSM(new SinPuerto())).ToList(),
				System.Threading.Tasks.TaskCreationOptions.LongRunning)).ToArray();
			Assert.All(hilos.SelectMany(h => h.Result), m => Assert.Equal(AstmStatus.Idle, m.Status));
		}

		[Fact]
		public void PuertoTcp_UnaSegundaPeticionNoParaElServidorAbierto()
		{
			// An empty serial port name with a TCP port gives a TCP server manager.
			var config = new CommConfig(string.Empty, PuertoLibre());
			try
			{
				SerialManagerFactory.GetSerialManager(config);
				// While the first server stays open, asking again for the same config throws.
				Assert.Throws<SerialManagerException>(() => SerialManagerFactory.GetSerialManager(config));
			}
			finally
			{
				// Releasing frees the port for later tests.
				SerialManagerFactory.ReleaseSerialManager(config);
			}
		}

		[Fact]
		public void PuertoTcp_CerradoSeSustituyePorOtroServidorQueQuedaEnLaTabla()
		{
			var config = new CommConfig(string.Empty, PuertoLibre());
			try
			{
				// After the first server is closed, a new request gives a new TcpServerManager,
				// which is registered in turn, so a third request throws again.
				SerialManagerFactory.GetSerialManager(config).ClosePort();
				Assert.IsType<TcpServerManager>(SerialManagerFactory.GetSerialManager(config));
				Assert.Throws<SerialManagerException>(() => SerialManagerFactory.GetSerialManager(config));
			}
			finally
			{
				SerialManagerFactory.ReleaseSerialManager(config);
			}
		}

		[Fact]
		public void Hl7_Chemray120_DesactivadoYActivadoVuelveAEscuchar()
		{
			int puerto = PuertoLibre();
			var driver = new Chemray120();
			Activar(driver, puerto, null);
			try
			{
				driver.DesactivarComunicacion();
				Assert.True(driver.ActivarComunicacion());
				// The TcpClient constructor throws if nothing listens, so connecting is the check.
				using (new TcpClient("127.0.0.1", puerto))
				{
				}
			}
			finally
			{
				driver.DesactivarComunicacion();
			}
		}

		[Fact]
		public void Instalar_DevuelveElModeloInstalado()
		{
			// Install returns the model id of the instrument it installed, 1 for this driver.
			Assert.Equal(1, new Metrolab().Install());
		}

		/// <summary>
		/// The ASTM state machine on the pseudo-terminal, straight from the factory; each message
		/// it receives is added to mensajes.
		/// </summary>
		static IAstmFSM EnlaceAstm(Pty pty, BlockingCollection<string> mensajes)
		{
			// 9600 baud, 8 data bits, one stop bit, no parity; only received messages are kept,
			// and the second handler ignores its event.
			return AstmFSM_Factory.GetAstmFSMFromSerialManager(new CommConfig(pty.Path, 9600, 8, StopBits.One, Parity.None, 0),
				(s, e) => mensajes.Add(e.Message), (s, e) => { });
		}

		static string Trama(int numero, string registro)
		{
			// The checksum covers the number through ETX but not STX; Trama(9, "L|1|N") is STX
			// "1L|1|N" CR ETX, then its checksum and CR LF.
			string trama = numero % 8 + registro + CR + ETX;
			return STX + trama + Checksum(trama) + "\r\n";
		}

		/// <summary>
		/// Sends the frames as the analyzer, each after the program's ACK, and returns the message
		/// the program passes on after EOT.
		/// </summary>
		static string SesionAstm(Pty pty, BlockingCollection<string> mensajes, params string[] tramas)
		{
			pty.Tramas(tramas);
			// Waits at most 20 s for the message passed on after EOT.
			Assert.True(mensajes.TryTake(out string mensaje, 20000));
			return mensaje;
		}

		/// <summary>
		/// Acknowledges the program's frames until its EOT and returns their text joined; no frame
		/// may pass 247 characters.
		/// </summary>
		static string TramasEnviadas(Pty pty)
		{
			var texto = new StringBuilder();
			while (true)
			{
				// The first ACK answers the ENQ the caller has already read, and each later one
				// answers the frame before it.
				pty.Escribir(ACK.ToString());
				char c = pty.Leer();
				if (c == EOT)
				{
					return texto.ToString();
				}
				// c is STX; the frame ends with a two-digit checksum and CR LF.
				var trama = c + pty.LeerTrama();
				Assert.True(trama.Length <= 247);
				// Drops STX and the number (2 characters) and the last 5 (the ETX or ETB, the two
				// checksum digits, CR and LF), leaving only the text of the message.
				texto.Append(trama.Substring(2, trama.Length - 7));
			}
		}

		/// <summary>
		/// A link with nothing behind it, for state machines that never see a byte.
		/// </summary>
		sealed class SinPuerto : Comm.AstmImplementation.ISerialManager
		{
			public event EventHandler<EventArgs> ReceivedENQ, ReceivedACK, ReceivedNAK, ReceivedEOT;
			public event EventHandler<AstmMessageReceivedEventArgs> ReceivedFrame;
			public void SendCode(Comm.AstmImplementation.ControlCodes code) { }
			public void Send(string s) { }
			public void ReleasePort() { }
		}
	}
}
