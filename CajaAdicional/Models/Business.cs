/*
 * Holds the business's identity and ticket data, such as name, address, tax fields, logo and
 * footer. It also keeps flags for which of those fields are printed.
 */
namespace CajaAdicional.Models {
  public class Business {

    // Datos Base
    public int ID { get; set; }
    public string Name { get; set; }
    public string Direction { get; set; }
    public string Phone { get; set; }
    public string Rfc { get; set; }
    public string Owner { get; set; }
    public int StartNotes { get; set; }
    public string Logo { get; set; }
    public string Footer { get; set; }
    public string Estado { get; set; }
    public string Zip { get; set; }
    public string Fiscal { get; set; }

    // Opciones de Impresión
    public bool ShowOwner { get; set; }
    /// <summary>
    /// Flags that control printing only, next to the ShowOwner flag above.
    /// </summary>
    public bool ShowRFC { get; set; }
    public bool ShowRegimen { get; set; }
  }
}
