using System;

namespace SelriVan.Infrastructure
{

    /// <summary>
    /// Base interface for navigable object
    /// </summary>
    public interface INavigationContent
    {
        string Title { get; }

        void Close();

        event EventHandler<EventArgs> Closed;
    }
}
