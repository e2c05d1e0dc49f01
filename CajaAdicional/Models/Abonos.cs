/*
 * Holds one payment record tied to an invoice by InvoiceID, with its date, type code and amount.
 */
using System;
using CajaAdicional.Models;

namespace CajaAdicional.Models {
  public class Abonos {

    public int ID { get; set; }
    public int InvoiceID { get; set; }
    public DateTime Date { get; set; }
    public int Type { get; set; }
    public decimal Total { get; set; }

  }

}
