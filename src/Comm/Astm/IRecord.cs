namespace SelriVan.Comm.Astm
{

    /// <summary>
    /// Record interface 
    /// </summary>
    public interface IRecord
    {

        /// <summary>
        /// Returns the record serialised as text for transmission.
        /// </summary>
        string GetRecord();

    }
}
