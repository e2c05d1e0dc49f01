/*
 * Turns a quantity bound in XAML into sale-unit text. The format comes from the TypeUnit of the
 * Inventario that is the binding context of the Label passed as the converter parameter. Counted
 * types show whole numbers, and weight, volume and length types show three decimals with a suffix.
 * Conversion is one-way.
 */
using CajaAdicional.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ArticleSellUnitsConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Stays "1" when the Label's binding context is not an Inventario, or when TypeUnit matches
      // none of the checks below.
      string ret = "1";
      try {
        // decimal.Parse and string.Format here use the current thread culture, not the culture
        // argument.
        decimal val = decimal.Parse(value.ToString());
        Inventario item = (parameter as Label).BindingContext as Inventario;
        if (item != null) {
          if (item.TypeUnit == (int)(TypeUnits.Default)) ret = string.Format("{0:0}", val);
          if (item.TypeUnit == (int)(TypeUnits.Grupo)) ret = string.Format("{0:0}", val);
          if (item.TypeUnit == (int)(TypeUnits.Combo)) ret = string.Format("{0:0}", val);
          // For example, 1.5 with Kilos gives "1.500kg", and 2 with Default gives "2".
          if (item.TypeUnit == (int)(TypeUnits.Kilos)) ret = string.Format("{0:0.000}kg", val);
          if (item.TypeUnit == (int)(TypeUnits.Litros)) ret = string.Format("{0:0.000}lt", val);
          if (item.TypeUnit == (int)(TypeUnits.Metros)) ret = string.Format("{0:0.000}mt", val);
        }
        return ret;
      } catch (Exception ex) {
        // A null value, a parameter that is not a Label, or unparseable text all end here as "0".
        System.Console.WriteLine(ex);
        return "0";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
