namespace SelriVan.Infrastructure
{
    /// <summary>
    /// Use the memento pattern to hold internal state
    /// </summary>
    public interface IMementoCapable
    {
        Properties CreateMemento();
        void SetMemento(Properties memento);
    }
}
