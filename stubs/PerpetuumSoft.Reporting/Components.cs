// Stand-in for PerpetuumSoft.Reporting's ReportManager and InlineReportSlot: a text report renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using PerpetuumSoft.Reporting.Rendering;

namespace PerpetuumSoft.Reporting.Components
{
    public class ReportManager
    {
        public ReportManager()
        {
            Reports = new ReportCollection(this);
        }

        public Dictionary<string, object> DataSources { get; } = new Dictionary<string, object>();
        public ReportCollection Reports { get; }
    }

    public class ReportCollection : Collection<InlineReportSlot>
    {
        private readonly ReportManager manager;

        internal ReportCollection(ReportManager manager)
        {
            this.manager = manager;
        }

        protected override void InsertItem(int index, InlineReportSlot item)
        {
            item.Manager = manager;
            base.InsertItem(index, item);
        }
    }

    /// <summary>
    /// A report held as template text. Rendering lays the manager's data sources out as text
    /// pages: "{Path,align:format}" prints a data source or a field of the current item,
    /// "@each Path" ... "@end" repeats lines for every item, "@group Line" prints a line only when
    /// it changes, "@page" starts a new page, and "@master Name" puts the named report's lines at
    /// the top of every page.
    /// </summary>
    public class InlineReportSlot : IDisposable
    {
        private const int LinesPerPage = 60;

        private List<Page> pages;
        private List<string> header;
        private string paperKind;
        private bool pageBreak;

        public string DocumentStream { get; set; }
        public string ReportName { get; set; }
        public Document Document { get; set; }
        public ExceptionMode ExceptionMode { get; set; }
        internal ReportManager Manager { get; set; }

        public event EventHandler<RenderingErrorEventArgs> RenderingError;

        public Document LoadReport()
        {
            return Document.Parse(DocumentStream);
        }

        public void SaveReport(Document document)
        {
            DocumentStream = document.ToTemplate();
        }

        /// <summary>
        /// Renders Document (or the loaded template) and puts the rendered pages in its place.
        /// </summary>
        public void RenderDocument()
        {
            var template = Document ?? LoadReport();
            paperKind = template.Pages[0].PaperKind;
            pages = new List<Page>();
            header = new List<string>();
            var master = template.Body.FirstOrDefault(line => line.StartsWith("@master "));
            if (master != null)
            {
                var slot = Manager.Reports.FirstOrDefault(report => report.ReportName == master.Substring(8));
                if (slot == null)
                    Fail("Unknown report " + master.Substring(8));
                else
                    Render(slot.LoadReport().Body, null);
                header = pages.SelectMany(page => page.Lines).ToList();
                pages.Clear();
            }
            Render(template.Body, null);
            if (pages.Count == 0)
                NewPage();
            Document = new Document { Name = template.Name, Title = template.Title };
            Document.Pages.AddRange(pages);
        }

        /// <summary>
        /// This stub opens a plain text box over the template string, unlike the library, which
        /// opens its visual report designer here.
        /// </summary>
        public void DesignTemplate()
        {
            DocumentStream = PerpetuumSoft.Reporting.Windows.Forms.TemplateEditor.Edit(DocumentStream);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the last "@group" line printed, which the caller hands to the next item.
        /// </summary>
        private string Render(List<string> lines, object item, string group = null)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                if (line.StartsWith("@each "))
                {
                    int end = i, depth = 0;
                    do
                    {
                        if (lines[end].StartsWith("@each "))
                            depth++;
                        else if (lines[end] == "@end")
                            depth--;
                    } while (depth > 0 && ++end < lines.Count);
                    var body = lines.GetRange(i + 1, end - i - 1);
                    string last = null;
                    foreach (var child in Evaluate(item, line.Substring(6)) as IEnumerable ?? new object[0])
                        last = Render(body, child, last);
                    i = end;
                }
                else if (line == "@page")
                    pageBreak = true;
                else if (line.StartsWith("@group "))
                {
                    var text = Fill(line.Substring(7), item);
                    if (text != group)
                        Write(text);
                    group = text;
                }
                else if (!line.StartsWith("@"))
                    Write(Fill(line, item));
            }
            return group;
        }

        private string Fill(string line, object item)
        {
            return Regex.Replace(line, @"\{([\w.]+)([^}]*)\}", match => string.Format("{0" + match.Groups[2].Value + "}", Evaluate(item, match.Groups[1].Value)));
        }

        /// <summary>
        /// Outside any "@each" the path starts with a data source name; inside, it starts at the
        /// current item.
        /// </summary>
        private object Evaluate(object item, string path)
        {
            var names = path.Trim().Split('.');
            object value = item;
            int first = 0;
            if (item == null)
            {
                if (!Manager.DataSources.TryGetValue(names[0], out value))
                    return Fail("Unknown data source " + names[0]);
                first = 1;
            }
            for (int i = first; i < names.Length && value != null; i++)
            {
                var property = value.GetType().GetProperty(names[i]);
                if (property == null)
                    return Fail("Unknown field " + names[i] + " in " + value.GetType().Name);
                value = property.GetValue(value);
            }
            return value;
        }

        private object Fail(string message)
        {
            var exception = new ScriptException(message);
            if (ExceptionMode == ExceptionMode.ThrowException)
                throw exception;
            RenderingError?.Invoke(this, new RenderingErrorEventArgs(exception));
            return null;
        }

        private void Write(string text)
        {
            if (pageBreak || pages.Count == 0 || pages[pages.Count - 1].Lines.Count >= LinesPerPage)
                NewPage();
            pages[pages.Count - 1].Lines.Add(text);
        }

        private void NewPage()
        {
            var page = new Page { PaperKind = paperKind };
            page.Lines.AddRange(header);
            pages.Add(page);
            pageBreak = false;
        }
    }
}
