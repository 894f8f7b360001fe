/*
 * Gives the next sample number, a default Muestra, and a duplicate-number check that excludes one
 * id.
 */
namespace SelriVan.Model.Repositories
{
    public interface IMuestrasRepository
    {
        string GetNextNumeroMuestra();

        Muestra GetDefaultMuestra();

        bool ExisteNumeroMuestra(string numeroMuestra, long idToExclude);
    }
}
