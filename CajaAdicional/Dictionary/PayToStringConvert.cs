using System;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class PayToStringConvert : IValueConverter {

    /// <summary>
    /// A PayType, or its int, as the name the payment rows show.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        return (PayType)System.Convert.ToInt32(value) == PayType.CreditCard ? "Tarjeta" : "Efectivo";
      } catch (Exception ex) {
        return string.Empty;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
