/*
 * Base driver for instruments that speak ASTM over a serial link, configured from serial settings
 * and a TCP port. Subclasses build the outgoing messages and headers, while this class opens the
 * link, parses incoming messages and keeps a per-instrument work list in step with storage.
 * ActivarComunicacion loads the instrument record and opens the link, and it must run before
 * anything that uses either. For each received message the link calls sm_MessageReceived, which
 * collects requests, comments and results, sends queued jobs, merges results into the work list,
 * saves it, hands it to the transfer service and clears it. Cargar builds the list from lab
 * samples, translating lab test codes to instrument codes, and results are translated back the
 * other way.
 */
namespace SelriVan.Comm.Astm
{
    using SelriVan.Comm.AstmImplementation;
    using SelriVan.Core.Services.LoggingService;
    using SelriVan.Infrastructure;
    using SelriVan.Model;
    using SelriVan.Model.Repositories;
    using SelriVan.Model.Services;
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Text;
    using Attr = System.Attribute;

    public abstract class Astm3 : IInstrument, IDisposable
    {
        private string modelName = String.Empty;

        /// <summary>
        /// Only Install reads these defaults, when it creates a new instrument record.
        /// DEFAULT_PARITY is never assigned, so it holds default(Parity), which is Parity.None.
        /// </summary>
        protected Int32 DEFAULT_DATABITS = 8;
        protected String DEFAULT_PORT = "COM1";
        protected StopBits DEFAULT_STOPBITS = StopBits.One;
        protected int DEFAULT_SPEED = 9600;
        protected Parity DEFAULT_PARITY;

        /// <summary>
        /// ProcessSamplesRequested drains this queue after each received message and sends its jobs
        /// in per-sample batches.
        /// </summary>
        public Queue<Trabajo> TrabajosPendientesEnviar = new Queue<Trabajo>();
        /// <summary>
        /// ResultReceived fills this list during parsing and ProcessReceivedResults empties it at
        /// the end, so it only holds results from the message being processed.
        /// </summary>
        public List<Trabajo> ResultadosRecibidos = new List<Trabajo>();
        /// <summary>
        /// Readable notes built from order-level comments. Result-level comments go into the job's
        /// Estado instead.
        /// </summary>
        public List<String> ComentariosRecibidos = new List<string>();

        /// <summary>
        /// In-memory work list. A reload replaces it, SaveTrabajosListAndSignalChange persists it,
        /// and it is cleared after each received message is transferred.
        /// </summary>
        protected List<Trabajo> trabajos = new List<Trabajo>();
        public List<Trabajo> Trabajos
        {
            get { return this.trabajos; }
        }

        protected Int32 instrumentId;
        protected IHeader header;
        protected Instrumento instrumentInstance;
        protected Int32 instrumentoId;
        /// <summary>
        /// InitSerialManager sets this once and it stays null until then. Recibir and
        /// SendTestUnavailable both send through it.
        /// </summary>
        protected IAstmFSM astm;

