/*
 * A settings row holding an id, a database version number and license bytes.
 */
namespace SelriVan.Model
{
    public class Settings
    {
        public virtual int Id { get; set; }
        public virtual int DbVersion { get; set; }
        public virtual byte[] LicenseData { get; set; }
    }
}
