// Stand-in for PerpetuumSoft.Reporting's document, page and rendering-error types.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;

namespace PerpetuumSoft.Reporting.Rendering
{
    public enum ExceptionMode
    {
        ThrowException,
        ContinueRendering
    }

    /// <summary>
    /// A template (Body holds its lines) or, once rendered, the text pages of a report.
    /// </summary>
    public class Document
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public List<Page> Pages { get; } = new List<Page>();
        internal List<string> Body { get; } = new List<string>();

        /// <summary>
        /// Reads a template: "@name", "@title" and "@paper" lines give the document's settings,
        /// every other line is the body.
        /// </summary>
        internal static Document Parse(string template)
        {
            var document = new Document();
            var page = new Page();
            document.Pages.Add(page);
            foreach (var line in (template ?? string.Empty).Replace("\r", string.Empty).TrimEnd('\n').Split('\n'))
            {
                if (line.StartsWith("@name "))
                    document.Name = line.Substring(6);
                else if (line.StartsWith("@title "))
                    document.Title = line.Substring(7);
                else if (line.StartsWith("@paper "))
                    page.PaperKind = line.Substring(7);
                else
                    document.Body.Add(line);
            }
            return document;
        }

        internal string ToTemplate()
        {
            var settings = new[] { "@name " + Name, "@title " + Title, "@paper " + Pages[0].PaperKind };
            return string.Join("\n", settings.Concat(Body));
        }
    }

    public class Page
    {
        public string PaperKind { get; set; }
        public List<string> Lines { get; } = new List<string>();
    }

    public class RenderingErrorEventArgs : EventArgs
    {
        public RenderingErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    /// <summary>
    /// A template field that cannot be evaluated. The compiler results are built when asked for.
    /// </summary>
    public class ScriptException : Exception
    {
        public ScriptException(string message) : base(message)
        {
        }

        public CompilerResults CompilerResults
        {
            get
            {
                var results = new CompilerResults(null);
                results.Errors.Add(new CompilerError(null, 0, 0, null, Message));
                return results;
            }
        }
    }
}
