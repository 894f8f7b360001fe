/*
 * Creates NHibernate sessions, either a regular ISession or a stateless one.
 */
using NHibernate;

public interface IRALVetSessionFactory
{
	ISession Create();
	IStatelessSession CreateStatelessSession();
}
