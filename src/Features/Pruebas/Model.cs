using System.Collections.ObjectModel;
using SelriVan.Model;

namespace SelriVan.Features.Pruebas
{
    /// <summary>
    /// Screen state for the test list: the collection shown and the selected item.
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Obtiene o establece la colección de tecnicas.
        /// </summary>
        public ObservableCollection<Tecnica> Tecnicas { get; set; }

        /// <summary>
        /// Obtiene o establece la tecnica seleccionada.
        /// </summary>
        public Tecnica PruebaSeleccionada { get; set; }
    }
}
