/*
 * Describes an HL7 segment that renders itself as a string.
 */
namespace SelriVan.Comm.Hl7
{
    public interface ISegment
    {
        string GetSegment();
    }
}
