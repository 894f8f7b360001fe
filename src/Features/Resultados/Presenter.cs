/*
 * Shows the samples (Muestra) dated on one calendar day, with the selected sample's results, and
 * handles deleting, printing, emailing, unifying and editing them. BasicInitialization registers
 * for MuestraUpdated, wires the calendar and loads the day. Each date change then calls Load,
 * which clears and refills Model.Muestras for that day. The static lastDate carries the chosen day
 * between presenter instances. InitializeMuestra sets selectMuestraAfterLoadingDate, which is
 * selected again after each load. BindSelectedMuestra evicts a sample from the NHibernate session
 * and reloads it, so the list holds fresh data after edits or unification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Services;
using System.Linq;
using SelriVan.Properties;
using System.Windows.Controls;

namespace SelriVan.Features.Resultados
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        /// <summary>
        /// Static, so the day survives when this screen is left and a new presenter is created;
        /// MinValue means no day has been chosen yet.
        /// </summary>
        private static DateTime lastDate;
        /// <summary>
        /// Sample to select again after each Load; only InitializeMuestra sets it.
        /// </summary>
        private Muestra selectMuestraAfterLoadingDate;
        /// <summary>
        /// Day whose samples are in the list. After Load it is a date without time when the
        /// calendar has one. RefreshList uses it to ignore samples of other days.
        /// </summary>
        private DateTime dateLoaded;

        public Presenter()
        {
            // The model is built here, so its collections exist before BasicInitialization or
            // InitializeMuestra use them.
            Model =
                new Model
                    {
                        SelectedMuestra = new Observable<Muestra>(),
                        Muestras = new ObservableCollection<Muestra>(),
                        AllowDeleting = new Observable<bool>(false)
                    };

            // Each context menu item just calls the matching public On method; the first item of
            // the results grid menu opens the correction factor.
            View.MuestrasList.PrintContext.Click += PrintContext_Click;
            View.MuestrasList.EmailContext.Click += EmailContext_Click;
            View.MuestrasList.UnifyContext.Click += UnifyContext_Click;
            (View.gridResultados.ContextMenu.Items[0] as MenuItem).Click += FactorContext_Click;
        }


        private void PrintContext_Click(object sender, RoutedEventArgs e)
        {
            OnPrint();
        }
        
        private void UnifyContext_Click(object sender, RoutedEventArgs e)
        {
            OnUnify();
        }

        private void FactorContext_Click(object sender, RoutedEventArgs e)
        {
            OnFactor();
        }

        private void EmailContext_Click(object sender, RoutedEventArgs e)
        {
            OnEmail();
        }


        public void InitializeMuestra(Muestra muestraAMostrar)
        {
            // Stores the sample's date as the day to show and remembers the sample so that Load
            // selects it again. BindSelectedMuestra then selects it at once if it is already in
            // the list.
            lastDate = muestraAMostrar.Fecha;
            View.calendarControl.SelectedDate = lastDate;
            this.selectMuestraAfterLoadingDate = muestraAMostrar;
            BindSelectedMuestra(this.selectMuestraAfterLoadingDate.MuestraId);
        }

        private void View_EntityValueChanged(object sender, EntityValueChangedArgs e)
        {
            // Only Resultado edits are handled: the owning sample recomputes its values before it
            // is saved in a transaction.
            var res = e.Item as Resultado;
            if (res != null)
            {
                res.Muestra.Recalcular();
                using (var tx = Session.BeginTransaction())
                {
                    // Saves the instance held in the list; the grid shows only the sample selected
                    // in that list, so IndexOf finds it.
                    Session.Save(Model.Muestras[Model.Muestras.IndexOf(res.Muestra)]);

                    tx.Commit();
                }
            }
        }

        public void BasicInitialization()
        {
            EventPublisher.Register<MuestraUpdated>(RefreshList);
            View.EntityValueChanged += View_EntityValueChanged;
            // Binds the private calendarControl_SelectedDatesChanged method by its name at run
            // time, so renaming that method makes CreateDelegate throw here.
            var action =
                Delegate.CreateDelegate(typeof (Action), this, "calendarControl_SelectedDatesChanged");
            // The date is set before the handler is attached, so this assignment does not trigger
            // Load; Load is called explicitly below. A remembered lastDate takes precedence over
            // today.
            View.calendarControl.SelectedDate = lastDate != DateTime.MinValue ? lastDate : DateTime.Now;
            View.calendarControl.SelectedDatesChanged += (sender, args) => { action.DynamicInvoke(); };
            Load();
        }

        private void calendarControl_SelectedDatesChanged()
        {
            Load();
        }


        private void RefreshList(MuestraUpdated m)
        {
            switch (m.Action)
            {
                case UpdateAction.Added:
                    // A sample dated on another day does not belong to the day shown.
                    if (m.Fecha.Date != dateLoaded.Date)
                    {
                        break;
                    }
                    // The new sample is read from the session and appended. It becomes selected
                    // only when nothing else is selected, so an existing selection is kept.
                    using (var tx = Session.BeginTransaction())
                {
                    var mp = Session.Get<Muestra>(m.Id);
                    Model.Muestras.Add(mp);
                    tx.Commit();
                    if (View.MuestrasList.Muestras.SelectedItems.Count == 0)
                    {
                        View.MuestrasList.Muestras.SelectedItem = mp;
                    }
                }
                break;
                case UpdateAction.Updated:
                {
                    // Reloads the updated sample from the database and selects it; a sample that
                    // is not in the current list is not added.
                    BindSelectedMuestra(m.Id);
                }
                break;
                // Deleted events change nothing here; OnDelete removes its own samples from the
                // list.
                case UpdateAction.Deleted:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void BindSelectedMuestra(long id)
        {
            // Evicting the session's copy first makes the later Get read from the database instead
            // of returning the cached instance.
            Session.Evict(Session.Get<Muestra>(id));
            for (int i = 0; i < Model.Muestras.Count; i++)
            {
                if (Model.Muestras[i].MuestraId == id)
                {
                    // The list entry and its patient are evicted too. If eviction throws
                    // KeyNotFoundException, the whole session is cleared instead, which detaches
                    // every loaded entity.
                    try
                    {
                        Session.Evict(Model.Muestras[i].Paciente);
                        Session.Evict(Model.Muestras[i]);
                    }
                    catch (KeyNotFoundException)
                    {
                        Session.Clear();
                    }
                    // Replacing by index keeps the sample at the same list position while the list
                    // shows the fresh instance; only the first match is handled.
                    Model.Muestras[i] = Session.Get<Muestra>(id);
                    View.MuestrasList.Muestras.SelectedItem = Model.Muestras[i];
                    return;
                }
            }
        }

        /// <summary>
        /// Deleting and printing share the AllowDeleting flag, which OnMuestrasListBoxSelected sets
        /// while at least one sample is selected.
        /// </summary>
        public Fact CanDelete
        {
            get { return new Fact(Model.AllowDeleting, () => Model.AllowDeleting); }
        }
        public Fact CanPrint
        {
            get { return new Fact(Model.AllowDeleting, () => Model.AllowDeleting); }
        }


        private void Load()
        {
            // On the first load the day defaults to now; a calendar date, when present, replaces
            // it and is cut to midnight.
            if (dateLoaded == DateTime.MinValue)
                dateLoaded = DateTime.Now;
            dateLoaded =
                View.calendarControl.SelectedDate.HasValue
                    ? View.calendarControl.SelectedDate.Value.Date
                    : dateLoaded;

            // End of day is one second before the next midnight. When dateLoaded is midnight of a
            // day D, the range runs from D 00:00:00 to D 23:59:59, and Between includes both ends.
            var hasta =
                dateLoaded.Date.AddDays(1).Subtract(new TimeSpan(0, 0, 1));

            // Pending changes are flushed before the query so the reloaded samples reflect them.
            Session.Flush();
            using (var tx = Session.BeginTransaction())
            {
                // Patients are fetched by a join in the same query, so showing them needs no
                // further query per sample.
                var muestras = Session.CreateCriteria<Muestra>()
                    .Add(Restrictions.Between("Fecha", dateLoaded, hasta))
                    .SetFetchMode("Paciente", FetchMode.Join)
                    .List<Muestra>();

                // The same collection is cleared and refilled, so bindings to Model.Muestras stay
                // attached. The selection is lost, so delete and print are disabled.
                Model.Muestras.Clear();

                foreach (var muestra in muestras)
                {
                    Model.Muestras.Add(muestra);
                }

                Model.AllowDeleting.Value = false;
                tx.Commit();
            }

            // After every reload, the sample from InitializeMuestra is selected again if it is
            // among the loaded ones.
            if (selectMuestraAfterLoadingDate != null)
            {
                BindSelectedMuestra(selectMuestraAfterLoadingDate.MuestraId);
            }
        }

        public void OnDelete()
        {
            if (
                MessageBox.Show(Resources.Results_Delete_Confirmation_Message, Resources.Results_Delete_Confirmation_Title,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // Selected samples are copied first because removing them from Model.Muestras changes
            // the selection being iterated.
            List<Muestra> eliminarDeViewModel = new List<Muestra>();

            foreach (var item in View.MuestrasList.Muestras.SelectedItems)
            {
                eliminarDeViewModel.Add(item as Muestra);
            }
            // With no selection there is nothing to delete, even though the user has already
            // confirmed.
            if (eliminarDeViewModel.Count < 1)
            {
                return;
            }

            using (var tx = Session.BeginTransaction())
            {
                // All deletes share one transaction, which is committed after the loop.
                foreach (var item in eliminarDeViewModel)
                {
                    Session.Delete(item);
                    Model.Muestras.Remove(item);
                }

                tx.Commit();
                Model.AllowDeleting.Value = false;
            }
        }

        public void OnCreateNew()
        {
            // Id 0 opens the editor for a new sample.
            Infrastructure.Presenters.Show(NavigationService, "EditMuestra", 0);
        }

        public void OnPrint()
        {
            // All selected samples go to a single print call; an empty selection is passed as an
            // empty list.
            List<Muestra> imprimir = new List<Muestra>();

            foreach (var item in View.MuestrasList.Muestras.SelectedItems)
            {
                imprimir.Add(item as Muestra);
            }

            try
            {
                // The wait cursor is restored in finally, even if printing throws.
                this.View.Cursor = System.Windows.Input.Cursors.Wait;
                PrintHelperClass.PrintMuestras(true, imprimir);
            }
            finally
            {
                this.View.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        public void OnEmail()
        {
            // Emailing needs exactly one selected sample; otherwise the user is asked to select
            // one.
            if (View.MuestrasList.Muestras.SelectedItems.Count != 1)
            {
                MessageBox.Show("Seleccione una muestra", "Enviar por email", MessageBoxButton.OK,
                                MessageBoxImage.Information);
                return;
            }
            Muestra enviar = View.MuestrasList.Muestras.SelectedItem as Muestra;
            if (enviar == null)
            {
                return;
            }
            Infrastructure.Presenters.Show(NavigationService, "Email", enviar);
        }

        public void OnUnify()
        {
            // Unifying needs at least two selected samples.
            if (View.MuestrasList.Muestras.SelectedItems.Count < 2)
            {
                return;
            }
            var unificar = new List<Muestra>();
            foreach (var item in View.MuestrasList.Muestras.SelectedItems)
            {
                unificar.Add(item as Muestra);
            }
            try
            {
                this.View.Cursor = System.Windows.Input.Cursors.Wait;
                var service = new UnificarMuestrasService(Session);
                // The service merges the samples into one. Samples whose NumeroMuestra differs
                // from the result leave the list, and the kept one is reloaded and selected. If
                // Unificar throws UnificarMuestrasException, its message is shown and no sample is
                // removed.
                var unificada = service.Unificar(unificar);
                foreach (var muestra in unificar)
                {
                    if (muestra.NumeroMuestra != unificada.NumeroMuestra)
                    {
                        Model.Muestras.Remove(muestra);
                    }
                }

                BindSelectedMuestra(unificada.MuestraId);
            }
            catch (UnificarMuestrasService.UnificarMuestrasException ex)
            {
                MessageBox.Show(ex.Message, "Unificar muestras", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.View.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        public void OnFactor()
        {
            // Obtenemos la prueba seleccionada
            var resultado = View.gridResultados.SelectedItem as Resultado;
            if (resultado == null)
            {
                return;
            }
            var tecnica = resultado.Prueba;

            // Obtenemos la fecha de la muestra
            var muestra = View.MuestrasList.Muestras.SelectedItem as Muestra;

            // The technique code and the selected sample's date are passed to the correction
            // factor screen.
            Infrastructure.Presenters.Show(NavigationService, "CorrectionFactor", tecnica.Codigo, muestra.Fecha);
        }

        public void OnComentariosLostFocus()
        {
            // Saves the selected sample when the comments field loses focus; without a selected
            // sample nothing is saved.
            if (View.MuestrasList.Muestras.SelectedItem as Muestra != null)
            {
                // Guardar datos en base de datos
                using (var tx = Session.BeginTransaction())
                {
                    Session.Save(View.MuestrasList.Muestras.SelectedItem as Muestra);
                    tx.Commit();
                }
            }
        }

        public void OnMuestrasListBoxChoosen(object item)
        {
             // Grabar fecha del calendario para cuando se vuelva a esta ventana
            lastDate = View.calendarControl.SelectedDate.Value;

            // The chosen sample's id opens it in the editor.
            Infrastructure.Presenters.Show(NavigationService, "EditMuestra", (item as Muestra).MuestraId);
        }

        public void OnMuestrasListBoxSelected(object item = null)
        {
            // Any selection enables delete and print; the grid and comments show the selected sample,
            // and an empty selection (item null) clears them.
            Model.AllowDeleting.Value = View.MuestrasList.Muestras.SelectedItems.Count > 0;
            Model.SelectedMuestra.Value = item as Muestra;
        }
    }
}
