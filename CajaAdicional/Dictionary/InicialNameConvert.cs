/*
 * Returns the first character of the bound value's text, for example an initial for an avatar, or
 * "?" when it cannot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class InicialNameConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        return value.ToString().Substring(0, 1);
      } catch(Exception ex) {
        System.Console.Write(ex);
        // Reached for a null value and for an empty string, where Substring(0, 1) throws.
        return "?";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
