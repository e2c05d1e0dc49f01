/*
 * Formats the bound price as currency for the Inventario that is the binding context of the Label
 * passed as parameter. Group items show the word GRUPO instead of an amount.
 */
using CajaAdicional.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ItemPriceConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      string ret = "0";
      try {
        decimal val = decimal.Parse(value.ToString());
        // If the binding context is not an Inventario, item is null and the switch below throws,
        // which returns "0".
        Inventario item = (parameter as Label).BindingContext as Inventario;
        switch ((TypeUnits)item.TypeUnit) {
          case TypeUnits.Default:
            // "{0:C}" uses the current thread culture's currency symbol and decimals, not the
            // culture argument.
            ret = string.Format("{0:C}", val);
            break;
          case TypeUnits.Grupo:
            ret = string.Format("GRUPO");
            break;
          case TypeUnits.Kilos:
            ret = string.Format("{0:C}", val);
            break;
          case TypeUnits.Litros:
            ret = string.Format("{0:C}", val);
            break;
          case TypeUnits.Metros:
            ret = string.Format("{0:C}", val);
            break;
          // Combo and any unlisted TypeUnit value fall here and format as currency too.
          default:
            ret = string.Format("{0:C}", val);
            break;
        }
        return ret;
      } catch (Exception ex) {
        return "0";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return value;
    }

  }
}
