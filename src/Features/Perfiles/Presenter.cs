/*
 * Edits test profiles: it lists every Perfil, shows the techniques the selected profile has and
 * those it lacks, and moves techniques between the two lists by drag-and-drop or buttons. Each
 * move updates the entity and both bound lists, then saves the selected profile through the
 * session. Saving refuses an invalid profile or an id shared with another listed profile, and
 * going back only happens once saving succeeds. New profiles get the next numeric id, padded to
 * two digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SelriVan.Model;
using SelriVan.Infrastructure;

using SelriVan.Events;
using System.Windows.Documents;

namespace SelriVan.Features.Perfiles
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        private Observable<bool> AllowGoBack { get; set; }

        public Presenter()
        {
            Model = new Model()
            {
                TecnicasDisponibles = new System.Collections.ObjectModel.ObservableCollection<Tecnica>(),
                PerfilTecnicas = new System.Collections.ObjectModel.ObservableCollection<Tecnica>(),
                Perfiles = new System.Collections.ObjectModel.ObservableCollection<Perfil>()
            };

            AllowGoBack = new Observable<bool>(true);
        }

        public void BasicInitialization()
        {
            // Appends to Perfiles without clearing it first.
            foreach (var item in Session.CreateQuery("from Perfil").List<Perfil>())
            {
                Model.Perfiles.Add(item);
            }
        }

        public void OnPerfilesSelected(object item)
        {
            var tecnicas = new List<string>();

            Model.PerfilTecnicas.Clear();
            foreach (var tecnica in (item as Perfil).Tecnicas)
            {
                Model.PerfilTecnicas.Add(tecnica);
                tecnicas.Add(tecnica.Codigo);
            }

            Model.TecnicasDisponibles.Clear();
            // Available techniques are all those whose Codigo is not among the profile's codes,
            // fetched with a NOT IN restriction.
            foreach (var tecnica in Session.QueryOver<Tecnica>().WhereRestrictionOn(x => x.Codigo).Not.IsIn(tecnicas).List<Tecnica>())
            {
                Model.TecnicasDisponibles.Add(tecnica);
            }
        }

        public void OnTecnicasPerfilDrop(DragEventArgs e)
        {
            // Only drops carrying a List<Tecnica> under the custom TecnicaFormat key are handled;
            // anything else is ignored.
            if (e.Data.GetDataPresent("TecnicaFormat"))
            {
                var tecnicas = e.Data.GetData("TecnicaFormat") as List<Tecnica>;
                if (tecnicas == null) return;

                AddTecnicas(tecnicas);
            }
        }

        /// <summary>
        /// Updates the entity and both lists for each technique, then saves once after the loop.
        /// </summary>
        private void AddTecnicas(List<Tecnica> tecnicas)
        {
            foreach (var tecnica in tecnicas)
            {
                Model.SelectedPerfil.Tecnicas.Add(tecnica);

                Model.PerfilTecnicas.Add(tecnica);
                Model.TecnicasDisponibles.Remove(tecnica);
            }

            SaveSelectedPerfil();
        }

        /// <summary>
        /// Returns true when there is no selection or the save committed, and false when IsValid
        /// fails or another listed profile has the same PerfilId; in that case the id is cleared so
        /// a new one must be entered. The reference check skips the profile itself.
        /// </summary>
        private bool SaveSelectedPerfil()
        {
            if (Model.SelectedPerfil == null) return true;
            if (!Model.SelectedPerfil.IsValid) return false;

            // Comprobar ID duplicados

            foreach (Perfil item in Model.Perfiles)
            {
                if (item != Model.SelectedPerfil && item.PerfilId == Model.SelectedPerfil.PerfilId)
                {
                    Model.SelectedPerfil.PerfilId = string.Empty;
                    return false;
                }
            }

            using (var tx = Session.BeginTransaction())
            {
                Session.Save(Model.SelectedPerfil);
                tx.Commit();
            }

            return true;
        }

        public void OnCreateNew()
        {
            // The placeholder id 00 is replaced before the profile joins the list, so the
            // duplicate check in SaveSelectedPerfil never sees it; nothing is saved until a later
            // save call.
            var perfil = new Perfil() { PerfilId = "00", Nombre = "<Nuevo perfil>" };
            perfil.PerfilId = CalcNexPerfilId();
            Model.Perfiles.Add(perfil);
            View.Perfiles.SelectedItem = perfil;

            // Focusing and selecting the name lets the user type over the placeholder name at
            // once.
            View.NombrePerfilTextBox.Focus();
            View.NombrePerfilTextBox.SelectAll();
        }

        /// <summary>
        /// Takes the largest id that parses as an int, adds one and pads to at least two digits:
        /// ids 01, 07 and X1 give 08, no numeric ids give 01, and 99 gives 100, since PadLeft never
        /// truncates.
        /// </summary>
        private string CalcNexPerfilId()
        {
            int lastPerfilId = 0;
            int perfilId = 0;
            foreach(var perfil in Model.Perfiles)
            {
                if (int.TryParse(perfil.PerfilId, out perfilId))
                {
                    lastPerfilId = Math.Max(lastPerfilId, perfilId);
                }
            }
            lastPerfilId++;

            return lastPerfilId.ToString().PadLeft(2, '0');
        }

        public void OnDelete()
        {
            // The database delete runs first, then the profile leaves the list and both technique
            // lists are emptied.
            using (var tx = Session.BeginTransaction())
            {
                Session.Delete(Model.SelectedPerfil);
                tx.Commit();
            }

            Model.Perfiles.Remove(Model.SelectedPerfil);
            Model.TecnicasDisponibles.Clear();
            Model.PerfilTecnicas.Clear();
        }

        public void OnAddPruebaButton()
        {
            var tecnicas = new List<Tecnica>();

            foreach (var tecnica in View.TecnicasDisponibles.SelectedItems)
            {
                tecnicas.Add(tecnica as Tecnica);
            }

            AddTecnicas(tecnicas);
        }

        public void OnRemovePruebaButton()
        {
            OnDeleteTecnica();
        }

        public void OnDeleteTecnica()
        {
            // The selection is copied before any change to the model, so the removals below cannot
            // disturb the enumeration.
            if (View.TecnicasPerfil.SelectedItems.Count <= 0) return;
            var tecnicas = new List<Tecnica>();

            foreach(var tecnica in View.TecnicasPerfil.SelectedItems)
            {
                tecnicas.Add(tecnica as Tecnica);
            }

            foreach (var tecnica in tecnicas)
            {
                Model.SelectedPerfil.Tecnicas.Remove(tecnica);
                Model.PerfilTecnicas.Remove(tecnica);
                Model.TecnicasDisponibles.Add(tecnica);
            }

            SaveSelectedPerfil();
        }

        public void OnBack()
        {
            // A failed save keeps the user on this screen; with no profile selected, saving counts
            // as successful.
            if (SaveSelectedPerfil())
            {
                NavigationService.GoBack();
            }
        }
    }
}
