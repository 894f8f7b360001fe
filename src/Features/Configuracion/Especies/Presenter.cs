/*
 * Runs the species screen. Species are loaded into the model's observable list, edited in place
 * through the view, and written back in one transaction when the user goes back.
 * BasicInitialization must run before OnDelete or Dispose, because it sets the repository they
 * use. New species exist only in memory until OnBack saves them, while deletes go straight to the
 * repository. Both paths publish EspecieUpdated when they succeed.
 */
using SelriVan.Events;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Repositories;

namespace SelriVan.Features.Configuracion.Especies
{
    public class Presenter : AbstractPresenter<Model, View>
    {
        #region Private variables
        IEspeciesRepository reposE;

        /// <summary>
        /// It starts true. OnBack sets it to false while saving, which turns off CanBack, and the
        /// catch block sets it back to true.
        /// </summary>
        Observable<bool> AllowGoBack { get; set; }
        #endregion

        public Presenter()
            : base()
        {
            this.Model = new Model();
            this.Model.Especies = new System.Collections.ObjectModel.ObservableCollection<Especie>();

            this.AllowGoBack = new Observable<bool>(true);
        }

        public void BasicInitialization()
        {
            reposE = ResolveType.Of<IEspeciesRepository>();

            // Every stored species is appended to the list the constructor created; the list is
            // not replaced.
            var list = Session.CreateQuery("from Especie").List<Especie>();
            foreach (var item in list)
            {
                this.Model.Especies.Add(item);
            }
        }

        public void OnCreateNew()
        {
            var toCreate = new Especie
            {
                Nombre = "<Nueva especie>"
            };

            this.Model.Especies.Add(toCreate);

            // The new item is selected, and the name box is focused with all its text selected, so
            // typing replaces the placeholder name at once.
            this.View.Especies.SelectedItem = toCreate;

            this.View.EditNombreEspecieTextBox.Focus();
            this.View.EditNombreEspecieTextBox.SelectAll();
        }

        public void OnDelete()
        {
            // Only when the repository reports success is the item removed from the list and the
            // event published; on failure the list is left as it was.
            if (reposE.DeleteEspecie(this.Model.SelectedEspecie))
            {
                this.Model.Especies.Remove(this.Model.SelectedEspecie);

                EventPublisher.Publish<EspecieUpdated>(new EspecieUpdated(), this);
            }
        }

        #region Navigations
        public Fact CanBack
        {
            get { return new Fact(this.AllowGoBack, () => this.AllowGoBack); }
        }

        public void OnBack()
        {
            this.AllowGoBack.Value = false;
            try
            {
                // Every species, new or existing, is saved in a single transaction, which is
                // committed only after every Save call has returned.
                using (var t = this.Session.BeginTransaction())
                {
                    foreach (var esp in Model.Especies)
                    {
                        this.Session.Save(esp);
                    }

                    t.Commit();

                    EventPublisher.Publish<EspecieUpdated>(new EspecieUpdated(), this);
                }
            }
            catch (System.Exception ex)
            {
                // A failed save is reported and Back is enabled again, so the user can retry.
                this.AllowGoBack.Value = true;
                System.Windows.MessageBox.Show(ex.Message, "No se pueden guardar las especies", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // It is reached only after a successful commit, because the catch block returns early.
            this.NavigationService.GoBack();
        }
        #endregion

        /// <summary>
        /// reposE is set only by BasicInitialization, so that method must have run before this one.
        /// </summary>
        public override void Dispose()
        {
            reposE.Dispose();

            base.Dispose();
        }
    }
}
