/*
 * Decodes a Base64 string of JSON into a list of mComboItemBox entries. It renders one bulleted
 * line per item name, returning an empty string for null input or any failure.
 */
using CajaAdicional.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace CajaAdicional.Dictionary {
  public class ComboToItemsConvert : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      string res = string.Empty;
      try {
        if (value != null) {
          // The bytes are read with Encoding.Default, so they must be in that encoding.
          var serial = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String(value.ToString()));
          if (!string.IsNullOrEmpty(serial)) {
            var items = JsonConvert.DeserializeObject<List<mComboItemBox>>(serial);
            foreach (mComboItemBox item in items) {
              // For example, items named "A" and "B" give "᛫ A\n᛫ B\n", with a trailing newline.
              res += "᛫ " + item.name + "\n";
            }
          }
        }
        return res;
      } catch {
        return "";
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      return value;
    }
  }
}
