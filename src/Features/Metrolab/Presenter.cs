/*
 * Drives the Metrolab receive screen. The constructor creates the Model with both dates set to
 * today, and OnReceive, when the date option is checked, asks the communications service for the
 * instrument and has it receive over the chosen range. If no instrument is returned it shows an
 * error and receives nothing.
 */
using System;
using System.Collections.Generic;
using SelriVan.Infrastructure;
using SelriVan.Model;
using SelriVan.Model.Services;
using System.Windows;
using SelriVan.Comm;
namespace SelriVan.Features.Metrolab
{
	public class Presenter : AbstractPresenter<Model, View>
	{

        private Observable<bool> AllowGoBack { get; set; }
		#region Attributes
		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public Presenter() : base()
		{
			// Both dates start at today's midnight, giving a single-day range.
			Model = new Model{ 
				FechaDesde = new Observable<DateTime>(DateTime.Now.Date),
				FechaHasta = new Observable<DateTime>(DateTime.Now.Date),
                NumerosMuestra = new Observable<String>(String.Empty)
			};
           
            this.AllowGoBack = new Observable<bool>(true);
            
		}
		#endregion Constructors

		#region Events
		#endregion Events

		#region Methods

		public void BasicInitialization()
		{
           
		}

		public void OnReceive()
		{
            List<Muestra> muestras = new List<Muestra>();
            if (View.opFechas.IsChecked.Value)
            {
                var instrument = CommService.GetInstance().GetInstrumentInstance(1);
                if (instrument != null)
                {
                    // The end bound is FechaHasta's date plus one day minus one minute, so 5 March
                    // becomes 5 March 23:59 and the whole last day is included; FechaDesde is
                    // passed unchanged.
                    instrument.Recibir(Model.FechaDesde.Value, Model.FechaHasta.Value.Date.AddDays(1).Subtract(new TimeSpan(0,0,1,0)));
                }
                else
                {
                    // A null instrument means nothing is received; the user only gets this
                    // message.
                    MessageBox.Show("El instrumento Metrolab no está correctamente configurado. Compruebe que la configuración del puerto de comunicaciones",
                        "Metrolab no disponible",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }
                
            }
		}

        public void OnBack()
        {
            // Returns to the previous screen without receiving anything.
            NavigationService.GoBack();
        }
		
		#endregion
	}
}
