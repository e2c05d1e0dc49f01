/*
 * Records one payment entry with its pay type, currency, exchange rate, amount and change given.
 */
using System;
using CajaAdicional.Models;

namespace CajaAdicional.Models {
  public class MoneyItem {

    public PayType Type { get; set; }
    public string Currency { get; set; }
    public DateTime Date { get; set; }
    public decimal Exchange { get; set; }
    public decimal Total { get; set; }
    public decimal Change { get; set; }
    
  }
}
