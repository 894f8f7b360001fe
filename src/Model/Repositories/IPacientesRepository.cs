/*
 * Returns the default Paciente using the NHibernate session passed in.
 */
using NHibernate;

namespace SelriVan.Model.Repositories
{

    public interface IPacientesRepository
    {
        Paciente GetDefaultPatient(ISession session);
    }
}
