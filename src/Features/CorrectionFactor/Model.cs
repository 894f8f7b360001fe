/*
 * Holds the one Factor that the presenter builds and later applies.
 */
namespace SelriVan.Features.CorrectionFactor
{
    using SelriVan.Model;

    public class Model
    {
        public Factor Factor { get; set; }
    }
}
