/*
 * Names a place or area with an active flag.
 */
namespace CajaAdicional.Models {
  public class Places {
    public int ID { get; set; }
    public string Name { get; set; }
    public bool Active { get; set; }
  }

}
