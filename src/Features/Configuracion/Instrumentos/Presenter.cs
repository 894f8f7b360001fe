/*
 * Manages instruments and their test mappings. Load reads every instrument, attaches each one's
 * image from CommHelper, and replaces the Model with the result. Selecting an instrument sets the
 * enable flag, the toggle button caption and the visibility of the config section.
 * OnEnableInstrument flips Enabled, saves it, publishes InstrumentoUpdated and reapplies the
 * selection logic. Tests are added and removed only in memory; OnGoBack saves every instrument,
 * flushes the session, navigates back and then publishes an update for the selected instrument.
 */
using System.Windows;
using System.Windows.Controls;
using SelriVan.Comm;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Properties;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Media.Imaging;


namespace SelriVan.Features.Configuracion.Instrumentos
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        public Observable<Visibility> ConfigVisibility { get; set; }
		/// <summary>
		/// True only while an instrument is selected; it drives CanEnableInstrument.
		/// </summary>
		public Observable<bool> AllowEnableInstrumet { get; set; }
		public Fact CanEnableInstrument
        {
            get { return new Fact(AllowEnableInstrumet, () => AllowEnableInstrumet); }
        }
        #region Constructors

        public Presenter()
        {
            AllowEnableInstrumet = new Observable<bool>(false);
        }

        #endregion

        #region Events Triggered

        public void OnLoaded()
        {

        }

        public void BasicInitialization()
        {
            Load();
        }

        /// <summary>
        /// One transaction spans both the query and the image building. Model is replaced here
        /// rather than filled in place.
        /// </summary>
        private void Load()
        {
            using (var tx = Session.BeginTransaction())
            {

                IList<Instrumento> instrumentos = Session.CreateCriteria<Instrumento>().List<Instrumento>();

                foreach (var instrumento in instrumentos)
                {
                    // CacheOption OnLoad reads the whole stream during EndInit, so the stream is
                    // closed right after it.
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = CommHelper.GetInstrumentModel(instrumento.ModeloId, instrumento).GetImageStream();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.EndInit();
                    bi.StreamSource.Dispose();

                    instrumento.InstrumentImage = bi;
                }
               

                Model = new Model { Instrumentos = new ObservableCollection<Instrumento>(instrumentos) };
                tx.Commit();
            }
        }

        public void OnInstrumentosSelected(object item)
        {
            var selectedInstrument = View.Instrumentos.SelectedItem as Instrumento;
            // With no selection the command is disabled, and the caption and config section keep
            // their previous state.
            AllowEnableInstrumet.Value = selectedInstrument != null;
            if (selectedInstrument != null)
            {
                // An enabled instrument shows the Disable caption and its config section; a
                // disabled one shows Enable and hides the section.
                View.EnableInstrument.Content = selectedInstrument.Enabled ? Resources.Instruments_Disable : Resources.Instruments_Enable;
                View.ConfigSection.Visibility = selectedInstrument.Enabled ? Visibility.Visible : Visibility.Collapsed;
            }


        }

        public void OnEnableInstrument()
        {
            var selectedInstrument = View.Instrumentos.SelectedItem as Instrumento;
            selectedInstrument.Enabled = !selectedInstrument.Enabled;
            using (var tx = Session.BeginTransaction())
            {
                Session.Save(selectedInstrument);
                tx.Commit();
            }

            EventPublisher.Publish(new InstrumentoUpdated { ModeloId = (View.Instrumentos.SelectedItem as Instrumento).ModeloId }, this);
            // Passing null is fine because the handler re-reads the view's selection, so the
            // caption and section match the new Enabled value.
            OnInstrumentosSelected(null);
        }

        /// <summary>
        /// Adds a test row with placeholder codes to the selected instrument's Pruebas only.
        /// Nothing is written to the session here.
        /// </summary>
        public void OnAddPrueba()
        {
            var instrumento = View.Instrumentos.SelectedItem as Instrumento;
            var newPrueba = new InstrumentoTecnica
                            {
                                CodigoTecnicaInstrumento = "???",
                                CodigoTecnicaSelriVan = "???",
                                Instrumento = instrumento,
                                
                            };
            instrumento.Pruebas.Add(newPrueba);
            // The refresh redraws the grid with the new row, and BringItemIntoView then scrolls to
            // it.
            View.ConfigControl.dataGridControl1.Items.Refresh();
            View.ConfigControl.dataGridControl1.BringItemIntoView(newPrueba);
        }

        public void OnDelPrueba()
        {
            var instrumento = View.Instrumentos.SelectedItem as Instrumento;
            // Removes each selected grid row from the instrument's Pruebas. The removals are
            // persisted only when OnGoBack saves the instruments.
            foreach (var item in View.ConfigControl.dataGridControl1.SelectedItems)
            {
                instrumento.Pruebas.Remove(item as InstrumentoTecnica);
            }
            View.ConfigControl.dataGridControl1.Items.Refresh();
        }


        public void OnGoBack()
        {
            using (var tx = Session.BeginTransaction())
            {
                foreach (var instrument in Model.Instrumentos)
                {
                    Session.Save(instrument);                  
                }
                tx.Commit();               
            }
			// Flushing pushes any pending session changes before the screen is left.
			Session.Flush();
			NavigationService.GoBack();


            // Only the selected instrument's model is announced; other instruments saved above
            // publish no event.
            if (View.Instrumentos.SelectedItem != null)
            {
                EventPublisher.Publish(new InstrumentoUpdated { ModeloId = (View.Instrumentos.SelectedItem as Instrumento).ModeloId }, this);
            }

        }

        #endregion
    }
}
