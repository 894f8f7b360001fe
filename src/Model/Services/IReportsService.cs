/*
 * Looks up a Report by id and supplies the default master report and default report id.
 */
namespace SelriVan.Model.Services
{
    public interface IReportsService
    {
        Report GetReportFromId(int id);

        Report GetDefaultMasterReport();

        int GetDefaultReport();
    }
}