        private Int32 modelId;
        /// <summary>
        /// Reads the model id from a ModelIdAttribute on the concrete class and caches it. A class
        /// without the attribute yields 0, which is not cached, so the attribute scan repeats on
        /// every read.
        /// </summary>
        public Int32 ModelId
        {
            get
            {
                if (this.modelId > 0)
                {
                    return this.modelId;
                }

                // UGLY !!
                var atributes = this.GetType().GetCustomAttributes(true);
                foreach (Attr atr in atributes)
                {
                    var ia = atr as ModelIdAttribute;
                    if (ia != null)
                    {
                        this.modelId = ia.InstrumentId;
                        return this.modelId;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Unlike ModelId, this scans the attributes on every read. modelName only keeps the last
        /// value found, and an empty string is returned when the class has no ModelNameAttributte.
        /// </summary>
        public String ModelName
        {
            get
            {
                // UGLY !!
                var atributes = this.GetType().GetCustomAttributes(true);
                foreach (Attr atr in atributes)
                {
                    var ia = atr as ModelNameAttributte;
                    if (ia != null)
                    {
                        this.modelName = ia.ModelName;
                        return this.modelName;
                    }
                }
                return string.Empty;
            }
        }

        public event EventHandler<CommLogMessageEventArgs> CommLogMessage;

        public event EventHandler<InstrumentSignalSentEventArgs> MessageSuccessfullySent;

        public event EventHandler<EventArgs> InstrumentoOnline;

        /// <summary>
        /// Static, so every driver instance shares it. GetListaTrabajo lowers it and Cargar resets
        /// it.
        /// </summary>
        private static int notFoundIndex;

        /// <summary>
        /// Actives the comm.
        /// </summary>
        /// <returns></returns>
        public virtual Boolean ActivarComunicacion()
        {
            this.GetCustomInstrumentHeader();
            // Looks up the stored instrument by model id. The link is opened only when that record
            // exists and is enabled; otherwise false is returned and nothing is started.
            IInstrumentosRepository instrumentosRepository = ResolveType.Of<IInstrumentosRepository>();
            this.instrumentInstance = instrumentosRepository.GetInstrumentoFromModel(this.ModelId);
            if (this.instrumentInstance != null && this.instrumentInstance.Enabled)
            {
                this.InitSerialManager();
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual void DesactivarComunicacion()
        {
            this.StopSerialManager();
        }


        public void ResetPruebas()
        {
            if (this.instrumentInstance != null)
            {
                this.instrumentInstance.ResetPruebasCache();
            }
        }


        protected void InitSerialManager()
        {
            // The link is created only once, while astm is still null, from the port settings of
            // instrumentInstance, so that record must already be loaded.
            if (this.astm == null)
            {
                CommConfig commConfig = new CommConfig(
                    this.instrumentInstance.Puerto,
                    this.instrumentInstance.Velocidad,
                    this.instrumentInstance.DataBits,
                    (StopBits)this.instrumentInstance.StopBits,
                    (Parity)this.instrumentInstance.Paridad,
                    this.instrumentInstance.TcpPort);

                try
                {
                    // The factory routes incoming messages to sm_MessageReceived and send
                    // confirmations to astm_MessageSent.
                    this.astm = AstmFSM_Factory.GetAstmFSMFromSerialManager(
                        commConfig,
                        new EventHandler<AstmMessageReceivedEventArgs>(this.sm_MessageReceived),
                        new EventHandler<EventArgs>(this.astm_MessageSent));

                    this.astm.AstmStateChanged += new EventHandler<AstmStatusEventArgs>(astm_AstmStateChanged);

                    this.OnLogMessage("Esperando comunicación en " + commConfig.port);
                }
                catch (SerialManagerException ex)
                {
                    this.OnLogMessage(ex.Message);
                    // The error is logged and rethrown. astm stays null, so a later call tries
                    // again.
                    throw;
                }
            }
        }

        protected bool StopSerialManager()
        {
            return true;
        }

        private void astm_AstmStateChanged(object sender, AstmStatusEventArgs e)
        {
            this.OnLogMessage("DEBUG: " + e.Status);
        }


        /// <summary>
        /// Checks the online.
        /// Routine used to find out what is the port to which the analyzer is connected. 
        /// It tries to establish a communication (sending an ENQ) throught a com port. 
        /// If it gets a response, that port is the one we are looking for
        /// </summary>
        /// <param name="instrumentoId">The instrumento id.</param>
        /// <returns></returns>
        public void CheckOnline(Int32 instrumentoId)
        {
            this.instrumentoId = instrumentoId;
            // Subscribing before CheckOnline starts means a reply raised during that call is still
            // seen. InitSerialManager needs instrumentInstance already loaded.
            this.InitSerialManager();
            // method one... call start communication and receive data and set port to which it has responded
            this.astm.InstrumentOnline += new EventHandler<EventArgs>(astm_InstrumentOnline);
            this.astm.CheckOnline();
        }

        private void astm_InstrumentOnline(object sender, EventArgs e)
        {
            // Removing the handler here makes the online notification fire once per CheckOnline
            // call. The event is copied to a local before the null check and the call.
            this.astm.InstrumentOnline -= new EventHandler<EventArgs>(this.astm_InstrumentOnline);
            EventHandler<EventArgs> eh = this.InstrumentoOnline;
            if (eh != null)
            {
                eh(sender, e);
            }
        }

        private void astm_MessageSent(object sender, EventArgs e)
        {
            this.OnMessageSuccessfullySent();
        }

        /// <summary>
        /// A confirmed send is treated as covering the whole work list: every job is marked
        /// Enviado, then the list is saved and the event raised.
        /// </summary>
        private void OnMessageSuccessfullySent()
        {
            // Set retransmission status flag and save this sample in order to log its retransmission
            this.trabajos.ForEach(t => t.Estado = "Enviado");
            this.SaveTrabajosListAndSignalChange();

            if (this.MessageSuccessfullySent != null)
            {
                this.MessageSuccessfullySent(this, new InstrumentSignalSentEventArgs(this.instrumentoId));
            }
        }

        public void BorrarTrabajos(Int32 instrumentoId)
        {
            this.instrumentoId = instrumentoId;
            // Saving the emptied list also empties the stored list for that instrument.
            this.trabajos.Clear();            
            Trabajo.SaveList(this.trabajos, instrumentoId);
        }

        public void Refresh(Int32 instrumentoId)
        {
            this.instrumentoId = instrumentoId;
            this.GetListaTrabajo(instrumentoId);
            this.OnListaTrabajoUpdated();
        }

        private void GetListaTrabajo(Int32 instrumentoId)
        {
            this.trabajos = Trabajo.GetListTrabajo(instrumentoId);
            // Find the absolute minimum number
            this.trabajos.ForEach(t => notFoundIndex = Math.Min(notFoundIndex, t.MuestraId));
            // notFoundIndex ends one below the smallest of its previous value and every loaded
            // MuestraId. Starting from 0 with ids 5 and 3 it becomes -1, and a second load of the
            // same list gives -2.
            notFoundIndex--;
        }

        protected void OnListaTrabajoUpdated()
        {
            if (this.ListaTrabajoUpdated != null)
            {
                this.ListaTrabajoUpdated(this, new InstrumentSignalSentEventArgs(this.instrumentoId));
            }
        }

        public event EventHandler<InstrumentSignalSentEventArgs> ListaTrabajoUpdated;

        private void sm_MessageReceived(object sender, AstmMessageReceivedEventArgs e)
        {
            // Order matters here. Parsing fills the request queue and the result list, sending and
            // merging then consume them, and only after the list is saved is it handed to the
            // transfer service and cleared. Empty messages are ignored.
            if (String.IsNullOrEmpty(e.Message))
            {
                return;
            }
            this.AnalizarMensaje(e.Message);
            this.ProcessSamplesRequested();
            this.ProcessReceivedResults();

            var listaTrabajoAMuestras = ResolveType.Of<IListaTrabajoAMuestrasService>();
            listaTrabajoAMuestras.Transferir(this.trabajos);
            // After the transfer the in-memory list stays empty until Refresh, Cargar or another
            // load fills it again. ProcessReceivedResults has already saved it by this point.
            this.trabajos.Clear();
        }

        public virtual void AnalizarMensaje(String message)
        {
            // Query records are dispatched first, then, for each patient and order, the order's
            // comments before its results. The handlers only collect or log; nothing is sent from
            // here.
            var astmMessage = new AstmMessage(message);
            foreach (var r in astmMessage.Requests)
            {
                this.SampleRequested(r);
            }

            foreach (var p in astmMessage.Patients)
            {
                foreach (var o in p.orderRecords)
                {
                    foreach (var c in o.commentRecords)
                    {
                        this.OrderCommentReceived(o, c);
                    }

                    foreach (var r in o.resultRecords)
                    {
                        this.ResultReceived(o, r);
                    }
                }
            }
        }

        protected virtual void ProcessSamplesRequested()
        {
            // Drains the queue and sends one batch each time a sample number appears for the first
            // time. For example, queue A, A, B sends [A, A] when B is dequeued and [B] after the
            // loop. Jobs not yet in the work list are added, and the list is saved once at the
            // end.
            if (this.TrabajosPendientesEnviar.Count > 0)
            {
                List<string> muestrasEnviadas = new List<string>();
                List<Trabajo> muestrasAEnviar = new List<Trabajo>();

                // Send requested samples
                while (this.TrabajosPendientesEnviar.Count > 0)
                {
                    Trabajo solicitud = this.TrabajosPendientesEnviar.Dequeue();

                    // A sample number seen earlier does not flush the batch, so a repeat that
                    // arrives after a different sample joins that other sample's batch.
                    if (!muestrasEnviadas.Contains(solicitud.Muestra))
                    {
                        muestrasEnviadas.Add(solicitud.Muestra);

                        if (muestrasAEnviar.Count > 0)
                        {
                            this.OnLogMessage(String.Format("Se envía muestra {0}", muestrasAEnviar[0].Muestra));
                            this.Enviar(muestrasAEnviar);
                            muestrasAEnviar = new List<Trabajo>();
                        }
                    }

                    muestrasAEnviar.Add(solicitud);

                    // Duplicates are judged by instrument, MuestraId and test code, not by sample
                    // number.
                    if (!this.ExisteTrabajoEnListaTrabajo(solicitud))
                    {
                        this.trabajos.Add(solicitud);
                    }

                }

                if (muestrasAEnviar.Count > 0)
                {
                    // Send remaining samples
                    this.OnLogMessage(String.Format("Se envía muestra {0}", muestrasAEnviar[0].Muestra));
                    this.Enviar(muestrasAEnviar);
                }

                this.SaveTrabajosListAndSignalChange();
            }
        }

        protected virtual void ProcessReceivedResults()
        {
            // Translate instrument test code to the laboratory's test code
            this.ResultadosRecibidos.ForEach(r =>
                {
                    // A code with no lab equivalent is logged, and TecnicaId takes that blank
                    // value so the RemoveAll below drops the result when it is empty.
                    var pruebaSelriVanCodigo = this.instrumentInstance.GetPruebaSelriVan(r.TecnicaId);

                    if (string.IsNullOrWhiteSpace(pruebaSelriVanCodigo))
                    {
                        this.OnLogMessage(string.Format("No existe equivalencia en SelriVan para la prueba {0}", r.TecnicaId));
                    }

                    r.TecnicaId = pruebaSelriVanCodigo;
                });

            // Remove unknown tests
            this.ResultadosRecibidos.RemoveAll(x => x.TecnicaId.Length == 0);

            // Only used to write one log line per sample.
            List<String> muestrasConResultados = new List<string>();
            foreach (var resultado in this.ResultadosRecibidos)
            {
                // Try to find it by specimen
                var index = this.trabajos.FindIndex(tr => tr.Muestra.Equals(resultado.Muestra) && tr.TecnicaId.Equals(resultado.TecnicaId));

                // A new job is appended only when none was found, and index then points to it.
                var trabajo = index < 0 ? this.GetTrabajoFromMuestraTecnica(resultado.Muestra, resultado.TecnicaId) : null;

                // A non-null trabajo means no job matched. A freshly built job has no Estado, so
                // it takes the result's Estado as is, and index is then pointed at the appended
                // job.
                if (trabajo != null)
                {
                    // Comment Flag?
                    if (!String.IsNullOrEmpty(resultado.Estado))
                    {
                        // Add Comment state to list work status
                        if (!String.IsNullOrEmpty(trabajo.Estado))
                        {
                            trabajo.Estado = resultado.Estado + " - " + trabajo.Estado;
                        }
                        else
                        {
                            trabajo.Estado = resultado.Estado;
                        }
                    }

                    this.trabajos.Add(trabajo);
                    index = this.trabajos.Count - 1;
                }

                if (!String.IsNullOrEmpty(this.trabajos[index].Resultado))
                {
                    this.trabajos[index].Estado += String.Format("* {0}: {1} */ {2}",
                        this.trabajos[index].FechaActualizacion.ToString("ddMMMhhmm"),
                        this.trabajos[index].Resultado,
                        this.trabajos[index].Estado);
                }
                // The new value and the parse time replace the job's values. For a matched job,
                // the result's Estado is not copied.
                this.trabajos[index].Resultado = resultado.Resultado;
                this.trabajos[index].FechaActualizacion = resultado.FechaActualizacion;

                if (!muestrasConResultados.Contains(resultado.Muestra))
                {
                    this.OnLogMessage(String.Format("Resultados recibidos de la muestra {0}", resultado.Muestra));
                    muestrasConResultados.Add(resultado.Muestra);
                }
            }
            // Clearing here keeps the same results from being merged again on the next message.
            this.ResultadosRecibidos.Clear();
            this.SaveTrabajosListAndSignalChange();
        }

        protected void SaveTrabajosListAndSignalChange()
        {
            // Saves first and then raises ListaTrabajoUpdated, so listeners see what was stored.
            Trabajo.SaveList(this.trabajos, this.instrumentoId);
            this.OnListaTrabajoUpdated();
        }

        private void OrderCommentReceived(ASTM_OrderRecord order, ASTM_CommentRecord comment)
        {
            // The note uses the order's specimen id as received, without BuildNumeroMuestra.
            var specimenId = order.GetField(ASTM_OrderRecord.Fields.SpecimenId);
            var commentText = comment.GetField(ASTM_CommentRecord.Fields.CommentText);
            this.ComentariosRecibidos.Add(string.Format("Muestra {0} se recibe el siguiente mensaje: {1}", specimenId, commentText));
        }

        protected virtual void ResultReceived(ASTM_OrderRecord orderRecord, ASTM_ResultRecord resultRecord)
        {
            // Builds one job per result record, with the sample number given the instrument
            // prefix. The test code is the fourth component of UniversalTestId: "^^^GLU" split on
            // '^' gives "", "", "", "GLU", so GLU. With fewer than four components the raw record
            // is logged and the result skipped.
            var t = new Trabajo();
            t.FechaActualizacion = DateTime.Now;
            t.Muestra = orderRecord.GetField(ASTM_OrderRecord.Fields.SpecimenId);
            t.Muestra = BuildNumeroMuestra(t.Muestra);
            String[] test = resultRecord.GetField(ASTM_ResultRecord.Fields.UniversalTestId).Split(resultRecord.componentDelimiter);
            if (test.Length < 4)
            {
                LoggingService.Error("ResultReceived: unexpected UniversalTestId format.");
                LoggingService.Error(resultRecord.GetRecord());
                this.OnLogMessage("ResultReceived: unexpected UniversalTestId format.");
                this.OnLogMessage(resultRecord.GetRecord());
                return;
            }
            t.TecnicaId = test[3];
            t.Resultado = resultRecord.GetField(ASTM_ResultRecord.Fields.DataValue);
            t.Estado = String.Empty;

            if (resultRecord.commentRecords.Count > 0)
            {
                // Result comments pass through TranslateCommentCode and are joined after "(!) "
                // with no separator, so codes A and B give "(!) AB".
                StringBuilder sb = new StringBuilder("(!) ");
                for (int i = 0; i < resultRecord.commentRecords.Count; i++)
                {
                    sb.Append(this.TranslateCommentCode(resultRecord.commentRecords[i].GetField(ASTM_CommentRecord.Fields.CommentText)));
                }
                t.Estado = sb.ToString();
            }
            this.ResultadosRecibidos.Add(t);
        }

        protected virtual string TranslateCommentCode(string codigoComentario)
        {
            // Subclasses can override this to map instrument comment codes to text; the default
            // returns the code unchanged.
            return codigoComentario;
        }

        private void SampleRequested(ASTM_RequestRecord requestRecord)
        {
            // This only logs: it uses the second component of StartRangeId when present, otherwise
            // the whole field, so "^1234" logs 1234. Nothing is queued or answered.
            var buffer = requestRecord.GetField(ASTM_RequestRecord.Fields.StartRangeId).Split(requestRecord.componentDelimiter);

            this.OnLogMessage(string.Format("Se solicitan datos de {0}",
                buffer.Length > 1 ? buffer[1] : buffer[0]));
        }

        protected Trabajo GetTrabajoFromMuestraTecnica(String muestra, String tecnicaId)
        {
            return new Trabajo() { Muestra = muestra, TecnicaId = tecnicaId };
        }

        private Trabajo GetTrabajoFromMuestraTecnica(Muestra solicitud, String tecnicaId)
        {
            return null;
        }

        private void BuildListaTrabajo(int instrumentoId, List<Muestra> muestras)
        {
            this.instrumentoId = instrumentoId;
            // For every requested test of every sample, the lab code is mapped to the instrument
            // code. Tests without a mapping are skipped, and jobs already listed are not added
            // again.
            foreach (var solicitud in muestras)
            {
                foreach (var prueba in solicitud.Resultados)
                {
                    // Get the laboratory's test code translated to instrument test code
                    var testId = instrumentInstance.GetPruebaInstrumento(prueba.Prueba.Codigo);
                    if (!String.IsNullOrWhiteSpace(testId))
                    {
                        var t = new Trabajo();
                        t.InstrumentoId = instrumentoId;
                        t.MuestraId = (int)solicitud.MuestraId;
                        t.TecnicaId = testId;
                        t.Muestra = BuildNumeroMuestra(solicitud.NumeroMuestra);
                        t.FechaActualizacion = solicitud.Fecha;
                        // New jobs take the sample's date and start as "Pendiente de enviar".
                        t.Estado = "Pendiente de enviar";
                        if (!ExisteTrabajoEnListaTrabajo(t))
                        {
                            this.trabajos.Add(t);
                        }
                    }
                }
            }
        }

        protected bool ExisteTrabajoEnListaTrabajo(SelriVan.Model.Trabajo t)
        {
            // A job is identified by instrument, MuestraId and test code; the sample text Muestra
            // is not compared.
            return this.trabajos.Exists(t1 => t1.InstrumentoId.Equals(t.InstrumentoId) && t1.MuestraId.Equals(t.MuestraId) && t1.TecnicaId.Equals(t.TecnicaId));
        }

        /// <summary>
        /// Send message to the analyzer
        /// </summary>
        public void Enviar()
        {
            throw new NotImplementedException();
        }

        public virtual void Enviar(List<Trabajo> solicitudes)
        {
        }

        public virtual void Enviar(List<Muestra> solicitudes)
        {
        }


        public virtual void Recibir(DateTime desde, DateTime hasta)
        {
            // The subclass builds the query for the time range, and an empty string means nothing
            // is sent. astm must already be set by opening the link.
            String message = this.GetAstmRequestMessageFromTrabajos(desde, hasta);
            if (!String.IsNullOrEmpty(message))
            {
                this.astm.SendMessage(message);
            }
        }

        protected abstract String GetAstmRequestMessageFromTrabajos(DateTime desde, DateTime hasta);
        protected abstract String GetAstmRequestMessageFromTrabajos(List<Trabajo> listaTrabajos);
        protected abstract string GetAstmMessageFromTrabajos(List<Trabajo> listaTrabajos);
        protected abstract IHeader GetCustomInstrumentHeader();

        protected virtual void SendTestUnavailable(ASTM_RequestRecord requestRecord)
        {
            // The reply to a query is just a header and a terminator whose code says no
            // information is available for it.
            var myHeader = this.GetCustomInstrumentHeader();
            var message = myHeader.GetHeader()
                        + myHeader.GetTerminator(ASTM_Header.TerminatorCodes.NoInformationAvailableForLastQuery);

            this.astm.SendMessage(message);
        }

        /// <summary>
        /// Carga la lista de trabajo.
        /// </summary>
        public void Cargar(int instrumentoId, List<Muestra> solicitudes, bool borrarLista)
        {
            // Without borrarLista the stored list is reloaded and the new samples are merged into
            // it. With it, the stored list is deleted, the in-memory list replaced and
            // notFoundIndex reset to 0. Either way the result is saved and announced.
            if (!borrarLista)
            {
                this.GetListaTrabajo(instrumentoId);
            }
            else
            {
                Trabajo.DeleteListaTrabajo(instrumentoId);
                this.trabajos = new List<Trabajo>();
                notFoundIndex = 0;
            }
            this.BuildListaTrabajo(instrumentoId, solicitudes);
            this.SaveTrabajosListAndSignalChange();
        }

        protected abstract ASTM_PatientRecord CreatePatientRecord(string delimiterDefinition, Paciente paciente, string numeroMuesta, string doctorName);
        protected abstract ASTM_OrderRecord CreateOrderRecord(string modelName, string delimiterDefinition, string muestraId, List<string> tecnicasId);
        protected abstract ASTM_OrderRecord CreateOrderRecord(string modelName, string delimiterDefinition, string muestraId, string tecnicaId);

        public virtual int Install()
        {
            IInstrumentosRepository iRepository = ResolveType.Of<IInstrumentosRepository>();
            // A disabled instrument with the default port settings and the subclass's initial test
            // table is created only if none exists for this model. An existing record is left
            // untouched, and the model id is returned in both cases.
            var instrumento = iRepository.GetInstrumentoFromModel(this.ModelId);
            if (instrumento == null)
            {
                instrumento = new Instrumento();
                instrumento.Enabled = false;
                instrumento.ModeloId = this.ModelId;
                instrumento.Nombre = this.ModelName;
                instrumento.Puerto = this.DEFAULT_PORT;
                instrumento.Velocidad = this.DEFAULT_SPEED;
                instrumento.DataBits = this.DEFAULT_DATABITS;
                instrumento.StopBits = (int)this.DEFAULT_STOPBITS;
                instrumento.Paridad = (int)this.DEFAULT_PARITY;
                instrumento.Pruebas = this.BuildInitialTestTable();
                foreach (InstrumentoTecnica t in instrumento.Pruebas)
                {
                    // Each test is linked back to its instrument before the record is installed.
                    t.Instrumento = instrumento;
                }
                iRepository.Install(instrumento);
            }
            return instrumento.ModeloId;
        }

        protected virtual IList<InstrumentoTecnica> BuildInitialTestTable()
        {
            return new List<InstrumentoTecnica>();
        }


        /// <summary>
        /// Publishes a log message tagged with the model name.
        /// </summary>
        protected void OnLogMessage(String message)
        {
            // Every message is prefixed with the model name, as in "[Model] text".
            var thisMessage = string.Format("[{0}] {1}", this.ModelName, message);
            SelriVan.Infrastructure.EventPublisher.Publish(new Events.LogMessageGenerated() { Message = thisMessage }, null);
        }

        /// <summary>
        /// Gets the image stream.
        /// </summary>
        /// <returns></returns>
        public virtual System.IO.Stream GetImageStream()
        {
            throw new NotImplementedException();
        }

        protected String GetAstmMessageFromTrabajo_MultipleTestsInOneOrderRecord(List<Trabajo> listaTrabajos)
        {
            List<IRecord> patientsRecordList = new List<IRecord>();

            return this.GetAstmMessageString(patientsRecordList);
        }

        protected string GetAstmMessageFromTrabajos_OneTestOneOrderRecord(List<Trabajo> listaTrabajos)
        {
            List<IRecord> patientsRecordList = new List<IRecord>();

            return this.GetAstmMessageString(patientsRecordList);
        }

        private string GetAstmMessageString(List<IRecord> patientsRecordList)
        {
            // The message is the header, then each record's text, then the terminator, all taken
            // from the header field, which must be set.
            StringBuilder sb = new StringBuilder();

            sb.Append(this.header.GetHeader());

            for (int i = 0; i < patientsRecordList.Count; i++)
            {
                sb.Append(patientsRecordList[i].GetRecord());
            }

            sb.Append(this.header.GetTerminator());

            return sb.ToString();
        }

        protected virtual string BuildNumeroMuestra(string sampleNumber)
        {
            // instrumentInstance must be loaded, because the prefix comes from it.
            return SampleBuilder.BuildSampleNumber(sampleNumber, this.instrumentInstance.Prefix);
        }

        /// <summary>
        /// True si el equipo es capaz de enviar y recibir datos
        /// </summary>
        /// <value><c>true</c> if [supports sending data]; otherwise, <c>false</c>.</value>
        public bool SupportsSendingData
        {
            get { throw new NotImplementedException(); }
        }

        public bool SupportsReceivingData
        {
            get { throw new NotImplementedException(); }
        }

        public bool AllowEditNumeroMuestra
        {
            get { throw new NotImplementedException(); }
        }


        public void Dispose()
        {
        }
    }
}
