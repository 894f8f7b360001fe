namespace SelriVan.Features.Configuracion.Settings
{
    /// <summary>
    /// The settings screen's values, read from and written to the PropertyService.
    /// </summary>
    public class Model
    {
        public bool Spanish { get; set; }
        public bool English { get; set; }
        public bool Catalonian { get; set; }

        public int NumeroMuestraLength { get; set; }

        public bool QVetExportActivated { get; set; }
        /// <summary>
        /// Only a licensed copy can turn the QVet export on.
        /// </summary>
        public bool QVetExportEnabled { get; set; }
        public string QVetExportFolder { get; set; }

        public string SmtpServer { get; set; }
        public string SmtpUser { get; set; }
        public string SmtpPassword { get; set; }
        public int SmtpPort { get; set; }
        public string EmailFrom { get; set; }
        public string DefaultSubject { get; set; }
        public string DefaultBody { get; set; }
    }
}
