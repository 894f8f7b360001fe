/*
 * Initialize loads the Tecnica for the given id and falls back to a new empty Tecnica when none is
 * found. It then builds a Factor for that technique covering a single day. OnApply calls
 * Factor.Apply and navigates back, so Initialize must run first, because Model stays null until
 * then.
 */
namespace SelriVan.Features.CorrectionFactor
{
    using System;
    using SelriVan.Infrastructure;
    using SelriVan.Model;

    public class Presenter : AbstractPresenter<Model, View>
    {
        public Presenter()
        {
        }

        public void Initialize(string tecnicaId, DateTime date)
        {
            Tecnica tecnica;
            
            using (var tx = Session.BeginTransaction())
            {
                tecnica = Session.Get<Tecnica>(tecnicaId);
                tx.Commit();
            }

            if (tecnica == null)
            {
                tecnica = new Tecnica();
            }

            Model = new Model
                        {
                            Factor =
                                new Factor
                                    {
                                        Test = tecnica,
                                        From = date.Date,
                                        To = date.Date
                                    }
                        };
        }

        public void BasicInitialization()
        {
        }

        public void OnApply()
        {
            Model.Factor.Apply();
            OnBack();
        }

        public void OnBack()
        {
            NavigationService.GoBack();
        }
    }
}
