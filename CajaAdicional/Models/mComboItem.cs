/*
 * Holds one selectable combo entry, and can copy same-named public members from another object
 * through reflection.
 */
using System.Reflection;

namespace CajaAdicional.Models {
  public class mComboItem {
    
    public string cid { get; set; }
    public int order { get; set; }
    public string image { get; set; }
    public string name { get; set; }
    public decimal total { get; set; }

    /// <summary>
    /// Copies public fields first, then public properties, matching them by name and skipping
    /// members the destination lacks.
    /// </summary>
    public void Copy(object src) {
      if (src == null) return;
      var srcFields = src.GetType().GetFields();
      var destType = this.GetType();
      foreach (var field in srcFields) {
        var destField = destType.GetField(field.Name);
        if (destField != null) {
          // SetValue throws if the source field's type cannot be assigned to the destination
          // field.
          destField.SetValue(this, field.GetValue(src));
        }
      }
      var srcProps = src.GetType().GetProperties();
      foreach (var prop in srcProps) {
        var destprop = destType.GetProperty(prop.Name);
        if (destprop != null) {
          // An incompatible type or a read-only destination property throws and stops the copy
          // partway.
          destprop.SetValue(this, prop.GetValue(src, null), null);
        }
      }
    }
  }
}
