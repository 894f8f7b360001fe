/*
 * Flat copy of a client's id, name, surnames, two phones and e-mail. The copying constructor
 * accepts a null client and then leaves every property at its default.
 */
namespace SelriVan.Model.Dto
{
   public class ClienteDto
   {
      public long ClienteId { get; set; }
      public string Nombre { get; set; }
      public string Apellidos { get; set; }
      public string Telefono1 { get; set; }
      public string Telefono2 { get; set; }
      public string EMail { get; set; }
      public ClienteDto() 
      {
      }
      public ClienteDto( Cliente c) 
      {
         if (c == null) return;
          ClienteId = c.ClienteId;
          Nombre = c.Nombre;
          Apellidos = c.Apellidos;
          Telefono1 = c.Telefono1;
          Telefono2 = c.Telefono2;
          EMail = c.EMail;
      }
   }
}
