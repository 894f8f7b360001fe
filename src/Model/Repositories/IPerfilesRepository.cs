/*
 * Disposable repository that looks up a Perfil by codigo within a session.
 */
using System;
using NHibernate;

namespace SelriVan.Model.Repositories
{
    public interface IPerfilesRepository : IDisposable
    {
        Perfil Get(ISession session, string codigo);
    }
}
