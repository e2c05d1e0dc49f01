/*
 * Passes a bound boolean through as a visibility flag. There is no catch, so the cast needs an
 * actual boolean.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class IsPromoVisibleToConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {

      // A null or non-boolean value throws InvalidCastException or NullReferenceException here.
      if ((Boolean)value) return true;
      return false;

    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return value;
    }
  }
}
