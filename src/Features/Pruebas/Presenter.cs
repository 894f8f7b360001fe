/*
 * Lists the techniques (Tecnica) ordered by Orden and keeps that list in step with TecnicaUpdated
 * events. BasicInitialization registers the event handler and then loads the list into a fresh
 * model. Create, edit and order open other screens through navigation. Delete removes a technique
 * directly unless a Resultado references it, then publishes a Deleted event that the handler uses
 * to drop it from the list. Because the Model is replaced on each Load, handlers work on whatever
 * collection was loaded last.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using NHibernate.Criterion;
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Repositories;
using SelriVan.Properties;
using System.Windows.Controls;
using System.Collections.Generic;


namespace SelriVan.Features.Pruebas
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        public Observable<bool> AllowDeleting { get; set; }

        public Presenter()
        {
            AllowDeleting = new Observable<bool>(false);
        }

        public void OnLoaded()
        {
        }

        public void BasicInitialization()
        {
            // The handler runs for every TecnicaUpdated, including the Deleted event this
            // presenter publishes from OnDelete.
            EventPublisher.Register<TecnicaUpdated>(RefreshList);
            Load();
        }

        private void RefreshList(TecnicaUpdated t)
        {
            Tecnica tecnica = null;
            // A deleted technique is no longer in the database, so it is only fetched for Added
            // and Updated. Refresh rereads its row, so changes saved elsewhere replace the copy
            // cached in the session.
            if (t.Action != UpdateAction.Deleted)
            {
                using (var tx = Session.BeginTransaction())
                {
                    tecnica = Session.Get<Tecnica>(t.Id);
                    Session.Refresh(tecnica);
                    tx.Commit();
                }
            }

            // Added appends at the end rather than at its Orden position. Updated replaces the
            // first entry with the same Codigo. Deleted removes the first entry whose Codigo
            // equals the event Id. Any other action throws.
            switch (t.Action)
            {
                case UpdateAction.Added:
                {
                    Model.Tecnicas.Add(tecnica);
                }
                    break;
                case UpdateAction.Updated:
                {
                    for (int i = 0; i < Model.Tecnicas.Count; i++)
                    {
                        if (Model.Tecnicas[i].Codigo == tecnica.Codigo)
                        {
                            Model.Tecnicas[i] = tecnica;
                            break;
                        }
                    }
                }
                    break;
                case UpdateAction.Deleted:
                {
                    for (int i = 0; i < Model.Tecnicas.Count; i++)
                    {
                        if (Model.Tecnicas[i].Codigo == t.Id)
                        {
                            Model.Tecnicas.RemoveAt(i);
                            break;
                        }
                    }
                }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Redraws the grid rows from the current collection after any of the changes above.
            View.gridTecnicas.Items.Refresh();
        }

        private void Load()
        {
            using (var tx = Session.BeginTransaction())
            {
                // Reads every technique sorted by Orden ascending and wraps them in a new model,
                // replacing the previous one.
                var list = Session.QueryOver<Tecnica>()
                    .OrderBy(x => x.Orden).Asc
                    .List();

                Model = new Model
                {
                    Tecnicas = new ObservableCollection<Tecnica>(list),
                };

                // Runs inside the same transaction as the query, before the commit.
                ResolveType.Of<ITecnicasRepository>().Groups();

                tx.Commit();
            }
        }

        public void OnCreateNew()
        {
            // Opens the edit screen without a code, for a new test.
            Infrastructure.Presenters.Show(
                NavigationService,
                "EditPrueba");
        }

        public void OnEdit()
        {
            // Nothing opens without a selected test; otherwise its Codigo is passed to the edit
            // screen.
            if (Model.PruebaSeleccionada != null)
            {
                Infrastructure.Presenters.Show(
                    NavigationService,
                    "EditPrueba",
                    Model.PruebaSeleccionada.Codigo);
            }
        }

        public void OnDelete()
        {
            if (Model.PruebaSeleccionada == null) return;

            using (var tx = Session.BeginTransaction())
            {
                var tecnicaABorrar = Session.Get<Tecnica>(Model.PruebaSeleccionada.Codigo);

                // Selects at most one ResultadoId that uses this technique. SingleOrDefault yields
                // 0 when none exists, so any positive id means the technique is in use and blocks
                // the delete.
                if (Session.QueryOver<Resultado>()
                        .Where(x => x.Prueba.Codigo == tecnicaABorrar.Codigo)
                        .Select(x => x.ResultadoId)
                        .Take(1).SingleOrDefault<long>() > 0)
                {
                    MessageBox.Show("No se puede borrar la prueba seleccionada porque se ha usado en alguna muestra.",
                                    "Borrar prueba", MessageBoxButton.OK, MessageBoxImage.Information);
 
                }
                else
                {
                    // The transaction commits only in this branch; in the in-use branch it is
                    // disposed without a commit.
                    Session.Delete(tecnicaABorrar);

                    tx.Commit();

                    // Publicar el mensajito
                    EventPublisher.Publish(
                        new TecnicaUpdated
                            {
                                Id = Model.PruebaSeleccionada.Codigo,
                                Action = UpdateAction.Deleted
                            }, this);
                }
            }
        }

        public void OnOrder()
        {
            Infrastructure.Presenters.Show(NavigationService, "Configuracion.OrdenPruebas");
        }
    }
}
