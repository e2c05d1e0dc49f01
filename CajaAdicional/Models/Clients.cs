/*
 * Holds a customer's contact, tax and credit data, including the TypePrice code that selects a
 * price tier.
 */
namespace CajaAdicional.Models {
  public class Clients {
    public int ID { get; set; }
    public string Photo { get; set; }
    public string Name { get; set; }
    public string Direcction { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string RazonSocial { get; set; }
    public string RFC { get; set; }
    public string ClientID { get; set; }
    public decimal Credits { get; set; }
    public int TypePrice { get; set; }
  }
}
