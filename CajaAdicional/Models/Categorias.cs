/*
 * Describes a product category with its display color, item count and visibility flags.
 */
namespace CajaAdicional.Models {
  public class Categorias {

    public int Id { get; set; }
    public string Name { get; set; }
    public string Color { get; set; }
    public int Count { get; set; }
    public bool Active { get; set; }
    public bool MenuShow { get; set; }

    /// <summary>
    /// Returns Name so pickers and lists show the category name.
    /// </summary>
    public override string ToString() {
      return this.Name;
    }
  }
}
