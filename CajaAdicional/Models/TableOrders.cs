/*
 * Holds one order for a table, with its items as a string, a paid flag and a total.
 */
namespace CajaAdicional.Models {
  public class TableOrders {

    public int id { get; set; }
    public int TableID { get; set; }
    public string Items { get; set; }
    public bool Payed { get; set; }
    public decimal Total { get; set; }
  }

}
