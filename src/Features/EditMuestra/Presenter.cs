/*
 * Drives the sample editing screen. It loads a sample (by id, as a repository default, or as
 * given) into a fresh Model, adds tests by code or through profiles, removes them, opens the
 * patient editor, and saves after checking for a duplicate sample number. Every load path calls
 * InitModel and then LoadPerfiles, because InitModel replaces the Model and its profile collection
 * starts empty. Results live in two places, the entity's Resultados set and the Model's observable
 * list, and each add or remove touches both. After result changes, UpdatePruebasDisponibles
 * requeries the tests not yet on the sample.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using NHibernate;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model.Repositories;
using SelriVan.Model;
using NHibernate.Criterion;

namespace SelriVan.Features.EditMuestra
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        /// <summary>
        /// Its DoWork runs PerformActualSave away from the UI thread, and its completion runs
        /// CompleteSave; it is released in Dispose.
        /// </summary>
        private readonly BackgroundWorker saveBackgroundWorker;

        private readonly ITecnicasRepository reposTecnicas;

        private readonly IPerfilesRepository reposPerfiles;

        /// <summary>
        /// Width that NumeroMuestra is left-padded to with zeros before the duplicate checks and
        /// the save; it defaults to 6, so "42" becomes "000042".
        /// </summary>
        private readonly int numeroMuestraLength;

        /// <summary>
        /// Static, so the profile query runs once and the result is shared by every instance of
        /// this presenter; this class never reloads it once it is set.
        /// </summary>
        private static IList<Perfil> listaPerfiles;

        public Observable<bool> AllowDeletingValorReferencia { get; set; }

        /// <summary>
        /// Starts with an empty new Muestra so Model is never null, and subscribes to patient
        /// selection so that a patient picked elsewhere is attached to the current sample.
        /// </summary>
        public Presenter()
        {
            this.reposTecnicas = ResolveType.Of<ITecnicasRepository>();

            this.reposPerfiles = ResolveType.Of<IPerfilesRepository>();

            this.saveBackgroundWorker = new BackgroundWorker();
            this.saveBackgroundWorker.DoWork += (sender, args) => this.PerformActualSave();
            this.saveBackgroundWorker.RunWorkerCompleted += (sender, args) => this.CompleteSave();

            this.InitModel(new Muestra());

            EventPublisher.Register<PacienteSelectedChanged>(this.BindNewPaciente);

            this.numeroMuestraLength = PropertyService.Get<int>("NumeroMuestraLength", 6);
        }

        /// <summary>
        /// Replaces the whole Model, so bindings see new collections. Results are copied sorted by
        /// Orden, and the search starts on the profile list with captions to match.
        /// </summary>
        private void InitModel(Muestra muestra)
        {
            this.Model = new Model
            {
                Muestra = muestra,
                Resultados = new ObservableCollection<Resultado>(muestra.Resultados.OrderBy(x => x.Orden)),
                PruebasDisponibles = new ObservableCollection<Tecnica>(),
                ListaPerfiles = new ObservableCollection<Perfil>(),
                BuscarPruebasEnable = new Observable<bool>(false),
                BuscarPruebasTexto = new Observable<string>(Properties.Resources.EditSample_ShowTests),
                ListaPruebasPerfilesTexto = new Observable<string>(Properties.Resources.EditSample_ProfileList), 
            };
        }

        /// <summary>
        /// The first call loads every Perfil in a transaction into the static cache. Each call then
        /// fills Model.ListaPerfiles only when it is empty, so a repeat call on the same Model adds
        /// no duplicates.
        /// </summary>
        private void LoadPerfiles()
        {
            if (listaPerfiles == null)
            {
                using (var transaction = this.Session.BeginTransaction())
                {
                    listaPerfiles = Session.QueryOver<Perfil>().List();
                    transaction.Commit();
                }
            }
            if (this.Model.ListaPerfiles.Count == 0)
            {
                foreach (var item in listaPerfiles)
                {
                     this.Model.ListaPerfiles.Add(item);
                }
            }
        }

        /// <summary>
        /// Collects the codes of the tests already on the sample and refills PruebasDisponibles
        /// with each Tecnica whose Codigo is not among them. For example, with GLU and UREA on the
        /// sample, every other test is listed.
        /// </summary>
        private void UpdatePruebasDisponibles()
        {
            var pruebasPerfiles = this.Model.Resultados.Select(resultado => resultado.Prueba.Codigo).ToList();
            this.Model.PruebasDisponibles.Clear();
            foreach (Tecnica item in this.Session.QueryOver<Tecnica>().WhereRestrictionOn(x => x.Codigo).Not.IsIn(pruebasPerfiles).List())
            {
                this.Model.PruebasDisponibles.Add(item);
            }
        }

        public void BasicInitialization()
        {
            this.LoadPerfiles();
        }

        /// <summary>
        /// Id 0 means a new sample built from the repository default. Any other id loads the sample
        /// with its patient, species and results fetched eagerly, so they can be used after the
        /// transaction ends.
        /// </summary>
        public void Initialize(long muestraId)
        {
            if (muestraId != 0)
            {
                using (var transaction = this.Session.BeginTransaction())
                {
                    var muestra = this.Session.QueryOver<Muestra>()
                        .Fetch(f => f.Paciente).Eager
                        .Fetch(f => f.Especie).Eager
                        .Fetch(f => f.Resultados).Eager
                        .Where(x => x.MuestraId == muestraId).SingleOrDefault<Muestra>();

                    this.InitModel(muestra);
                    transaction.Commit();
                }
            }
            else
            {
                this.InitModel(ResolveType.Of<IMuestrasRepository>().GetDefaultMuestra());
            }
            this.LoadPerfiles();
        }

        /// <summary>
        /// Edits a sample already built by the caller, with no database query for the sample
        /// itself.
        /// </summary>
        public void InitializeMuestra(Muestra nuevaMuestra)
        {
            this.InitModel(nuevaMuestra);
            this.LoadPerfiles();
        }

        public Fact CanDeleteValorReferencia
        {
            get
            {
                return new Fact(AllowDeletingValorReferencia, () => AllowDeletingValorReferencia);
            }
        }

        /// <summary>
        /// Works as a toggle on the typed code, which is trimmed and upper-cased. If the sample has
        /// a result with that test code, the result is removed; otherwise the code is added as a
        /// test or a profile. For example, " glu " with GLU present removes GLU.
        /// </summary>
        public void OnAddPrueba()
        {
            string codigoPruebaPerfil = View.AddPruebaPerfilTextBox.Text.Trim().ToUpper();
            if (string.IsNullOrEmpty(codigoPruebaPerfil))
            {
                return;
            }
            Resultado resultado = GetResultadoFromMuestra(codigoPruebaPerfil);
            if (resultado != null)
            {
                this.Model.Muestra.Resultados.Remove(resultado);
                this.Model.Resultados.Remove(resultado);
            }
            else
            {
                this.AddPruebaPerfil(codigoPruebaPerfil);
            }
            // recalculates available tests (based on the new tests addedfrom Datagrid
            this.View.AddPruebaPerfilTextBox.Text = string.Empty;
            this.UpdatePruebasDisponibles();
        }

        /// <summary>
        /// A code is tried as a test first and only then as a profile, so a code that names both
        /// adds the single test. A code that matches neither is ignored without any message.
        /// </summary>
        private void AddPruebaPerfil(string codigoPruebaPerfil)
        {   
            Tecnica tecnica = this.reposTecnicas.Get(this.Session, codigoPruebaPerfil);
            if (tecnica != null && !string.IsNullOrEmpty(tecnica.Codigo))
            {
                this.AddTecnica(tecnica);
                return;
            }
            
            Perfil p = this.reposPerfiles.Get(this.Session, codigoPruebaPerfil);
            if (p != null && !string.IsNullOrEmpty(p.PerfilId))
            {
                this.AddPerfil(p);
            }
        }

        /// <summary>
        /// Adds every selected row from the list the toggle shows: tests when BuscarPruebasEnable
        /// is true, profiles otherwise. Each row is passed back by its code through
        /// AddPruebaPerfil.
        /// </summary>
        public void OnAddPruebaPerfilButton()
        {
            if (this.Model.BuscarPruebasEnable.Value)
            {
                foreach (var item in this.View.PruebasDisponibles.SelectedItems)
                {
                    string codigoPrueba = (item as Tecnica).Codigo;
                    this.AddPruebaPerfil(codigoPrueba);
                }
            }
            else
            {
                foreach (var item in this.View.PerfilesDisponibles.SelectedItems)
                {
                    string perfilId = (item as Perfil).PerfilId;
                    this.AddPruebaPerfil(perfilId);
                }
            }
            this.UpdatePruebasDisponibles(); // recalculates available tests (based on the new tests addedfrom Datagrid
        }

        public void OnRemovePruebaPerfilButton()
        {
            this.OnDelPrueba();
        }

        /// <summary>
        /// Flips between the profile and test lists. The button caption names the other list and
        /// the list caption names the current one, and the tests are requeried only when switching
        /// to them.
        /// </summary>
        public void OnBuscarPruebas()
        {
            this.Model.BuscarPruebasEnable.Value = !this.Model.BuscarPruebasEnable.Value; // toggle 
            this.Model.BuscarPruebasTexto.Value = this.Model.BuscarPruebasEnable.Value ? Properties.Resources.EditSample_ShowProfiles : Properties.Resources.EditSample_ShowTests;
            this.Model.ListaPruebasPerfilesTexto.Value = this.Model.BuscarPruebasEnable.Value ? Properties.Resources.EditSample_TestsList : Properties.Resources.EditSample_ProfileList;

            if (this.Model.BuscarPruebasEnable.Value)
            {
                this.UpdatePruebasDisponibles(); //to provide an updated available test  list
            }
        }

        /// <summary>
        /// Adds the new Resultado only if the set does not already contain an equal one, which
        /// relies on Resultado's equality. New rows go to the top of the displayed list.
        /// </summary>
        private void AddTecnica(Tecnica tecnica)
        {
            var resultado = new Resultado { Prueba = tecnica, Muestra = this.Model.Muestra };
            if (this.Model.Muestra.Resultados.Contains(resultado) == false)
            {
                this.Model.Muestra.Resultados.Add(resultado);
                this.Model.Resultados.Insert(0, resultado);
            }
        }

        /// <summary>
        /// Expands the profile into its tests, each passing through AddTecnica's Contains check.
        /// </summary>
        private void AddPerfil(Perfil p)
        {
            foreach (var tecnica in p.Tecnicas)
            {
                this.AddTecnica(tecnica);                
            }
        }
  
        /// <summary>
        /// Selected rows are copied into a list first, because removing them from Model.Resultados
        /// could change the grid's selection while it is being enumerated. They are then removed
        /// from both the entity set and the display list.
        /// </summary>
        public void OnDelPrueba()
        {
            var resultadosToRemove = new List<Resultado>();
            
            foreach (var item in this.View.Pruebas.SelectedItems)
            {
                resultadosToRemove.Add(item as Resultado);
            }

            this.Model.Muestra.Resultados.ExceptWith(resultadosToRemove);

            foreach (var resultado in resultadosToRemove)
            {
                this.Model.Resultados.Remove(resultado);
            }

            this.UpdatePruebasDisponibles();
        }

        // selected item on PerfilesDisponibles (the first of the two datagrids)  
        public void OnPerfilesDisponiblesChoosen(object item)
        {
            this.OnAddPruebaPerfilButton();
        }

        // selected item on PruebasDisponibles (the second of the two datagrids)  
        public void OnPruebasDisponiblesChoosen(object item)
        {
            this.OnAddPruebaPerfilButton();
        }

        /// <summary>
        /// Asks for confirmation only for a Resultado with a non-blank test name. On Yes it deletes
        /// the whole current grid selection, not just the clicked item.
        /// </summary>
        public void OnPruebasChoosen(object item)
        {
            string testName = item is Resultado ? (item as Resultado).Prueba.Nombre : string.Empty;
            
            if (string.IsNullOrWhiteSpace(testName) == false)
            {
                if (MessageBox.Show(string.Format("¿Desea eliminar la prueba {0} de la muestra actual?", testName),                           
                                    "Quitar prueba", 
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    this.OnDelPrueba();
                }
            }
        }

        /// <summary>
        /// Linear search with an exact, case-sensitive comparison of test codes; returns null when
        /// no result matches.
        /// </summary>
        private Resultado GetResultadoFromMuestra(string prueba)
        {
            foreach (var r in this.Model.Muestra.Resultados)
            {
                if (r.Prueba.Codigo.Equals(prueba))
                {
                    return r;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Opens the client editor with id 0 when there is no patient, or when the patient carries
        /// the unknown placeholder name and no species is selected; otherwise it opens the current
        /// patient's id.
        /// </summary>
        public void OnEditarCliente()
        {
            if (this.Model.Muestra.Paciente == null
                || (this.Model.Muestra.Paciente.Nombre == Properties.Resources.Global_Unknown && !this.Model.Muestra.HayEspecieSeleccionada))
            {
                Presenters.ShowDialog<IPresenter>(NavigationService, "EditCliente", 0);              
                return;
            }

            Presenters.ShowDialog<IPresenter>(NavigationService, "EditCliente", this.Model.Muestra.Paciente.PacienteId);
        }

        /// <summary>
        /// Sets the patient on the current sample and rebuilds the Model around that same sample so
        /// bindings refresh. Profiles are reloaded because InitModel leaves them empty.
        /// </summary>
        private void BindNewPaciente(PacienteSelectedChanged pacienteChanged)
        {
            Muestra m = this.Model.Muestra;
            m.Paciente = pacienteChanged.PacienteSelected;
            this.InitModel(m);
            this.LoadPerfiles();
        }

        /// <summary>
        /// Publishes only the id, unlike Save, which also sends the date and the action.
        /// </summary>
        private void CompleteSave()
        {
            EventPublisher.Publish(new MuestraUpdated { Id = this.Model.Muestra.MuestraId }, this);
            this.NavigationService.GoBack();
        }
        
        /// <summary>
        /// Commits the save in a transaction and then flushes the session.
        /// </summary>
        private void PerformActualSave()
        {
            using (var transaction = this.Session.BeginTransaction())
            {
                this.Session.Save(this.Model.Muestra);
                transaction.Commit();
            }
            this.Session.Flush();
        }

        public void OnCancel()
        {
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Goes back only on success; on failure Save has already shown a message, and the screen
        /// stays open.
        /// </summary>
        public void OnSave()
        {
            if (this.Save())
            {
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// After a successful save, the same screen starts over with a fresh default sample.
        /// </summary>
        public void OnSaveAndNew()
        {
            if (this.Save())
            {
                this.InitModel(ResolveType.Of<IMuestrasRepository>().GetDefaultMuestra());
                this.LoadPerfiles();
            }
        }

        /// <summary>
        /// Returns false, without saving, when the number is in use or the save fails. Otherwise it
        /// returns true after publishing MuestraUpdated.
        /// </summary>
        private bool Save()
        {
            var muestrasRepository = ResolveType.Of<IMuestrasRepository>();
            UpdateAction action = UpdateAction.Updated;
            // Canbio el estado de NumeroMuestra para que la Propiedad pase la validación 

            string numeroMuestra = this.Model.Muestra.NumeroMuestra.PadLeft(this.numeroMuestraLength, '0');
            // First duplicate check, on the padded number, e.g. "123" becomes "000123" with width
            // 6. A hit shows the next free number.
            if (muestrasRepository.ExisteNumeroMuestra(numeroMuestra, this.Model.Muestra.MuestraId))
            {
                string message = string.Format("El número de muestra {0} ya está asignado a otra muestra. Si lo desea puede utilizar el número {1} que está disponible", this.Model.Muestra.NumeroMuestra, muestrasRepository.GetNextNumeroMuestra());
                MessageBox.Show(message, "Número de muestra en uso", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            using (this.StatelessSession.BeginTransaction())
            {
                // Second check: any Muestra other than this one, by id, that already has the
                // padded number.
                var criteria = this.Session.CreateCriteria<Muestra>().Add(Restrictions.Eq("NumeroMuestra", numeroMuestra)).Add(Restrictions.Not(Restrictions.IdEq(this.Model.Muestra.MuestraId)));
                var list = criteria.List<Muestra>();

                if (list.Count > 0)
                {
                    string message = string.Format("El número de muestra {0} ya está asignado a otra muestra. Si lo desea puede utilizar el número {1} que está disponible", this.Model.Muestra.NumeroMuestra, ResolveType.Of<IMuestrasRepository>().GetNextNumeroMuestra());
                    MessageBox.Show(message, "Número de muestra en uso", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }            
            using (var transaction = this.Session.BeginTransaction())
            {
                // Id 0 means the sample has never been saved, so it is reported as Added;
                // otherwise as Updated.
                if (this.Model.Muestra.MuestraId == 0)
                {
                    action = UpdateAction.Added;
                }
                
                // On any failure the transaction is rolled back, the error is logged and shown,
                // and false is returned.
                try
                {
                    this.Model.Muestra.NumeroMuestra = numeroMuestra; // Es necesario para la validación del NHibernate validator
                    this.Session.Save(this.Model.Muestra);
                    transaction.Commit();
                }
                catch(Exception e)
                {
                    transaction.Rollback();
                    LoggingService.Error("Error intentando guardar una muestra", e);
                    MessageBox.Show(e.Message, "No se puede guardar la muestra", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            // Sent after commit, so Id carries the value assigned by the save.
            EventPublisher.Publish(new MuestraUpdated
            {
                Id = Model.Muestra.MuestraId,
                Fecha = Model.Muestra.Fecha,
                Action = action
            }, this);

            return true;
        }

        /// <summary>
        /// Leaving is blocked only when the session has unsaved changes and the user answers No; a
        /// clean session leaves without asking.
        /// </summary>
        public override bool PreNavigateOut()
        {
            if (this.Session.IsDirty() && MessageBox.Show("Hay cambios pendientes de guardar. Si sale de esta pantalla sin guardar perderá los cambios." + Environment.NewLine + "¿Desea salir de todas formas?", "Descartar cambios", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the worker before the base cleanup.
        /// </summary>
        public override void Dispose()
        {
            this.saveBackgroundWorker.Dispose();
            base.Dispose();
        }
    }
}
