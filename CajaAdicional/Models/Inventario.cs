/*
 * Represents an inventory item that XAML binds to. Only properties with a backing field raise
 * PropertyChanged through RaisePropertyChanged. Changes to plain auto-properties do not refresh
 * bound views. The converters in the Dictionary folder read TypeUnit, Inventariar and Units from
 * this object through a Label's BindingContext. Copy overwrites this instance from another object
 * by matching public member names through reflection.
 */
using CajaAdicional.Helpers;
using System.Reflection;
using Xamarin.Forms;

namespace CajaAdicional.Models {
  public class Inventario : ObservableObject {

    // Toda tu info del item
    public int Id { get; set; }

    /// <summary>
    /// Backing field for isPromo, declared with the others but used by the property near the end of
    /// the class.
    /// </summary>
    private bool _isPromo;

    private string _codigo;
    public string Codigo {
      get { return _codigo; }
      // The string passed to RaisePropertyChanged must match the property name exactly, or
      // bindings to Codigo will not update.
      set { _codigo = value; RaisePropertyChanged("Codigo"); }
    }

    public string SKU { get; set; }
    /// <summary>
    /// Plain auto-property, so a change after binding raises no notification.
    /// </summary>
    public int Category { get; set; }
    public bool isCombo { get; set; }
    public int ChildID { get; set; }
    public int ComboType { get; set; }
    public int MembershipDays { get; set; }
    public int ProveedorID { get; set; }

    private string _Description;
    public string Description {
      get { return _Description; }
      set { _Description = value; RaisePropertyChanged("Description"); }
    }
    public string info { get; set; }
    public string Talla { get; set; }

    private decimal _price;
    public decimal Price {
      get { return _price; }
      set { _price = value; RaisePropertyChanged("Price"); }
    }

    private decimal _price2;
    public decimal Price2 {
      get { return _price2; }
      set { _price2 = value; RaisePropertyChanged("Price2"); }
    }

    private decimal _price3;
    public decimal Price3 {
      get { return _price3; }
      set { _price3 = value; RaisePropertyChanged("Price3"); }
    }

    public decimal MinUnits { get; set; }

    private decimal _units;
    /// <summary>
    /// Notifies on change, so Labels that pass Units through ArticleUnitsConvert or
    /// ArticleSellUnitsConvert re-render when stock changes.
    /// </summary>
    public decimal Units {
      get { return _units; }
      set { _units = value; RaisePropertyChanged("Units"); }
    }

    private decimal _real_price;
    public decimal Real_Price {
      get { return _real_price; }
      set { _real_price = value; RaisePropertyChanged("Real_Price"); }
    }

    public decimal RealUnits { get; set; }
    public decimal PriceUnit { get; set; }

    public int Iva { get; set; }

    public int TypeIeps { get; set; }
    public decimal Ieps { get; set; }

    /// <summary>
    /// When false, ArticleUnitsConvert shows "∞" instead of the quantity.
    /// </summary>
    public bool Inventariar { get; set; }

    public decimal Count { get; set; }

    public int TypeImpuesto { get; set; }

    private int _TypeUnit;
    /// <summary>
    /// Stored as int. The converters cast it to TypeUnits, so values must match that enum's members
    /// to get a specific format.
    /// </summary>
    public int TypeUnit {

      get { return _TypeUnit; }
      set {
        _TypeUnit = value;
        RaisePropertyChanged("TypeUnit");
      }

    }

    public decimal UnitPeso { get; set; }

    public string Nota { get; set; }
    public int UbicationID { get; set; }
    public decimal Descuento { get; set; }
    public int Faltantes { get; set; }
    public bool IsPedido { get; set; }
    public string Imagen { get; set; }
    public bool Ready { get; set; }

    private string _items;
    public string Items {
      get { return _items; }
      set { _items = value; RaisePropertyChanged("Items"); }
    }

    private string _ClaveProdServ;
    public string ClaveProdServ {
      get { return _ClaveProdServ; }
      set { _ClaveProdServ = value; RaisePropertyChanged("ClaveProdServ"); }
    }

    private string _ClaveUnidad;
    public string ClaveUnidad {
      get { return _ClaveUnidad; }
      set { _ClaveUnidad = value; RaisePropertyChanged("ClaveUnidad"); }
    }

    private string _SatUnidad;
    public string SatUnidad {
      get { return _SatUnidad; }
      set { _SatUnidad = value; RaisePropertyChanged("SatUnidad"); }
    }

    public string SatDescripcion { get; set; }

    public bool MenuShow { get; set; }
    public string MenuDescription { get; set; }

    public string Printer { get; set; }
    public bool Dinamico { get; set; }

    public bool MultiSell { get; set; }

    private decimal _credits;
    public decimal Credits {
      get { return _credits; }
      set { _credits = value; RaisePropertyChanged("Credits"); }
    }

    private bool _antibiotico;
    public bool Antibiotico {
      get { return _antibiotico; }
      set { _antibiotico = value; RaisePropertyChanged("Antibiotico"); }
    }

    // Campos internos
    public int order_id { get; set; }

    private bool _isPrint;
    public bool isPrint {
      get { return _isPrint; }
      set { _isPrint = value; RaisePropertyChanged("isPrint"); }
    }

    private bool _isKDA;
    public bool isKDA {
      get { return _isKDA; }
      set { _isKDA = value; RaisePropertyChanged("isKDA"); }
    }

    public bool isPromo {
      get { return _isPromo; }
      set { _isPromo = value; RaisePropertyChanged("isPromo"); }
    }

    /// <summary>
    /// Copy sets each same-named public property through its setter, so notifying properties raise
    /// PropertyChanged during the copy.
    /// </summary>
    public void Copy(object src) {
      if (src == null) return;
      // GetFields with no flags returns only public fields. This class declares no public fields,
      // so its private backing fields are reached only through their properties.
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
      // Includes inherited public properties. The copy is shallow, so reference-typed values end
      // up shared between both objects.
      var srcProps = src.GetType().GetProperties();
      foreach (var prop in srcProps) {
        var destprop = destType.GetProperty(prop.Name);
        if (destprop != null) {
          // A same-named property with an incompatible type, no setter on the destination, or an
          // index parameter makes this call throw and stop the copy partway.
          destprop.SetValue(this, prop.GetValue(src, null), null);
        }
      }
    }
  }
}
