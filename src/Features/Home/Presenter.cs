/*
 * Drives the home screen, which lists the ten most recently updated samples and searches samples
 * by number or by patient text. The constructor builds the model with zeroed counters and empty
 * lists, wires the print and new-sample context-menu items, and subscribes to MuestraUpdated so
 * the recent list reloads after a sample changes. A search first tries an exact sample number when
 * the text is numeric; otherwise, or when that finds nothing, it queries a Lucene patient index,
 * collects distinct patient ids and loads up to 50 samples per patient through NHibernate.
 * Choosing a sample in either list opens the Resultados screen with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using NHibernate;
using NHibernate.Criterion;

using Lucene.Net.Analysis.Core;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;

using SelriVan.Model;
using SelriVan.Model.Repositories;
using SelriVan.Events;
using SelriVan.Infrastructure;

namespace SelriVan.Features.Home
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        public Presenter()
        {
            Model = new Model()
            {
                Hoy = new Observable<int>(0),
                Ayer = new Observable<int>(0),
                EstaSemana = new Observable<int>(0),
                EsteMes = new Observable<int>(0),
                MediaDiaria = new Observable<int>(0),
                MediaSemanal = new Observable<int>(0),
                SearchString = new Observable<string>(string.Empty),
                Muestras = new ObservableCollection<Muestra>(),
                MuestrasSearch = new ObservableCollection<Muestra>()
            };

            // Both lists share one print handler, which tells them apart by which menu item raised
            // the click.
            View.RecentMuestras.PrintContext.Click += new System.Windows.RoutedEventHandler(PrintContext_Click);
            View.SearchMuestras.PrintContext.Click += new RoutedEventHandler(PrintContext_Click);
            // Only the search list offers creating a new sample from a selected one.
            View.SearchMuestras.NuevaMuestraContext.Click += new RoutedEventHandler(NuevaMuestraContext_Click);

            EventPublisher.Register<MuestraUpdated>(OnMuestraUpdated);
        }

        void OnMuestraUpdated(MuestraUpdated muestraUpdated)
        {
            BasicInitialization();
        }

        void PrintContext_Click(object sender, RoutedEventArgs e)
        {
            OnPrint(sender == View.SearchMuestras.PrintContext ? View.SearchMuestras.Muestras : View.RecentMuestras.Muestras);
        }

        void NuevaMuestraContext_Click(object sender, RoutedEventArgs e)
        {
            // Only the first selected item is used; with nothing selected, or an item that is not
            // a Muestra, the handler does nothing.
            var muestraSelected = View.SearchMuestras.Muestras.SelectedItems.Count > 0 ? View.SearchMuestras.Muestras.SelectedItems[0] as Muestra : null;
            if (muestraSelected == null) return;

            // Starts from the repository's default sample and copies just the patient, so
            // EditMuestra opens a new sample for the same patient.
            var muestra = ResolveType.Of<IMuestrasRepository>().GetDefaultMuestra();
            muestra.Paciente = muestraSelected.Paciente;

            Presenters.Show(NavigationService, "EditMuestra", muestra);
        }

        /// <summary>
        /// Prints the selected items in one call; an empty selection returns before the cursor is
        /// changed.
        /// </summary>
        public void OnPrint(System.Windows.Controls.ListBox lista)
        {
            var muestras = new List<Muestra>();

            // Prints the selection of the list whose menu was opened.
            foreach (var item in lista.SelectedItems)
            {
                muestras.Add(item as Muestra);
            }
            if (muestras.Count == 0) return;

            // The finally restores the arrow cursor even when printing throws.
            try
            {
                View.Cursor = Cursors.Wait;
                PrintHelperClass.PrintMuestras(true, muestras);
            }
            finally
            {
                View.Cursor = Cursors.Arrow;
            }
        }

        public void BasicInitialization()
        {
            using (var tx = Session.BeginTransaction())
            {

                // Newest first by UpdatedAt, capped at ten rows.
                var qbResults = Session.QueryOver<Muestra>()
                    .OrderBy(x => x.UpdatedAt).Desc
                    .Take(10)
                    .List<Muestra>();

                // Cleared and refilled in place so the bound view keeps the same collection
                // instance.
                Model.Muestras.Clear();
                foreach(var item in qbResults)
                {
                    Model.Muestras.Add(item);
                }

                tx.Commit();
            }
        }

        public void OnMuestrasListBoxChoosen(Muestra muestraSelected)
        {
            Presenters.Show(NavigationService, "Resultados", muestraSelected);
        }

        public void OnMuestrasSearchListBoxChoosen(Muestra muestraSelected)
        {
            Presenters.Show(NavigationService, "Resultados", muestraSelected);
        }

        public void OnSearch()
        {
            // Blank or whitespace-only text returns before clearing, so the previous results stay
            // on screen.
            if (string.IsNullOrWhiteSpace(Model.SearchString)) return;

            Model.MuestrasSearch.Clear();

            // Text that parses as a long, such as 12345, is first looked up as an exact sample
            // number; the original string is passed, so 0123 is searched as 0123, not 123. Text
            // such as 12a5 goes straight to Lucene.
            long textoNumerico = 0;
            if (long.TryParse(Model.SearchString, out textoNumerico))
            {
                SearchNumeroMuestra(Model.SearchString);
                if (Model.MuestrasSearch.Count > 0) return;
            }

            var stopWatch = System.Diagnostics.Stopwatch.StartNew();

            // Distinct patient ids in the order their first hit appears.
            var pacientes = new List<long>();

            // Do Lucene search
            // The index is read from the folder BootStrapper writes it to.
            using (var directory = Lucene.Net.Store.FSDirectory.Open(System.IO.Path.Combine(PropertyService.Get<string>("IndexFolderName", BootStrapper.GetDefaultIndexFolder()), "Paciente")))
            using (var reader = DirectoryReader.Open(directory))
            {
                IndexSearcher searcher = new IndexSearcher(reader);
                // Matches across the patient's name and identification number and the client's
                // name, phones and e-mail; SimpleAnalyzer splits text at non-letters and
                // lowercases it.
                MultiFieldQueryParser queryParser = new MultiFieldQueryParser(Lucene.Net.Util.LuceneVersion.LUCENE_48,
                    new string[] { "Nombre", "NumeroIdentificacion", "Cliente_Nombre", "Cliente_Apellidos", "Cliente_Telefono1", "Cliente_Telefono2", "Cliente_EMail"}, new SimpleAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48));
                // Lets a query like *ez parse instead of failing.
                queryParser.AllowLeadingWildcard = true;

                Query query;
                try
                {
                    // The appended star makes only the last term a prefix query: juan gar becomes
                    // juan gar*, which matches garcia.
                    query = queryParser.Parse(Model.SearchString + "*");
                }
                catch (ParseException)
                {
                    // Text that is not a valid query, such as an unbalanced bracket or quote.
                    MessageBox.Show("El texto de búsqueda no es válido. Compruebe los paréntesis, corchetes y comillas.", Properties.Resources.Home_SearchSamples, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Every hit: the searcher caps the count at the number of documents.
                var searchHits = searcher.Search(query, int.MaxValue).ScoreDocs;

                if (searchHits.Length > 0)
                {
                    for(int i=0; i < searchHits.Length; i++)
                    {
                        // Each indexed document stores the patient id as text under PacienteId,
                        // and long.Parse expects it to be numeric.
                        long pacienteId = long.Parse(searcher.Doc(searchHits[i].Doc).Get("PacienteId"));

                        // Several fields or documents can point to the same patient, so repeats
                        // are dropped here.
                        if (!pacientes.Contains(pacienteId)) pacientes.Add(pacienteId);
                    }
                }
            }

            var muestras = new List<Muestra>();

            // One query per patient, all inside a single transaction; each patient contributes at
            // most 50 samples, with no ordering requested.
            using (var tx = Session.BeginTransaction())
            {
                foreach (var pacienteId in pacientes)
                {
                    var qbResults = Session.QueryOver<Muestra>()
                        .Where(x => x.Paciente.PacienteId == pacienteId)
                        .Take(50)
                        .List<Muestra>();

                    muestras.AddRange(qbResults);
                }

                tx.Commit();
            }

            // The bound list is filled only after all queries have completed.
            foreach(var muestra in muestras)
            {
                Model.MuestrasSearch.Add(muestra);
            }

            stopWatch.Stop();
        }

        private void SearchNumeroMuestra(string numeroMuestra)
        {
            using (var tx = Session.BeginTransaction())
            {
                var qbResults = Session.QueryOver<Muestra>()
                    .Where(x => x.NumeroMuestra == numeroMuestra)
                    .SingleOrDefault();

                tx.Commit();

                // SingleOrDefault gives null when no sample has that number, which leaves the
                // results empty so the Lucene search runs.
                if (qbResults != null && qbResults.NumeroMuestra == numeroMuestra)
                {
                    Model.MuestrasSearch.Add(qbResults);
                }
            }
        }
    }
}
