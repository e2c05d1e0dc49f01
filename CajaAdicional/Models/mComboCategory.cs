/*
 * Describes a combo category whose name and color raise change notifications through
 * ViewModelBase.
 */
using System.Collections.Generic;

namespace CajaAdicional.Models {
  public class mComboCategory : ViewModelBase {
    public int id { get; set; }
    public int order { get; set; }
    private string _name;
    public string name {
      get { return _name; }
      set { _name = value; RaisePropertyChanged("name"); }
    }

    private string _color;
    public string color {
      get { return _color; }
      set { _color = value; RaisePropertyChanged("color"); }
    }

    public int option { get; set; }
    public int max { get; set; }
    /// <summary>
    /// The constructor sets this to an empty list, so it is non-null unless something assigns null
    /// later.
    /// </summary>
    public List<mComboItem> items { get; set; }

    public mComboCategory() {
      // Lets callers add items right after construction without a null check.
      items = new List<mComboItem>();
    }
  }
}
