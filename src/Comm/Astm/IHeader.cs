/*
 * Describes a record header source that exposes its delimiter characters, the header text and
 * terminators, either standard or chosen by a TerminatorCodes value.
 */
namespace SelriVan.Comm.Astm
{

    /// <summary>
    /// RecordHeader interface 
    /// </summary>
    public interface IHeader
    {
        string DelimiterChars { get; }

        string GetHeader();

        string GetTerminator(); // Terminator Standard

        string GetTerminator(ASTM_Header.TerminatorCodes code);

    }
}
