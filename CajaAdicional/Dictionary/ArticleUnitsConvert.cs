/*
 * Formats the stock quantity of the Inventario bound to the Label passed as parameter. Untracked
 * items show an infinity sign, groups show blank, and other types show a whole number or a
 * three-decimal amount with a unit suffix. Parse or cast failures return "0".
 */
using CajaAdicional.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ArticleUnitsConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Combo has no branch here, so a combo item that is tracked shows "0".
      string ret = "0";
      try {
        decimal val = decimal.Parse(value.ToString());
        Inventario item = (parameter as Label).BindingContext as Inventario;
        if (item != null) {
          // When Inventariar is false the quantity is ignored and "∞" is shown instead.
          if(item.Inventariar) {
            if (item.TypeUnit == (int)(TypeUnits.Default)) ret = string.Format("{0:0}", val);
            if (item.TypeUnit == (int)(TypeUnits.Grupo)) ret = "";
            if (item.TypeUnit == (int)(TypeUnits.Kilos)) ret = string.Format("{0:0.000}kg", val);
            // For example, 2.5 with Litros gives "2.500lt".
            if (item.TypeUnit == (int)(TypeUnits.Litros)) ret = string.Format("{0:0.000}lt", val);
            if (item.TypeUnit == (int)(TypeUnits.Metros)) ret = string.Format("{0:0.000}mt", val);
          } else ret = "∞";
        }
        return ret;
      } catch ( Exception ex) {
        System.Console.WriteLine(ex);
        return "0";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
