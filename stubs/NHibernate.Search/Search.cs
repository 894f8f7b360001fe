// Stand-in for NHibernate.Search's full-text session and its configuration keys.
using System.Linq;
using NHibernate.Search.Event;

namespace NHibernate.Search
{
	public static class Search
	{
		public static FullTextSession CreateFullTextSession(ISession session)
		{
			return new FullTextSession(session);
		}
	}

	/// <summary>A session that can also index the objects it has loaded.</summary>
	public class FullTextSession
	{
		private readonly ISession session;

		internal FullTextSession(ISession session)
		{
			this.session = session;
		}

		public ITransaction BeginTransaction()
		{
			return session.BeginTransaction();
		}

		public ICriteria CreateCriteria(System.Type persistentClass)
		{
			return session.CreateCriteria(persistentClass);
		}

		/// <summary>Indexes the object as saving it would, through the session factory's index listener.</summary>
		public void Index(object entity)
		{
			session.GetSessionImplementation().Listeners.PostInsertEventListeners
				.OfType<FullTextIndexEventListener>().First()
				.Add(session, entity, false);
		}
	}
}

namespace NHibernate.Search.Cfg
{
	/// <summary>The configuration properties the index is set up from.</summary>
	public static class SearchSettings
	{
		public const string DirectoryProvider = "hibernate.search.default.directory_provider";
		public const string IndexBase = "hibernate.search.default.indexBase";
	}
}
