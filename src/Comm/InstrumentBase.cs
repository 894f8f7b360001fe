/*
 * Supplies the shared behaviour of instrument drivers: identity read from the class's ModelId and
 * ModelName attributes, database registration, opening and closing the connection, and
 * reassembling incoming data into frames. ActivarComunicacion must run first, since it loads
 * instrumentInstance from the repository, and connection setup, sample numbering, ResetPruebas and
 * StopSerialManager all read that record. Received chunks pass from the manager through
 * sm_MessageReceived, which buffers them until the terminator arrives and then calls
 * MensajeRecibido for a derived class to parse. Log lines are published as LogMessageGenerated
 * events prefixed with the model name.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using SelriVan.Core.Services.LoggingService;
using SelriVan.Model.Repositories;
using SelriVan.Model;
using SelriVan.Infrastructure;
using SelriVan.Events;
using System.IO;
using System.Text;

namespace SelriVan.Comm
{
    /// <summary>
    /// Clase base para los instrumentos.
    /// A partir de esta clase deben heredar los instrumentos que se vayan añadiendo al proyecto.
    /// </summary>
    public class InstrumentBase : IInstrument, IDisposable
    {
        private string modelName = string.Empty;
        
        protected Parity defaultParity;
        protected int instrumentoId;
        /// <summary>
        /// Frame terminator that sm_MessageReceived looks for, compared ordinally, at the end of
        /// the buffered text.
        /// </summary>
        protected string FIN_DE_TRAMA;

        protected const char STX = '\u0002', ETX = '\u0003', EOT = '\u0004', CR = '\r';

        /// <summary>
        /// These defaults are used only by Install when it creates a new instrument record.
        /// defaultParity is not assigned in this class, so it stays Parity.None unless a derived
        /// class sets it.
        /// </summary>
        protected int DEFAULT_DATABITS = 8;
        protected string DEFAULT_PORT = "COM1";
        protected StopBits DEFAULT_STOPBITS = StopBits.One;
        protected int DEFAULT_SPEED = 9600;

        /// <summary>
        /// Connection manager obtained from SerialManagerFactory; null while inactive, which
        /// InitSerialManager and StopSerialManager use as their guard.
        /// </summary>
        protected ISerialManager sm;

        
        protected Instrumento instrumentInstance;
        int modelId;
        protected List<Trabajo> trabajos;
        private StringBuilder receiveBuffer;

        #region Propiedades

        /// <summary>
        /// Modelo del equipo a utilizar
        /// </summary>
        public int ModelId
        {get
            {
                // The id is read from ModelIdAttribute once and cached; a class without the
                // attribute returns 0 and repeats the scan on every call.
                if (modelId > 0)
                {
                    return modelId;
                }
                else
                {
                    foreach (var attr in this.GetType().GetCustomAttributes(true))
                    {
                        if (attr is ModelIdAttribute)
                        {
                            modelId = (attr as ModelIdAttribute).InstrumentId;
                            return modelId;
                        }
                    }

                    return 0;
                }
            }
        }

        public string ModelName
        {
            get
            {
                // Cached after the first lookup; with no ModelNameAttributte the name stays empty
                // and the attributes are scanned again each time.
                if (string.IsNullOrEmpty(modelName))
                {
                    foreach (var attr in this.GetType().GetCustomAttributes(true))
                    {
                        if (attr is ModelNameAttributte)
                        {
                            modelName = (attr as ModelNameAttributte).ModelName;
                            break;
                        }

                       
                    }
                }
                return modelName;
            }
        }

        public List<Trabajo> Trabajos
        {
            get { return this.trabajos; }
        }


        /// <summary>
        /// These three capability flags throw unless a derived class overrides them.
        /// </summary>
        public virtual bool SupportsSendingData
        {
            get { throw new NotImplementedException(); }
        }

        public virtual bool SupportsReceivingData
        {
            get { throw new NotImplementedException(); }
        }

        public virtual bool AllowEditNumeroMuestra { get { throw new NotImplementedException(); } }

        #endregion

        public virtual bool ActivarComunicacion()
        {
            IInstrumentosRepository instRepo = ResolveType.Of<IInstrumentosRepository>();
            // The connection opens only if a record exists for this model and is enabled;
            // otherwise nothing is opened and false is returned.
            instrumentInstance = instRepo.GetInstrumentoFromModel(this.ModelId);
            if (instrumentInstance != null && instrumentInstance.Enabled)
            {
                InitSerialManager();
                return true;
            }
            else
            {
                return false;
            }
        }
        public virtual void DesactivarComunicacion()
        {
            StopSerialManager();
        }


        public void ResetPruebas()
        {
            // Does nothing before ActivarComunicacion has loaded the record.
            if (instrumentInstance != null)
                instrumentInstance.ResetPruebasCache();
        }
       
        protected bool InitSerialManager()
        {
            // A second call while sm is set returns true without reopening.
            if (sm == null)
            {
                try
                {
                    // A nonzero TcpPort makes the factory build a TCP manager. If the same key is
                    // already open, the factory throws SerialManagerException, which is logged and
                    // rethrown.
                    sm = SerialManagerFactory.GetSerialManager(new CommConfig(instrumentInstance.Puerto,
                                                        instrumentInstance.Velocidad,
                                                        instrumentInstance.DataBits,
                                                        (StopBits)instrumentInstance.StopBits,
                                                        (Parity)instrumentInstance.Paridad,
                                                        instrumentInstance.TcpPort));
                    sm.Listen();

                    // Handlers attach only after Listen has opened the port, so log messages
                    // raised while opening are not forwarded through OnLogMessage.
                    sm.LogMessage += (sender, e) =>
                    {
                        OnLogMessage(e.Message);
                    };
                    sm.MessageReceived += sm_MessageReceived;
                    OnLogMessage("Escuchando en " + instrumentInstance.GetCommData().ToString());
                }
                catch (SerialManagerException ex)
                {
                    OnLogMessage(ex.Message);
                    throw;
                } 

                return true;
            }
            



            return true;
        }

        /// <summary>
        /// Closes through the factory by key so the shared port table is also cleaned; sm is cleared
        /// so that activating again opens the port anew.
        /// </summary>
        protected bool StopSerialManager()
        {
            if (sm != null)
            {
                try
                {
                    SerialManagerFactory.ReleaseSerialManager(instrumentInstance.GetCommData());
                    sm = null;
                    OnLogMessage("Desconectado de " + instrumentInstance.GetCommData().port);
                    return true;
                }
                catch (SerialManagerException ex)
                {
                    OnLogMessage(ex.Message);
                    return false;
                }
            }

            return true;
        }

        protected virtual void sm_MessageReceived(object sender, SerialManagerMessageReceivedEventArgs e)
        {
            // A frame can span several events; a null or empty buffer starts a new frame.
            if (receiveBuffer == null || receiveBuffer.Length == 0)
            {
                receiveBuffer = new StringBuilder(e.Message);
            }
            else
            {
                receiveBuffer.Append(e.Message);
            }


            // Example: with terminator "\r", chunks "AB" and "C\r" give one call
            // MensajeRecibido("ABC\r"); after "AB" the method just returns.
            if (!receiveBuffer.ToString().EndsWith(FIN_DE_TRAMA, StringComparison.Ordinal))
                return;


            MensajeRecibido(receiveBuffer.ToString());

            // Clearing the buffer makes the next chunk start a fresh frame.
            receiveBuffer = null;
        }

        protected virtual void MensajeRecibido(string message)
        {
            throw new NotImplementedException();
        }

        #region Apuntar un mensaje en el Log (en consola, en fichero, etc)
        protected void OnLogMessage(string message)
        {
            // A model named M logging "ok" publishes "[M] ok".
            EventPublisher.Publish<LogMessageGenerated>(
            new LogMessageGenerated { Message = string.Format("[{0}] {1}", ModelName, message) },
            null);
        }
        #endregion

        #region IInstrument Members

        

        


        public void Enviar(List<Trabajo> listaTrabajo)
        {
            
        }

        public void Recibir(DateTime desde, DateTime hasta)
        {
            throw new NotImplementedException();
        }

        public void Enviar(List<Muestra> listaTrabajo)
        {
            throw new NotImplementedException();
        }

        #endregion


        #region IInstrument Members


        public virtual int Install()
        {
            IInstrumentosRepository instRepo = ResolveType.Of<IInstrumentosRepository>();
            // A record is created only when none exists for the model, so repeated installs keep
            // stored settings. The new record starts disabled, so ActivarComunicacion returns
            // false until it is enabled.
            if (instRepo.GetInstrumentoFromModel(this.ModelId) == null)
            {
                Instrumento instrument = new Instrumento();
                instrument.Enabled = false;
                instrument.ModeloId = this.ModelId;
                instrument.Nombre = this.ModelName;
                instrument.Puerto = this.DEFAULT_PORT;
                instrument.Velocidad = this.DEFAULT_SPEED;
                instrument.DataBits = this.DEFAULT_DATABITS;
                instrument.StopBits = (int)this.DEFAULT_STOPBITS;
                instrument.Paridad = (int)this.defaultParity;
                instrument.Pruebas = this.BuildInitialTestTable();

                // Each test gets a back-reference to the new instrument before the record is
                // saved.
                foreach (InstrumentoTecnica iTest in instrument.Pruebas)
                {
                    iTest.Instrumento = instrument;
                }

                instRepo.Install(instrument);
            }


            // Instruments are known by their model id (see CommService).
            return this.ModelId;
        }

        /// <summary>
        /// Derived drivers override this to seed their test table; the base supplies an empty list.
        /// </summary>
        protected virtual IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            return new List<InstrumentoTecnica>();
        }

        #endregion


        #region IInstrument Members


        public virtual System.IO.Stream GetImageStream()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Common methods
        protected virtual string BuildNumeroMuestra(string sampleNumber)
        {
            // Uses the loaded record's prefix, so it needs ActivarComunicacion to have run.
            return SampleBuilder.BuildSampleNumber(sampleNumber, instrumentInstance.Prefix);
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            
        }

        #endregion
    }
}
