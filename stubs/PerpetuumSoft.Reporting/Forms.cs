// Stand-in for PerpetuumSoft.Reporting's preview form, report viewer, print document and template designer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using PerpetuumSoft.Reporting.Components;
using PerpetuumSoft.Reporting.Export.Pdf;
using PerpetuumSoft.Reporting.View;

namespace PerpetuumSoft.Reporting.View
{
    public enum ZoomMode
    {
        PageWidth
    }

    public class Zoom
    {
        public Zoom(ZoomMode mode)
        {
            Mode = mode;
        }

        public ZoomMode Mode { get; }
    }

    public class ExecutingEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    /// <summary>
    /// A viewer tool button: the work runs unless an Executing handler sets Handled.
    /// </summary>
    public class ViewerAction
    {
        private readonly ToolStripButton button;
        private readonly Action work;

        internal ViewerAction(ToolStripButton button, Action work)
        {
            this.button = button;
            this.work = work;
            button.Click += delegate
            {
                var args = new ExecutingEventArgs();
                Executing?.Invoke(this, args);
                if (!args.Handled)
                    work();
            };
        }

        public string Name => button.Text;
        public bool Visible { get => button.Available; set => button.Available = value; }

        public event EventHandler<ExecutingEventArgs> Executing;
    }

    public class ActionCollection : List<ViewerAction>
    {
        public ViewerAction this[string name] => Find(action => action.Name == name);
    }
}

namespace PerpetuumSoft.Reporting.Windows.Forms
{
    /// <summary>
    /// Shows the rendered pages as text. Actions: 0 Print, 1 About, 2 QuickPrint, 3 Export (PDF).
    /// The viewer has no designer, save or open buttons for ShowDesigner, ShowSave and ShowOpen.
    /// </summary>
    public class ReportViewer : UserControl
    {
        private readonly ToolStrip toolStrip = new ToolStrip();
        private readonly TextBox text = new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10) };
        private InlineReportSlot source;
        private Zoom zoom;

        public ReportViewer()
        {
            Add("Print", () =>
            {
                using (var dialog = new PrintDialog { Document = new ReportPrintDocument { Source = source }, UseEXDialog = true })
                    if (dialog.ShowDialog() == DialogResult.OK)
                        dialog.Document.Print();
            });
            Add("About", () => MessageBox.Show(source.Document.Name + ": " + source.Document.Pages.Count + " pages", "About"));
            Add("QuickPrint", () => new ReportPrintDocument { Source = source }.Print());
            Add("Export", () =>
            {
                using (var dialog = new SaveFileDialog { Filter = "PDF|*.pdf", FileName = source.Document.Name })
                    if (dialog.ShowDialog() == DialogResult.OK)
                        new PdfExportFilter().Export(source.Document, dialog.FileName, false);
            });
            Controls.Add(text);
            Controls.Add(toolStrip);
            Dock = DockStyle.Fill;
        }

        public ActionCollection Actions { get; } = new ActionCollection();
        public bool ShowDesigner { get; set; }
        public bool ShowSave { get; set; }
        public bool ShowOpen { get; set; }

        public event EventHandler DocumentLoaded;

        public InlineReportSlot Source
        {
            get => source;
            set
            {
                source = value;
                if (Created)
                    LoadDocument();
            }
        }

        public Zoom Zoom
        {
            get => zoom;
            set
            {
                zoom = value;
                ApplyZoom();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            LoadDocument();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ApplyZoom();
        }

        private void Add(string name, Action work)
        {
            var button = new ToolStripButton(name);
            toolStrip.Items.Add(button);
            Actions.Add(new ViewerAction(button, work));
        }

        private void LoadDocument()
        {
            var rule = Environment.NewLine + new string('=', 80) + Environment.NewLine;
            // This stub shows the pages as plain text lines separated by rules of equals signs,
            // unlike the library's viewer, which draws the rendered pages.
            text.Text = string.Join(rule, source.Document.Pages.Select(page => string.Join(Environment.NewLine, page.Lines)));
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Page width fits a line of 86 monospaced characters (about 0.6 em each) across the box.
        /// </summary>
        private void ApplyZoom()
        {
            if (zoom != null && zoom.Mode == ZoomMode.PageWidth && text.ClientSize.Width > 0)
                text.Font = new Font(FontFamily.GenericMonospace, text.ClientSize.Width / (86 * 0.6f), GraphicsUnit.Pixel);
        }
    }

    public class PreviewForm : Form
    {
        public PreviewForm()
        {
            Width = 900;
            Height = 700;
            Controls.Add(ReportViewer);
        }

        public PreviewForm(InlineReportSlot slot) : this()
        {
            ReportViewer.Source = slot;
        }

        public ReportViewer ReportViewer { get; } = new ReportViewer();
    }

    /// <summary>
    /// Prints the source's rendered pages, or the page range chosen in the print dialog.
    /// </summary>
    public class ReportPrintDocument : PrintDocument
    {
        private int page;
        private int last;

        public InlineReportSlot Source { get; set; }

        protected override void OnBeginPrint(PrintEventArgs e)
        {
            bool somePages = PrinterSettings.PrintRange == PrintRange.SomePages;
            page = somePages ? PrinterSettings.FromPage - 1 : 0;
            last = somePages ? Math.Min(PrinterSettings.ToPage, Source.Document.Pages.Count) : Source.Document.Pages.Count;
            DocumentName = Source.Document.Name;
            base.OnBeginPrint(e);
        }

        protected override void OnPrintPage(PrintPageEventArgs e)
        {
            using (var font = new Font(FontFamily.GenericMonospace, 10))
            {
                float y = e.MarginBounds.Top;
                foreach (var line in Source.Document.Pages[page].Lines)
                {
                    e.Graphics.DrawString(line, font, Brushes.Black, e.MarginBounds.Left, y);
                    y += font.GetHeight(e.Graphics);
                }
            }
            e.HasMorePages = ++page < last;
            base.OnPrintPage(e);
        }
    }

    /// <summary>
    /// Edits a template's text in a window; Cancel keeps the template as it was.
    /// </summary>
    internal static class TemplateEditor
    {
        public static string Edit(string template)
        {
            using (var form = new Form { Text = "Template", Width = 800, Height = 600 })
            {
                var box = new TextBox { Multiline = true, AcceptsReturn = true, AcceptsTab = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 10), Lines = (template ?? string.Empty).Replace("\r", string.Empty).Split('\n') };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
                buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
                buttons.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK });
                form.Controls.Add(box);
                form.Controls.Add(buttons);
                return form.ShowDialog() == DialogResult.OK ? string.Join("\n", box.Lines) : template;
            }
        }
    }
}
