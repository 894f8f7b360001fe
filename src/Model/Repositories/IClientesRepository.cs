/*
 * Disposable repository that returns the not-defined Cliente from a given session.
 */
using System;
using NHibernate;
namespace SelriVan.Model.Repositories
{

	public interface IClientesRepository : IDisposable
	{
		Cliente GetNotDefinedClient(ISession session);
	}
}
