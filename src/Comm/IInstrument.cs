/*
 * Disposable contract for an instrument model. It gives the model id and name, send and receive
 * support flags, and Enviar for Muestra or Trabajo lists. It also offers Recibir over a date
 * range, Install, communication on and off, and an image stream.
 */
namespace SelriVan.Comm
{
	using System.IO;
	using Model;

    public interface IInstrument : System.IDisposable
    {
        int ModelId { get; }
        string ModelName { get; }

        bool SupportsSendingData { get; }
        bool SupportsReceivingData { get; }

        bool AllowEditNumeroMuestra { get; }

        void Enviar(System.Collections.Generic.List<Muestra> listaTrabajo);
        void Enviar(System.Collections.Generic.List<Trabajo> listaTrabajo);

        void Recibir(System.DateTime desde, System.DateTime hasta);

        int Install();

        bool ActivarComunicacion();
        Stream GetImageStream();
        void DesactivarComunicacion();

        void ResetPruebas();
    }
}
