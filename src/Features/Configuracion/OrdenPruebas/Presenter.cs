/*
 * Lets the user reorder the tests of one group at a time for printing. When a group is picked, the
 * previous group's order is saved first if the view marked it dirty, and then the list is reloaded
 * sorted by Orden. SaveOrden rewrites Orden as the group index times 1000 plus the list position.
 * PreNavigateOut saves any pending change before leaving. The track bar shows the selected
 * position upside down, so its maximum stands for the first item.
 */
using System;
using System.Collections.Generic;
using SelriVan.Model;
using System.Collections.ObjectModel;
using SelriVan.Infrastructure;


namespace SelriVan.Features.Configuracion.OrdenPruebas
{
    public class Model
    {
        public ObservableCollection<Tecnica> Tecnicas { get; set; }

        public Tecnica PruebaSeleccionada { get; set; }
    }

    public class Presenter : AbstractPresenter<Model, View>
    {
        public Observable<Boolean> AllowDeleting { get; set; }

        /// <summary>
        /// Index of the group whose tests are listed; SaveOrden uses it for the offset.
        /// </summary>
        private int grupoListado;

        public Presenter()
            : base()
        {
            AllowDeleting = new Observable<bool>(false);
        }

        public void BasicInitialization()
        {
            this.View.GruposCombo.SelectedIndex = 0;
        }

        public void OnGruposComboSelected(object selectedItem)
        {
            // Saves the previous group's order before loading the new one.
            if (this.View.isListDirty)
            {
                SaveOrden();
            }
            RefreshList();
        }
        
        private void RefreshList()
        {
            var grupoSeleccionado = this.View.GruposCombo.SelectedItem.ToString();
            // This is recorded here because, when the group changes, SaveOrden runs after the
            // combo has already moved on, and it must still use the old group's index.
            grupoListado = this.View.GruposCombo.SelectedIndex;

            using (var t = Session.BeginTransaction())
            {
                // Tests are matched by the combo's group name text and sorted by Orden in
                // ascending order.
                IList<Tecnica> tecnicasGrupo = Session.QueryOver<Tecnica>().Where(x => x.Grupo == grupoSeleccionado)
                                                                           .OrderBy(x => x.Orden).Asc
                                                                           .List()
                                                                           ;
                t.Commit();

                // The view's Items are filled directly, and the view's track handler reorders this
                // same collection.
                this.View.Tecnicas.Items.Clear();
                foreach (var tecnica in tecnicasGrupo)
                {
                    this.View.Tecnicas.Items.Add(tecnica);
                }
            }

            // If the group is empty, nothing is selected.
            if (this.View.Tecnicas.Items.Count > 0)
            {
                this.View.Tecnicas.SelectedIndex = 0;
            }
        }
        
        public void OnBack()
        {
            NavigationService.GoBack();
        }

        public void OnTecnicasSelected(Tecnica tecnicaSelected)
        {
            BindTrackBar();
        }

        private void BindTrackBar()
        {
            // For example, with 5 tests Maximum is 4, and selecting index 1 puts the track at 3.
            this.View.track.Maximum = this.View.Tecnicas.Items.Count - 1;
            this.View.track.Value = this.View.track.Maximum - this.View.Tecnicas.SelectedIndex;
        }

        private void SaveOrden()
        {
            // For example, group index 2 with three tests gets Orden 2000, 2001 and 2002. Groups
            // stay apart only while each one has fewer than 1000 tests.
            var offset = grupoListado * 1000; 
            using (var t = Session.BeginTransaction())
            {
                for (int i = 0; i < this.View.Tecnicas.Items.Count; i++)
                {
                    var tecnica = (Tecnica)this.View.Tecnicas.Items[i];
                    tecnica.Orden = offset + i;
                    Session.Update(tecnica);
                }
                t.Commit();
            }

            this.View.isListDirty = false;
        }
                
        #region Navigations
        public override bool PreNavigateOut()
        {
            // A pending reorder is written before the base class decides whether leaving is
            // allowed.
            if (this.View.isListDirty)
            {
                SaveOrden();
            }
            return base.PreNavigateOut();
        }
        #endregion
    }
}
