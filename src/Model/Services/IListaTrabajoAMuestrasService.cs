/*
 * Transferir takes a list of Trabajo and returns a list of Trabajo.
 */
using System.Collections.Generic;

namespace SelriVan.Model.Services
{
    public interface IListaTrabajoAMuestrasService
    {
        List<Trabajo> Transferir(List<Trabajo> trabajosATransferir);
    }
}
