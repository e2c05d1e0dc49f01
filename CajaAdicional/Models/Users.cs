/*
 * Holds a user account with credentials, contact data and a list of Permisos entries.
 */
using System.Collections.Generic;

namespace CajaAdicional.Models {
  public class Users {

    public int ID { get; set; }
    public string Code { get; set; }
    public string User { get; set; }
    public string Password { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    
    /// <summary>
    /// Can be null when never assigned, since no constructor sets it.
    /// </summary>
    public List<Permisos> Access { get; set; }

    public bool Remote { get; set; }
    public string DeviceID { get; set; }
    public string Photo { get; set; }
    public string FingerPrint { get; set; }

    /// <summary>
    /// Returns the User login so pickers and lists show it.
    /// </summary>
    public override string ToString() {
      return this.User;
    }
  }
}
