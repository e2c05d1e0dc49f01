/*
 * Reports true when the bound value's text is non-empty and false otherwise, so a view is shown
 * only when content exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ComboToVisibleConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        if(!string.IsNullOrEmpty(value.ToString())) {
          return true;
        } else {
          return false;
        }
      } catch {
        // A null value throws on ToString inside the try and therefore gives false.
        return false;
      }
    }
    

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }

  }
}
