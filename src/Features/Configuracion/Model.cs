/*
 * Empty model for the configuration menu, which keeps no state.
 */
namespace SelriVan.Features.Configuracion
{
    public class Model
    {
    }
}
