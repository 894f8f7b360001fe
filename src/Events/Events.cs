/*
 * These are plain message classes, sent through EventPublisher.Publish to tell other parts of the
 * program that data or state changed. Most carry only enough to say what changed, such as an id,
 * an UpdateAction or a date.
 */
using System;
using SelriVan.Model;

namespace SelriVan.Events
{
    public class SettingsUpdated
    {
        /// <summary>
        /// The Settings presenter publishes an empty string here after it has written all its
        /// settings at once.
        /// </summary>
        public string PropertyUpdated { get; set; }
    }

    public class InstrumentoUpdated
    {
        public int ModeloId { get; set; }
        public UpdateAction Action { get; set; }
    }

    /// <summary>
    /// It carries no data, so the event on its own is the whole message.
    /// </summary>
    public class LicenseStatusChanged { }

    public class LogMessageGenerated { public string Message { get; set; } }

    public class PerfilUpdated
    {
        public String Id { get; set; }
    }

    public class EspecieUpdated
    {
        /// <summary>
        /// The Especies presenter publishes this with Id left at its default, 0.
        /// </summary>
        public long Id { get; set; }
    }

    public class MuestraUpdated
    {
        public long Id { get; set; }
        public UpdateAction Action { get; set; }
        public DateTime Fecha { get; set; }
    }

    public class PacienteSelectedChanged
    {
        public Paciente PacienteSelected { get; set; }
    }

    public class TecnicaUpdated
    {
        public string Id { get; set; }
        public UpdateAction Action { get; set; }
    }
}
