/*
 * Sets UpdatedAt to the local time on every IAuditInformation entity just before NHibernate
 * inserts or updates it, and leaves other entities alone. Stamp writes the value both onto the
 * entity and into the event's state array, at the slot whose persister property name is UpdatedAt.
 * The async handlers run the synchronous ones and wrap their result.
 */
namespace SelriVan.Model
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using NHibernate.Event;
    using NHibernate.Persister.Entity;

    /// <summary>
    /// Stamps UpdatedAt on IAuditInformation entities before each insert or update. The value
    /// goes into the event state too, because that state is what NHibernate writes.
    /// </summary>
    public class AuditEventListener : IPreInsertEventListener, IPreUpdateEventListener
    {
        public bool OnPreInsert(PreInsertEvent @event)
        {
            Stamp(@event.Entity, @event.Persister, @event.State);
            // Returning false lets the insert go ahead; true would veto it.
            return false;
        }

        public bool OnPreUpdate(PreUpdateEvent @event)
        {
            Stamp(@event.Entity, @event.Persister, @event.State);
            return false;
        }

        public Task<bool> OnPreInsertAsync(PreInsertEvent @event, CancellationToken cancellationToken)
        {
            return Task.FromResult(OnPreInsert(@event));
        }

        public Task<bool> OnPreUpdateAsync(PreUpdateEvent @event, CancellationToken cancellationToken)
        {
            return Task.FromResult(OnPreUpdate(@event));
        }

        private static void Stamp(object entity, IEntityPersister persister, object[] state)
        {
            var audit = entity as IAuditInformation;
            if (audit == null)
                return;
            audit.UpdatedAt = DateTime.Now;
            // The mapping must have a property named UpdatedAt, because a missing name makes
            // IndexOf return -1 and this assignment throw.
            state[Array.IndexOf(persister.PropertyNames, "UpdatedAt")] = audit.UpdatedAt;
        }
    }
}
