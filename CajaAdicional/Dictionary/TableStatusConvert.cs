/*
 * Maps a table's numeric status to a Color and to a Spanish label, using two six-entry arrays
 * indexed by the status. Status 2, for example, gives TableColors.Pedido and "Pedido". Bad input
 * falls back to the first entry, and both converters work one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class TableStatusConvert : IValueConverter {

    static readonly Color[] colors = {
      TableColors.Libre, TableColors.Esperando, TableColors.Pedido,
      TableColors.Preparado, TableColors.Pagado, TableColors.Reservado
    };

    /// <summary>
    /// Table status 0..5 in the order of the TableColors fields; any other value shows as free.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        return colors[System.Convert.ToInt32(value)];
      } catch (Exception ex) {
        return TableColors.Libre;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }

  public class TableStatusStringConvert : IValueConverter {

    /// <summary>
    /// Kept in the same order as colors, so a status's label and colour always agree.
    /// </summary>
    static readonly string[] names = { "Libre", "Esperando", "Pedido", "Preparado", "Pagado", "Reservado" };

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      try {
        return names[System.Convert.ToInt32(value)];
      } catch (Exception ex) {
        // An out-of-range status such as 6 or -1 throws on the index and shows as "Libre"; null
        // converts to 0 and lands on the same entry.
        return names[0];
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      throw new NotImplementedException();
    }
  }
}
