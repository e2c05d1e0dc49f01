/*
 * Maps a bound boolean-like value to a checked or unchecked icon image, and returns the value
 * unchanged on the way back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ComboItemSelectConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Boolean.Parse runs before the try, so null or non-boolean text throws out of Convert
      // instead of reaching the catch.
      Boolean selected = Boolean.Parse(value.ToString());
      try {
        if (selected) {
          return ImageSource.FromFile("images/icons/icon_check.png");
        } else {
          return ImageSource.FromFile("images/icons/icon_uncheck.png");
        }
      } catch {
        return ImageSource.FromFile("images/icons/icon_uncheck.png");
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return value;
    }
  }
}
