/*
 * Disposable repository that finds a Tecnica by codigo in a session and returns Groups as a list
 * of strings.
 */
using System;
using NHibernate;
using NHibernate.Linq;

namespace SelriVan.Model.Repositories
{
    using System.Collections.Generic;

    public interface ITecnicasRepository : IDisposable
    {
		Tecnica Get( ISession session, string codigo);

        List<string> Groups();
    }
}
