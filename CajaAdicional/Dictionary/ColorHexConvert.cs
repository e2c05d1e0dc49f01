/*
 * Turns a bound hex color string into a Xamarin.Forms Color, falling back to a fixed color when
 * the text cannot be parsed or is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ColorHexConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        return Color.FromHex(value.ToString());
      } catch (Exception ex) {
        System.Console.Write(ex);
        // Both a null value and malformed hex end here.
        return Color.Azure;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
