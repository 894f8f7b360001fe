/*
 * Renders report definitions from the reports service and then shows them in a maximized preview,
 * sends them to a print dialog, or exports them to a PDF file. All of this goes through one
 * shared, lazily created report manager. Callers pass data sources as alternating name/object
 * pairs, or as a dictionary for custom reports, and these are registered on the manager. The
 * chosen report and the default master template are then loaded: the master takes the report's
 * title, name and first-page paper size, and the report is rendered. Every entry point empties the
 * manager's data sources and reports in a finally block, so each run starts clean. Without a
 * license, printing and export are refused, and the preview window intercepts its print actions.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using PerpetuumSoft.Reporting.Export.Pdf;
using PerpetuumSoft.Reporting.Components;
using PerpetuumSoft.Reporting.Rendering;
using PerpetuumSoft.Reporting.View;
using PerpetuumSoft.Reporting.Windows.Forms;
using PrintDialog = System.Windows.Forms.PrintDialog;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Forms;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Model.Services;
using SelriVan.Model;

namespace SelriVan.Infrastructure
{
    public class PrintHelperClass
    {
        private const string PRINT_NOTALLOWED_MESSAGE = "SelriVan está en modo DEMO. La impresión está deshabilitada. Contacte con Vetoria para adquirir una licencia.";
        private const string PRINT_NOTALLOWED_TITLE = "Impresión no disponible";

        /// <summary>
        /// Shared by every launch method. It is created on first use and emptied, not discarded,
        /// after each run, so data sources and reports from one call do not carry into the next.
        /// </summary>
        static ReportManager rptManager;
        /// <summary>
        /// Created once by InitializePreviewForm and reused for every later preview, so its
        /// handlers and license-dependent settings are fixed at the first preview.
        /// </summary>
        static PreviewForm previewForm;
        static PrintDialog dlgPrint;
        static ReportPrintDocument printDoc;
        static List<Muestra> listSolicitudes;

        /// <summary>
        /// The print dialog and print document are built and linked once; PrintReportSlot relinks
        /// them and sets only the source and page range for each print.
        /// </summary>
        static PrintHelperClass()
        {
            dlgPrint = new PrintDialog();
            printDoc = new ReportPrintDocument();
            dlgPrint.Document = printDoc;
        }

        /// <summary>
        /// Does nothing before the first launch, while the manager has not been created yet.
        /// </summary>
        private static void ClearReportManager()
        {
            if (rptManager != null)
            {
                rptManager.DataSources.Clear();
                rptManager.Reports.Clear();
            }
        }

        /// <summary>
        /// Prints or previews a list of samples with the service's default report, registering the
        /// list under the data source name "Muestra". A negative id means no default report is
        /// configured, so a message is shown and nothing else happens.
        /// </summary>
        public static void PrintMuestras(bool preview, List<Muestra> list)
        {
            int reportId = ResolveType.Of<IReportsService>().GetDefaultReport();
            if (reportId < 0)
            {
                MessageBox.Show("No hay informes disponibles (Configuración -> Informes)", "Informes no disponibles", MessageBoxButton.OK, MessageBoxImage.Asterisk);               
                return;
            }
            LaunchRSSPrint(reportId, preview, "Muestra", list);
        }

        /// <summary>
        /// Preview works without a license, but real printing does not. data must alternate name
        /// and object, so ("Muestra", list) registers list under "Muestra". An odd count makes
        /// data[i + 1] go out of range on the last step, although the finally block still clears
        /// the manager.
        /// </summary>
        public static void LaunchRSSPrint(int reportId, bool preview, params Object[] data)
        {
            if (!preview && !Licenser.IsLicensed())
            {
                MessageBox.Show("SelriVan está funcionando en modo DEMO, en este modo la impresión está deshabilitada. Por favor contacte con su distribuidor Vetoria para adquirir una licencia.", "No se puede imprimir", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Para hacer el PDF más pequeñajo
            var filter = new PdfExportFilter();
            filter.EmbedFonts = false;
            filter.Compress = true;
            filter.KeepOriginalImageResolutionAndQuality = true;

            if (rptManager == null)
                rptManager = new ReportManager();

            try {

                // Each step takes one pair: i = 0 uses data[0] as the name and data[1] as the
                // object, i = 2 uses the next pair, and so on.
                for (int i = 0; i < data.Length; i += 2)
                {
                    rptManager.DataSources.Add(Convert.ToString(data[i]), data[i + 1]);
                }

            var srv = ResolveType.Of<IReportsService>();

            // Obtiene la report definition
            Model.Report report = srv.GetReportFromId(reportId);

            // Obtiene la ReportDefinition del Master
            Model.Report masterReport = srv.GetDefaultMasterReport();

            // If either definition is missing, the method returns before any slot is created, and
            // the finally block still removes the data sources just added.
            if (report == null || masterReport == null)
            {
                MessageBox.Show("No hay informes disponibles (Configuración -> Informes)", "Informes no disponibles", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Carga y ejecuta los reportes
            InlineReportSlot masterReportSlot = new InlineReportSlot();
            InlineReportSlot reportSlot = new InlineReportSlot();
            masterReportSlot.DocumentStream = masterReport.ReportData;
            reportSlot.DocumentStream = report.ReportData;
            // The master is registered under the fixed name "masterTemplate", and both slots are
            // added to the same manager that holds the data sources.
            masterReportSlot.ReportName = "masterTemplate";
            rptManager.Reports.Add(masterReportSlot);
            rptManager.Reports.Add(reportSlot);

            masterReportSlot.LoadReport();
            reportSlot.Document = reportSlot.LoadReport();
            String reportName = reportSlot.Document.Name;
            // The master is loaded after the report so it can copy the report's title, name and
            // first-page paper kind, and is then saved back into its own slot.
            masterReportSlot.Document = masterReportSlot.LoadReport();
            masterReportSlot.Document.Title = reportSlot.Document.Title;
            masterReportSlot.Document.Name = reportSlot.Document.Name;
            masterReportSlot.Document.Pages[0].PaperKind = reportSlot.Document.Pages[0].PaperKind;
            masterReportSlot.SaveReport(masterReportSlot.Document);
            // ContinueRendering keeps rendering after errors and reports each one through
            // RenderingError. The handler sets the shared renderingError flag, which is reset just
            // before rendering so a failure from an earlier call does not stop this one.
            reportSlot.ExceptionMode = PerpetuumSoft.Reporting.Rendering.ExceptionMode.ContinueRendering;
            reportSlot.RenderingError += reportSlot_RenderingError;
            renderingError = false;
            reportSlot.RenderDocument();
            // After a rendering error, any script errors have already been shown by the handler,
            // and no preview or print follows.
            if (renderingError)
                return;

            if (preview)
            {
              
                if (previewForm == null)
                    InitializePreviewForm();

                // The reused form gets the new slot as its source and the report's name as its
                // caption, which replaces the demo caption set at initialization.
                previewForm.ReportViewer.Source = reportSlot;

                previewForm.Text = reportName;
                previewForm.WindowState = FormWindowState.Maximized;
                // ShowDialog blocks until the preview is closed, so the slots are disposed and the
                // manager cleared only after that.
                previewForm.ShowDialog();
                
            }
            else
            {
                PrintReportSlot(reportSlot);
            }

            masterReportSlot.Dispose();
            reportSlot.Dispose();
        
            }
            finally {
                ClearReportManager();
                listSolicitudes = null;
            }
        }

        //exporta el report a PDF
        public static bool ExportRSSPrint(int reportId, string filename, params Object[] data)
        {
            // Export needs a license and otherwise returns false without a message. It also
            // returns false when a definition is missing or rendering fails, and returns true only
            // after the PDF has been written to filename.
            if (!Licenser.IsLicensed())
            {
                return false;
            }
        
            // Para hacer el PDF más pequeñajo
            var filter = new PdfExportFilter();
            filter.EmbedFonts = false;
            filter.Compress = true;
            filter.KeepOriginalImageResolutionAndQuality = true;

            if (rptManager == null)
                rptManager = new ReportManager();

            try {

                // Same name/object pair layout as in LaunchRSSPrint.
                for (int i = 0; i < data.Length; i += 2)
                {
                    rptManager.DataSources.Add(Convert.ToString(data[i]), data[i + 1]);
                }

            var srv = ResolveType.Of<IReportsService>();

            // Obtiene la report definition
            Model.Report report = srv.GetReportFromId(reportId);

            // Obtiene la ReportDefinition del Master
            Model.Report masterReport = srv.GetDefaultMasterReport();

            if (report == null || masterReport == null)
            {
                MessageBox.Show("No hay informes disponibles (Configuración -> Informes)", "Informes no disponibles", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // Carga y ejecuta los reportes
            InlineReportSlot masterReportSlot = new InlineReportSlot();
            InlineReportSlot reportSlot = new InlineReportSlot();
            masterReportSlot.DocumentStream = masterReport.ReportData;
            reportSlot.DocumentStream = report.ReportData;
            masterReportSlot.ReportName = "masterTemplate";
            rptManager.Reports.Add(masterReportSlot);
            rptManager.Reports.Add(reportSlot);

            masterReportSlot.LoadReport();
            reportSlot.Document = reportSlot.LoadReport();
            masterReportSlot.Document = masterReportSlot.LoadReport();
            masterReportSlot.Document.Title = reportSlot.Document.Title;
            masterReportSlot.Document.Name = reportSlot.Document.Name;
            masterReportSlot.Document.Pages[0].PaperKind = reportSlot.Document.Pages[0].PaperKind;
            masterReportSlot.SaveReport(masterReportSlot.Document);
            reportSlot.ExceptionMode = PerpetuumSoft.Reporting.Rendering.ExceptionMode.ContinueRendering;
            reportSlot.RenderingError += reportSlot_RenderingError;
            renderingError = false;
            // Here a ScriptException thrown by RenderDocument is caught, shown and logged, and
            // turned into a false result rather than propagated.
            try
            {
                reportSlot.RenderDocument();
                if (renderingError)
                    return false;
            }
            catch (ScriptException e)
            {
                ProcessScriptException(e);
                return false;
            }

            // Exportar el documento en formato PDF
            filter.EmbedFonts = false;
            filter.Compress = true;
            filter.KeepOriginalImageResolutionAndQuality = true;
            // Writes the rendered document to filename with fonts not embedded, output compressed
            // and images kept at their original quality.
            filter.Export(reportSlot.Document, filename, false);

            masterReportSlot.Dispose();
            reportSlot.Dispose();

            return true;
            }
            finally {
                ClearReportManager();
                listSolicitudes = null;
            }
        }

        /// <summary>
        /// Set by reportSlot_RenderingError and checked right after RenderDocument. Because it is
        /// shared by all calls, each render resets it first.
        /// </summary>
        static bool renderingError = false;

        /// <summary>
        /// Any rendering error marks the run as failed; only script errors also produce a message
        /// and a log entry.
        /// </summary>
        private static void reportSlot_RenderingError(object sender, RenderingErrorEventArgs e)
        {
            renderingError = true;
            if (e.Exception is ScriptException)
                ProcessScriptException(e.Exception as ScriptException);
        }

        /// <summary>
        /// Builds the text from the exception message followed by every non-warning compiler error,
        /// one per line, and shows it to the user. The stack trace is appended afterwards, so it
        /// appears only in the log entry and not in the dialog.
        /// </summary>
        private static void ProcessScriptException(ScriptException exScript)
        {
            StringBuilder errorReportText = new StringBuilder(exScript.Message);

            // Crea un report con errores de compilacion
            errorReportText.AppendLine("RSS Compiler errors:");
            foreach (CompilerError error in exScript.CompilerResults.Errors)
            {
                if (!error.IsWarning)
                {
                    errorReportText.AppendLine(error.ErrorText);
                }
            }
            System.Windows.MessageBox.Show(
                                           "Error while rendering report. Please contact support and send them the following info:\r\n\n" + errorReportText.ToString(),
                                           "Error rendering report",
                                           System.Windows.MessageBoxButton.OK,
                                           MessageBoxImage.Hand);

            errorReportText.AppendLine(exScript.StackTrace);

            LoggingService.Error("PrintHelperClass.LaunchRSSPrint - " + errorReportText.ToString());

        }

        /// <summary>
        /// Hides the designer, save, open and About controls, and fits each loaded document to page
        /// width. Without a license, the caption warns of demo mode and the actions at indexes 0, 2
        /// and 3 are intercepted. With a license, only index 0 is hooked, and its handler checks
        /// the license again on each use.
        /// </summary>
        private static void InitializePreviewForm()
        {
            previewForm = new PreviewForm();
            previewForm.ReportViewer.DocumentLoaded += delegate { previewForm.ReportViewer.Zoom = new PerpetuumSoft.Reporting.View.Zoom(PerpetuumSoft.Reporting.View.ZoomMode.PageWidth); };
            previewForm.ReportViewer.ShowDesigner = false;
            previewForm.ReportViewer.ShowSave = false;
            previewForm.ReportViewer.ShowOpen = false;
            previewForm.KeyPreview = true;
            previewForm.ReportViewer.Actions["About"].Visible = false;

            if (!Licenser.IsLicensed())
            {
                previewForm.Text = "DEMO VERSION. IMPRESION DESHABILITADA";
                previewForm.ReportViewer.Actions[0].Executing += PrintHelperClass_Executing;
                previewForm.ReportViewer.Actions[2].Executing += PrintHelperClass_Executing;
                previewForm.ReportViewer.Actions[3].Executing += PrintHelperClass_Executing;
                return;
            }

            previewForm.ReportViewer.Actions[0].Executing += PrintHelperClass_Executing;

        }

        /// <summary>
        /// While unlicensed, shows the not-allowed message and sets Handled to stop the action;
        /// once a license is present, the action runs normally.
        /// </summary>
        static void PrintHelperClass_Executing(object sender, ExecutingEventArgs e)
        {
            if (!Licenser.IsLicensed())
            {
                string titulo = PrintHelperClass.PRINT_NOTALLOWED_TITLE;
                MessageBox.Show(PRINT_NOTALLOWED_MESSAGE, titulo, MessageBoxButton.OK, MessageBoxImage.Information);
                e.Handled = true;
            }
        }

        private static void SetVisibilityPrintButtons(bool visible)
        {
                // Muestra u oculta los botones de impresión
                previewForm.ReportViewer.Actions[0].Visible = visible;
                previewForm.ReportViewer.Actions[2].Visible = visible;
                previewForm.ReportViewer.Actions[3].Visible = visible;
        }

        /// <summary>
        /// The dialog offers a page range limited to 1 through the page count and preset to all
        /// pages, so a 5-page report offers pages 1 to 5 with From 1 and To 5. Printing starts only
        /// if the user confirms.
        /// </summary>
        private static void PrintReportSlot(InlineReportSlot reportSlot)
        {
            printDoc.Source = reportSlot;
            dlgPrint.Document = printDoc;
            dlgPrint.AllowSomePages = true;
            dlgPrint.PrinterSettings.MinimumPage = 1;
            dlgPrint.PrinterSettings.MaximumPage = reportSlot.Document.Pages.Count ;
            dlgPrint.PrinterSettings.FromPage = 1;
            dlgPrint.PrinterSettings.ToPage = reportSlot.Document.Pages.Count;
            dlgPrint.UseEXDialog = true;

            if (dlgPrint.ShowDialog() == DialogResult.OK)
                printDoc.Print();
        }

        // Lanza Report Custom
        public static void LaunchRSSCustomReport(Dictionary<Object, String> reportSources, String reportDefinition, bool preview)
        {
            // Custom reports take their definition text directly and skip both the master template
            // and the license check. The dictionary maps each data object to its source name, so
            // the value becomes the name and the key becomes the data.
            if (rptManager == null)
                rptManager = new ReportManager();

            try {

            foreach (KeyValuePair<Object, String> source in reportSources)
            {
                rptManager.DataSources.Add(source.Value, source.Key);
            }

            InlineReportSlot reportSlot = new InlineReportSlot();
            reportSlot.DocumentStream = reportDefinition;
            // ThrowException lets a rendering error propagate to the caller instead of being
            // collected, and the finally block still clears the manager.
            reportSlot.ExceptionMode = ExceptionMode.ThrowException;
            rptManager.Reports.Add(reportSlot);

            reportSlot.Document = reportSlot.LoadReport();
            String reportName = reportSlot.Document.Name;
            reportSlot.RenderDocument();

            if (preview)
            {

                // A new preview form is created and disposed for each custom report; it is set up
                // like the shared one but has no license hooks.
                using (PreviewForm frm = new PreviewForm(reportSlot))
                {
                    frm.ReportViewer.DocumentLoaded += delegate { frm.ReportViewer.Zoom = new PerpetuumSoft.Reporting.View.Zoom(PerpetuumSoft.Reporting.View.ZoomMode.PageWidth); };
                    frm.ReportViewer.ShowDesigner = false;
                    frm.ReportViewer.ShowSave = false;
                    frm.ReportViewer.ShowOpen = false;
                    frm.KeyPreview = true;
                    frm.ReportViewer.Actions["About"].Visible = false;
                    frm.WindowState = FormWindowState.Maximized;

                    frm.Text = reportName;
                    frm.ShowDialog();
                }
            }
            else
            {
                PrintReportSlot(reportSlot);
            }

            }
            finally {
                ClearReportManager();
            }
        }

        /// <summary>
        /// Loads the embedded image "bar.bar{valor}.gif", for example valor 3 gives
        /// "SelriVan.images.bar.bar3.gif". It returns null when that resource is missing.
        /// </summary>
        public static Image GetBar(int valor)
        {
            string nombre = string.Format("bar.bar{0}.gif", valor);
            Image imagen = null;

            // A null stream or invalid image data makes Image.FromStream throw an
            // ArgumentException or a subclass of it. That exception is swallowed here.
            try
            {
                // The image reads from its stream for as long as it lives, so the stream is left open.
                System.IO.Stream ms = System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream("SelriVan.images." + nombre);
                imagen = Image.FromStream(ms);
            }
            catch (ArgumentException)
            {
            }

            return imagen;
        }
    }
}
