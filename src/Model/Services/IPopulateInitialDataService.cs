/*
 * Two operations: build default entities if necessary, and import data.
 */
namespace SelriVan.Model.Services
{
    public interface IPopulateInitialDataService
    {
        void BuildDefaultEntitiesIfNecessary();

        void ImportData();
    }
}
