using NHibernate;

namespace SelriVan.Model.Repositories
{
	using Core.NHibernate;

    /// <summary>
    /// GetDefaultPatient returns the patient used when none is specified.
    /// </summary>
    public interface IPacientesRepository
    {
        Paciente GetDefaultPatient(ISession session);
    }
}
