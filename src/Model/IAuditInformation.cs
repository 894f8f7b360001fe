/*
 * Exposes a settable UpdatedAt timestamp for an entity's last update.
 */
namespace SelriVan.Model
{
    using System;

    public interface IAuditInformation
    {
        DateTime UpdatedAt { get; set; }
    }
}
