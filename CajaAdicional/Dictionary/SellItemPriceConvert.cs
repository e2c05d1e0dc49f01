using CajaAdicional.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class SellItemPriceConvert : IMultiValueConverter {

    /// <summary>
    /// Values are Client, Price, Price2, Price3 and TypeUnit. The price shown is the one
    /// ItemToSell charges the client: its TypePrice tier, the base price when that tier is 0.
    /// Groups show the word GRUPO, like ItemPriceConvert.
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
      try {
        if (System.Convert.ToInt32(values[4]) == (int)TypeUnits.Grupo)
          return "GRUPO";

        decimal price = System.Convert.ToDecimal(values[1]);
        decimal val = price;
        if (values[0] is Clients client && client.ID > 0) {
          switch (client.TypePrice) {
            case 1:
              val = System.Convert.ToDecimal(values[2]);
              break;
            case 2:
              val = System.Convert.ToDecimal(values[3]);
              break;
          }
          if (val == 0)
            val = price;
        }
        return string.Format("{0:C}", val);
      } catch (Exception ex) {
        return "0";
      }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
