/*
 * Holds one line of a recorded sale: item, units, tax, unit price, discount and total, with its
 * unit type.
 */
namespace CajaAdicional.Models {
  public class Historial {
    public int ID { get; set; }
    public int InvoiceID { get; set; }
    public int itemID { get; set; }
    public string Item { get; set; }
    public decimal Units { get; set; }
    public decimal Iva { get; set; }
    public decimal Price { get; set; }
    public decimal Total { get; set; }
    public string Nota { get; set; }
    public int TypeUnit { get; set; }
    public decimal UnitPeso { get; set; }
    public decimal Descuento { get; set; }
  }
}
