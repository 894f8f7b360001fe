/*
 * Drives the test editor. It loads a Tecnica by code, edits its reference ranges per species in an
 * observable copy, and saves it on a background worker. Initialize replaces the Model but keeps
 * the species list and the AllowEditing flag, so existing bindings keep working. OnSave validates
 * every range, disables editing and starts the worker. PerformActualSave copies the edited ranges
 * onto the entity and saves it, and CompleteSave re-enables editing and goes back only when the
 * session is no longer dirty.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using NHibernate.Linq;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model;

namespace SelriVan.Features.EditPrueba
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        private readonly BackgroundWorker saveBackgroundWorker;
        /// <summary>
        /// Set when Initialize loads a test that has a code; it decides whether TecnicaUpdated
        /// reports Updated or Added.
        /// </summary>
        private bool isEditing;

        public Observable<bool> AllowDeletingValorReferencia { get; set; }

        public Presenter()
        {
            saveBackgroundWorker = new BackgroundWorker();
            saveBackgroundWorker.DoWork += (sender, args) => PerformActualSave();
            saveBackgroundWorker.RunWorkerCompleted += (sender, args) => CompleteSave();
            // Default Model for a new test in group Bioquímica. AllowEditing starts true, so Save
            // and Cancel are enabled.
            Model = new Model { Tecnica = new Tecnica { Grupo = "Bioquímica" }, AllowEditing = new Observable<bool>(true) };
            Model.ValoresReferencia = new ObservableCollection<ValorReferencia>(Model.Tecnica.ValoresReferencia);
            Model.Especies = new ObservableCollection<Especie>();

            AllowDeletingValorReferencia = new Observable<bool>(false);
            // Refreshes the species list whenever species change elsewhere.
            EventPublisher.Register<EspecieUpdated>(BindEspecies);
        }

        public void BasicInitialization()
        {
            BindEspecies(null);
        }

        /// <summary>
        /// Detaches the species combo's SelectedValue binding while the list is cleared and
        /// refilled, then reattaches it, so emptying the items cannot write an empty selection
        /// through the binding. The argument is unused, so null is accepted.
        /// </summary>
        private void BindEspecies(EspecieUpdated especieUpdated)
        {
            Binding selectedValueEspecie = BindingOperations.GetBinding(View.EditValorReferenciaEspecie, Selector.SelectedValueProperty);
            BindingOperations.ClearBinding(View.EditValorReferenciaEspecie, Selector.SelectedValueProperty);
            Model.Especies.Clear();
            foreach (Especie especie in Session.CreateQuery("from Especie").List<Especie>())
            {
                Model.Especies.Add(especie);
            }
            BindingOperations.SetBinding(View.EditValorReferenciaEspecie, Selector.SelectedValueProperty, selectedValueEspecie);
        }

        /// <summary>
        /// Loads the test by primary key, wraps its ranges in a new observable copy and disables
        /// the code box.
        /// </summary>
        public void Initialize(string tecnicaId)
        {
            Tecnica tecnica;
            using (var transaction = Session.BeginTransaction())
            {
                tecnica = Session.Get<Tecnica>(tecnicaId);
                transaction.Commit();
            }
            if (!string.IsNullOrEmpty(tecnica.Codigo))
            {
                isEditing = true;
            }
            Model = new Model
            {
                Tecnica = tecnica,
                ValoresReferencia = new ObservableCollection<ValorReferencia>(tecnica.ValoresReferencia),
                Especies = Model.Especies,
                AllowEditing = Model.AllowEditing
            };
            Model.AllowEditing.Value = true;
            View.TecnicasForm.Codigo.IsEnabled = false;
        }

        public Fact CanDeleteValorReferencia
        {
            get { return new Fact(AllowDeletingValorReferencia, () => AllowDeletingValorReferencia); }
        }

        /// <summary>
        /// Delete is enabled only while at least one range row is selected.
        /// </summary>
        public void OnValoresReferenciaSelected(object item)
        {
            AllowDeletingValorReferencia.Value = View.ValoresReferencia.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Removes only the grid's current SelectedItem, from both the entity set and the display
        /// copy.
        /// </summary>
        public void OnDeleteValorReferencia()
        {
            ValorReferencia valorReferenciaSeleccionado = View.ValoresReferencia.SelectedItem as ValorReferencia;
            Model.Tecnica.ValoresReferencia.Remove(valorReferenciaSeleccionado);
            Model.ValoresReferencia.Remove(valorReferenciaSeleccionado);
        }

        /// <summary>
        /// The new range starts at 0–0 and goes only into the display copy; PerformActualSave moves
        /// it onto the entity. Selecting it moves the grid to the new row.
        /// </summary>
        public void OnAddValorReferencia()
        {
            var nuevoValorReferencia = new ValorReferencia { Tecnica = Model.Tecnica, MinValor = 0m, MaxValor = 0m };
            Model.ValoresReferencia.Add(nuevoValorReferencia);
            View.ValoresReferencia.SelectedItem = nuevoValorReferencia;
        }

        public void OnEditValorReferenciaEspecieSelected(object item)
        {
            // Only refresh the list when selection has happened on the Datagrid
            if (View.EditValorReferenciaEspecie.IsKeyboardFocusWithin)
            {
                var valoresReferencia = View.ValoresReferencia.ItemsSource as CollectionView;
                if (valoresReferencia == null)
                {
                    return;
                }
                // Defers the view refresh so that the clear and the add cause a single regroup by
                // Especie.
                using (valoresReferencia.DeferRefresh())
                {
                    valoresReferencia.GroupDescriptions.Clear();
                    valoresReferencia.GroupDescriptions.Add(new PropertyGroupDescription("Especie"));
                }
            }
        }

        public void OnEditEspecie()
        {
            Presenters.Show(NavigationService, "Configuracion.Especies");
        }

        /// <summary>
        /// Runs whether or not the save succeeded. If the session is still dirty, the screen stays
        /// open with editing re-enabled so the user can retry.
        /// </summary>
        private void CompleteSave()
        {
            Model.AllowEditing.Value = true;

            if (!Session.IsDirty())
            {
                EventPublisher.Publish(new TecnicaUpdated() { Id = Model.Tecnica.Codigo, Action = isEditing ? UpdateAction.Updated : UpdateAction.Added }, this);
                NavigationService.GoBack();
            }
        }

        private void PerformActualSave()
        {
            // Remove and add, it avoids keeping items that fail validation
            Model.Tecnica.ValoresReferencia.Clear();
            // The entity ends up holding exactly the ranges in the display copy, including rows
            // added in the grid.
            Model.Tecnica.ValoresReferencia.UnionWith(Model.ValoresReferencia);

            using (var transaction = Session.BeginTransaction())
            {
                try
                {
                    Session.Save(Model.Tecnica);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // A unique-key failure on Codigo gets its own message; any other failure shows
                    // the error itself.
                    if (ex.InnerException != null && ex.InnerException.Message.Contains("UNIQUE constraint failed: Tecnicas.Codigo"))
                    {
                        MessageBox.Show("El código de la prueba ya está usado", "No se puede guardar la prueba", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        MessageBox.Show(ex.Message, "No se puede guardar la prueba", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        public void OnCancel()
        {
            NavigationService.GoBack();
        }

        /// <summary>
        /// Save and Cancel both follow AllowEditing, so both are disabled while the worker is
        /// saving.
        /// </summary>
        public Fact CanSave
        {
            get { return new Fact(Model.AllowEditing, () => Model.AllowEditing); }
        }

        public Fact CanCancel
        {
            get { return new Fact(Model.AllowEditing, () => Model.AllowEditing); }
        }

        /// <summary>
        /// Stops at the first range whose limits fail AreLimitsOk and names its species and limits.
        /// Otherwise it disables editing before starting the worker, so no second run can start
        /// while it is busy.
        /// </summary>
        public void OnSave()
        {
            foreach (ValorReferencia valorReferencia in Model.ValoresReferencia)
            {
                if (valorReferencia.AreLimitsOk == false)
                {
                    MessageBox.Show(string.Format("Los límites de referencia {0} ({1} - {2}) no son válidos.", valorReferencia.Especie, valorReferencia.MinValor, valorReferencia.MaxValor),
                                    "No se pueden guardar los cambios", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            Model.AllowEditing.Value = false;
            saveBackgroundWorker.RunWorkerAsync();
        }

        public override void Dispose()
        {
            saveBackgroundWorker.Dispose();
            base.Dispose();
        }
    }
}
