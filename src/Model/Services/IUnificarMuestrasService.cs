/*
 * Unificar takes several Muestra objects and returns a single Muestra.
 */
using System.Collections.Generic;

namespace SelriVan.Model.Services
{
    public interface IUnificarMuestrasService
    {
        Muestra Unificar(List<Muestra> muestrasAUnificar);
    }
}
