/*
 * Links a user to one permission id with an active flag.
 */
namespace CajaAdicional.Models {
  public class Permisos {
    public int id { get; set; }
    public int user_id { get; set; }
    public int permiso_id { get; set; }
    public bool activo { get; set; }
  }
}
