/*
 * Keeps a registry of active instrument objects keyed by model id and rebuilds it from scratch
 * whenever an InstrumentoUpdated event is published. The rebuild clears the registry and creates
 * and prepares an instance for each detected instrument type. It then releases the serial ports
 * and resets the ASTM state machines. A second pass activates each instrument, registering only
 * those whose activation returns true. GetInstance lazily creates a shared instance, but the
 * public constructor also allows separate ones, each subscribing to the event. Every IPresenter
 * member except the Disposed event throws NotImplementedException.
 */
using NHibernate;
using SelriVan.Events;
using SelriVan.Infrastructure;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SelriVan.Comm
{
    public class CommService : IPresenter
    {
        /// <summary>
        /// Keys are each instrument's ModelId; filled only by RegisterInstruments, so lookups
        /// return null until it has run.
        /// </summary>
        private readonly Dictionary<int, IInstrument> instrumentosInstances = new Dictionary<int, IInstrument>();

        private static CommService commServiceInstance;

        /// <summary>
        /// The constructor does not detect instruments, so RegisterInstruments or ReStart must
        /// still be called before lookups find anything.
        /// </summary>
        public static CommService GetInstance()
        {
            if (commServiceInstance == null)
            {
                commServiceInstance = new CommService();
            }
            return commServiceInstance;
        }

        public CommService()
        {
            EventPublisher.Register<InstrumentoUpdated>(RefreshInstrumento);
        }

        /// <summary>
        /// The event's ModeloId is passed on, but ReStart ignores it and rebuilds every instrument.
        /// </summary>
        private void RefreshInstrumento(InstrumentoUpdated instrumentoUpdated)
        {
            ReStart(instrumentoUpdated.ModeloId);
        }

        /// <summary>
        /// Returns null for unregistered ids, including instruments whose activation returned false
        /// or threw.
        /// </summary>
        public IInstrument GetInstrumentInstance(int instrumentoId)
        {
            if (instrumentosInstances.ContainsKey(instrumentoId))
            {
                return instrumentosInstances[instrumentoId];
            }
            return null;
        }

        public void ReStart(int modeloId)
        {
            RegisterInstruments();
        }


        public void RegisterInstruments()
        {
            // Cleared first, so an instrument that fails activation below is no longer reachable
            // after the rebuild.
            instrumentosInstances.Clear();
            var detectedInstruments = CommHelper.GetAvailableInstruments(true);
            var instrumentos = new List<IInstrument>();

            foreach (var instrumento in detectedInstruments)
            {
                var newInstrument = CommHelper.GetInstrumentFromType(instrumento); // crear instancia del instrumento
                newInstrument.Install();
                newInstrument.DesactivarComunicacion(); // apaga el instrumento si esta inicializado.
                newInstrument.ResetPruebas();
                instrumentos.Add(newInstrument);
            }

            // Runs only after every instance has been prepared, so the activation loop starts from
            // freshly released ports.
            SerialManagerFactory.ReleaseAllPorts(); // Se libera el puerto clear buffers and resets the puerts before turnning instrumentns on
            SelriVan.Comm.AstmImplementation.AstmFSM_Factory.Reset();  // por alguna razon es necesario crear nuevos FSM de astm

            // se inician en dos ciclos distintos para eliminar la contencion por acceso al coms
            foreach (var instrumento in instrumentos)
                try
                {
                    // Only SerialManagerException is caught, so an instrument that fails that way
                    // shows a warning and the loop continues; a second instrument reporting an
                    // already registered ModelId makes Add throw out of the method.
                    if (instrumento.ActivarComunicacion()) instrumentosInstances.Add(instrumento.ModelId, instrumento);
                }
                catch (SerialManagerException exc) { MessageBox.Show(string.Format("El instrumento {0} no se pudo inicializar. \n\r{1}", instrumento.ModelName, exc.Message), "Error inicializando instrumento", MessageBoxButton.OK, MessageBoxImage.Warning); }
        }

        public DependencyObject View { get { throw new NotImplementedException(); } }
        public void SetSessionFactory(ISessionFactory theSessionFactory) { throw new NotImplementedException(); }
        public void Show() { throw new NotImplementedException(); }
        public object Result { get { throw new NotImplementedException(); } }
        public NavigationService NavigationService { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public event Action Disposed;
        public void ShowDialog() { throw new NotImplementedException(); }
        public bool PreNavigateOut() { throw new NotImplementedException(); }
    }
}
