/*
 * Turns a numeric status into display text by indexing Strings.InvoiceStatus, with a fixed
 * fallback label for bad input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class NoteStatusConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        int val = System.Convert.ToInt32(value.ToString());
        // An index outside the table throws, which is caught and returns "Desconocido".
        return Strings.InvoiceStatus[val];
      } catch ( Exception ex ) {
        System.Console.Write(ex);
        return "Desconocido";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return null;
    }
  }
}
