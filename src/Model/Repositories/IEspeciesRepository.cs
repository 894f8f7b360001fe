/*
 * Disposable repository that deletes an Especie, reporting a bool, and returns the unknown
 * Especie.
 */
using System;
using NHibernate;

namespace SelriVan.Model.Repositories
{
    public interface IEspeciesRepository: IDisposable
    {
        bool DeleteEspecie(Especie especie);
        Especie GetUnknownEspecie(ISession session);
    }
}
