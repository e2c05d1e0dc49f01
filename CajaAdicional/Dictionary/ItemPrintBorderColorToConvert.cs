/*
 * Picks one of two hex color strings from a boolean, returning text rather than a Color object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ItemPrintBorderColorToConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Null or a non-boolean value throws here, since there is no catch.
      if((Boolean)value) {
        return "#ab2424";
      } else {
        return "#24ab5e";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
