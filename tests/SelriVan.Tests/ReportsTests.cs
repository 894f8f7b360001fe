/*
 * Checks the report templates the start seeds, a PDF built from an in-memory sample through the
 * report engine, and mail sent by SmtpService to a local SMTP server. The PDF test loads the
 * default report and its master, renders and exports the report, then LeerPdf validates the file
 * and returns its inflated page text. The mail tests first point the shared settings at a loopback
 * port through Configurar. In the sending test, Conversacion plays the server on a background task
 * and returns what it received.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PerpetuumSoft.Reporting.Components;
using PerpetuumSoft.Reporting.Export.Pdf;
using PerpetuumSoft.Reporting.Rendering;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Services;
using Xunit;

namespace SelriVan.Tests
{
	/// <summary>
	/// Report templates as the start seeds them, the PDF export of a sample as PrintHelperClass feeds
	/// the report engine, and the e-mail through an SMTP server on 127.0.0.1.
	/// </summary>
	[Collection("Database")]
	public class ReportsTests
	{
		/// <summary>
		/// PrintHelperClass.ExportRSSPrint refuses to run unlicensed (always so here), and the class
		/// needs WPF and WinForms to load, so its steps are taken here as it takes them.
		/// </summary>
		[Fact]
		public void Pdf_LaMuestraSaleConSusResultadosEnElInformePorDefecto()
		{
			// The sample is never saved and lives only in the data source. AddPrueba gives it one
			// result per technique, and UREA gets no value, so the expected text shows Urea with
			// its unit but no number.
			var muestra = new Muestra { NumeroMuestra = "004711" };
			muestra.Paciente.Nombre = "Rex";
			muestra.Paciente.Especie.Nombre = "Canino";
			muestra.AddPrueba(new Tecnica { Codigo = "GLU", Nombre = "Glucosa", Unidades = "mg/dL", Grupo = "Bioquimica" });
			muestra.AddPrueba(new Tecnica { Codigo = "UREA", Nombre = "Urea", Unidades = "mg/dL", Grupo = "Bioquimica", Orden = 1 });
			muestra.AddPrueba(new Tecnica { Codigo = "HTO", Nombre = "Hematocrito", Unidades = "%", Grupo = "Hematologia", Orden = 2 });
			muestra.Resultados.Single(r => r.Prueba.Codigo == "GLU").ValorString = "154";
			muestra.Resultados.Single(r => r.Prueba.Codigo == "HTO").ValorString = "45";
			string fichero = Path.Combine(Path.GetTempPath(), muestra.NumeroMuestra + ".pdf");

			var manager = new ReportManager();
			manager.DataSources.Add("Muestra", new List<Muestra> { muestra });
			var srv = ResolveType.Of<IReportsService>();
			Report report = srv.GetReportFromId(srv.GetDefaultReport());
			Report masterReport = srv.GetDefaultMasterReport();
			var masterReportSlot = new InlineReportSlot { DocumentStream = masterReport.ReportData, ReportName = "masterTemplate" };
			var reportSlot = new InlineReportSlot { DocumentStream = report.ReportData };
			manager.Reports.Add(masterReportSlot);
			manager.Reports.Add(reportSlot);
			// The report is loaded first because the master copies its title, name and first-page
			// paper kind; SaveReport then writes the edited master back into its slot.
			reportSlot.Document = reportSlot.LoadReport();
			masterReportSlot.Document = masterReportSlot.LoadReport();
			masterReportSlot.Document.Title = reportSlot.Document.Title;
			masterReportSlot.Document.Name = reportSlot.Document.Name;
			masterReportSlot.Document.Pages[0].PaperKind = reportSlot.Document.Pages[0].PaperKind;
			masterReportSlot.SaveReport(masterReportSlot.Document);
			// With ContinueRendering, rendering errors come through RenderingError instead of
			// stopping the render, so they are gathered here and the list must stay empty.
			reportSlot.ExceptionMode = ExceptionMode.ContinueRendering;
			var errores = new List<Exception>();
			reportSlot.RenderingError += (sender, e) => errores.Add(e.Exception);
			reportSlot.RenderDocument();
			// Compress must stay on: LeerPdf reads only FlateDecode streams, so an uncompressed
			// export would yield no text.
			new PdfExportFilter { EmbedFonts = false, Compress = true, KeepOriginalImageResolutionAndQuality = true }.Export(reportSlot.Document, fichero, false);

			Assert.Empty(errores);
			Assert.Equal("Informes Grupos_v2", report.Nombre);
			string texto = LeerPdf(fichero);
			Assert.Contains("(LABORATORIO", texto);
			Assert.Contains("(Muestra: 004711 ", texto);
			// Each ' operator shows one line: a group header in brackets, then name, value and
			// unit, in the order GLU (Orden unset), UREA 1, HTO 2.
			Assert.Matches(@"\(\[Bioquimica\]\)'\n\(Glucosa +154 mg/dL +\)'\n\(Urea +mg/dL +\)'\n\(\[Hematologia\]\)'\n\(Hematocrito +45 %", texto);
		}

		[Fact]
		public void Plantilla_SeLeeDeUnFicheroPrtYSinMetadatosCompletosNoHayInforme()
		{
			// Searches the whole test output folder; Single fails if the template is missing or
			// present more than once.
			string cabecera = Directory.GetFiles(AppContext.BaseDirectory, "cabecera 01.prt", SearchOption.AllDirectories).Single();

			Report report = ReportsService.GetReportFromFile(cabecera);

			Assert.Equal("cabecera 01", report.Nombre);
			Assert.True(report.IsMaster);
			Assert.True(report.IsDefault);
			Assert.StartsWith("@name cabecera 01\n", report.ReportData);

			// Builds a .prt as a zip whose .xml and .rst entries are named after the file; the XML
			// gives only ReportName, so GetReportFromFile must return null.
			string roto = Path.Combine(Path.GetTempPath(), "roto" + Guid.NewGuid().ToString("N") + ".prt");
			using (var zip = ZipFile.Open(roto, ZipArchiveMode.Create))
			{
				using (var xml = new StreamWriter(zip.CreateEntry(Path.GetFileNameWithoutExtension(roto) + ".xml").Open()))
					xml.Write("<PanelReport><ReportName>Roto</ReportName></PanelReport>");
				using (var rst = new StreamWriter(zip.CreateEntry(Path.GetFileNameWithoutExtension(roto) + ".rst").Open()))
					rst.Write("@name Roto");
			}
			Assert.Null(ReportsService.GetReportFromFile(roto));
		}

		[Fact]
		public void Email_SeEnviaAlServidorConfiguradoConElAdjuntoYSinCopia()
		{
			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint;
			// listening starts before Send, so the connection queues even before AcceptTcpClient
			// runs.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Configurar(((IPEndPoint)listener.LocalEndpoint).Port);
			string adjunto = Path.Combine(Path.GetTempPath(), "004712.pdf");
			File.WriteAllText(adjunto, "%PDF-1.4 informe");
			// The server needs its own task because Send blocks on each reply; Result waits for
			// QUIT or a closed connection.
			var servidor = Task.Run(() => Conversacion(listener));

			// The empty second argument must add no recipient, since only one RCPT is expected.
			new SmtpService().Send("cliente@example.com", "", "Resultados", "Adjunto el informe", adjunto);

			var (comandos, datos) = servidor.Result;
			listener.Stop();
			Assert.Equal(new[] { "MAIL FROM:<lab@example.com>", "RCPT TO:<cliente@example.com>" }, comandos.Where(c => c.StartsWith("MAIL") || c.StartsWith("RCPT")));
			Assert.Contains("Subject: Resultados", datos);
			Assert.Contains("004712.pdf", datos);
			// The 16-byte file encodes to 24 Base64 characters, short enough to sit on one body
			// line, so Contains can find it.
			Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(adjunto)), datos);
		}

		[Fact]
		public void Email_LosFallosSalenComoSmtpExceptionOApplicationException()
		{
			// The port is reserved and then released, so nothing accepts on it and sending fails
			// with SmtpException.
			var libre = new TcpListener(IPAddress.Loopback, 0);
			libre.Start();
			Configurar(((IPEndPoint)libre.LocalEndpoint).Port);
			libre.Stop();
			string adjunto = Path.Combine(Path.GetTempPath(), "004713.pdf");
			File.WriteAllText(adjunto, "%PDF-1.4");

			Assert.Throws<SmtpException>(() => new SmtpService().Send("cliente@example.com", "", "s", "b", adjunto));
			// Even with the server unreachable, a missing attachment surfaces as
			// ApplicationException.
			Assert.Throws<ApplicationException>(() => new SmtpService().Send("cliente@example.com", "", "s", "b", adjunto + ".no"));
		}

		private static void Configurar(int puerto)
		{
			PropertyService.Set("SmtpServer", "127.0.0.1");
			PropertyService.Set("SmtpPort", puerto);
			PropertyService.Set("SmtpUser", "");
			PropertyService.Set("EmailFrom", "lab@example.com");
		}

		/// <summary>
		/// One SMTP session: every command gets 250, DATA is read up to the lone dot.
		/// </summary>
		private static (List<string>, string) Conversacion(TcpListener listener)
		{
			using (var cliente = listener.AcceptTcpClient())
			{
				var reader = new StreamReader(cliente.GetStream(), Encoding.ASCII);
				// SMTP lines end in CRLF; AutoFlush sends each reply at once so the client is
				// never left waiting.
				var writer = new StreamWriter(cliente.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
				var comandos = new List<string>();
				var datos = new StringBuilder();
				writer.WriteLine("220 localhost");
				string linea;
				// QUIT ends the session and is not recorded; a closed connection gives null and
				// ends it too.
				while ((linea = reader.ReadLine()) != null && linea != "QUIT")
				{
					comandos.Add(linea);
					if (linea == "DATA")
					{
						writer.WriteLine("354 datos");
						// Lines up to the lone dot form the message; the 250 below then answers
						// the end of data.
						while ((linea = reader.ReadLine()) != ".")
							datos.AppendLine(linea);
					}
					writer.WriteLine("250 OK");
				}
				writer.WriteLine("221 adios");
				return (comandos, datos.ToString());
			}
		}

		/// <summary>
		/// Checks that startxref points at the cross-reference table and returns the page contents,
		/// inflated.
		/// </summary>
		private static string LeerPdf(string fichero)
		{
			byte[] bytes = File.ReadAllBytes(fichero);
			// Latin1 maps each byte to one char, so string offsets equal byte offsets, as the xref
			// check and stream slices need.
			string pdf = Encoding.Latin1.GetString(bytes);
			Assert.StartsWith("%PDF-1.4\n", pdf);
			// The file must end exactly with startxref, the offset and %%EOF, each followed by LF.
			int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)\n%%EOF\n$").Groups[1].Value);
			Assert.Equal("xref", pdf.Substring(xref, 4));
			var texto = new StringBuilder();
			// Only streams whose dictionary ends in /Length n/Filter/FlateDecode are read; their n
			// bytes after "stream" and LF are zlib data.
			foreach (Match stream in Regex.Matches(pdf, @"/Length (\d+)/Filter/FlateDecode>>\nstream\n"))
			{
				var contenido = new MemoryStream(bytes, stream.Index + stream.Length, int.Parse(stream.Groups[1].Value));
				using (var zlib = new ZLibStream(contenido, CompressionMode.Decompress))
				using (var reader = new StreamReader(zlib, Encoding.Latin1))
					texto.Append(reader.ReadToEnd());
			}
			return texto.ToString();
		}
	}
}
