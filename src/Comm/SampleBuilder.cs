using SelriVan.Infrastructure;

namespace SelriVan.Comm
{
    /// <summary>
    /// Turns the sample id sent by an instrument into the NumeroMuestra stored for the sample.
    /// </summary>
    public static class SampleBuilder
    {
        /// <summary>
        /// Prefix plus the trimmed id, padded with zeros to NumeroMuestraLength as the sample screen
        /// pads a typed number: "41" gives "000041". A blank id stays blank.
        /// </summary>
        public static string BuildSampleNumber(string sampleNumber, string prefix)
        {
            string numero = sampleNumber == null ? string.Empty : sampleNumber.Trim();
            if (numero.Length == 0)
            {
                return numero;
            }
            return (prefix + numero).PadLeft(PropertyService.Get<int>(PropertyService.NumeroMuestraLength, 6), '0');
        }
    }
}
