/*
 * Represents a table or tab in a venue, linked to place, client and user by id. Name, TableType,
 * Status, Persons, IsTimer and Time raise PropertyChanged, so bound views refresh when they
 * change. The other members are plain auto-properties, so changing them after binding shows
 * nothing until the view rebinds.
 */
using CajaAdicional.Helpers;
using System;

namespace CajaAdicional.Models {
  public class Tables : ObservableObject {
    public int ID { get; set; }
    public int PlaceID { get; set; }
    public int ClientID { get; set; }
    public int UserID { get; set; }

    private string _name;
    public string Name {
      get { return _name; }
      // The notified name must match the property name for bindings to update.
      set { _name = value; RaisePropertyChanged("Name"); }
    }

    public string Anotation { get; set; }
    /// <summary>
    /// Items and Moneys are plain strings without notification, so bound views do not refresh when
    /// they are replaced.
    /// </summary>
    public string Items { get; set; }
    public string Moneys { get; set; }
    private int _tabletype;
    public int TableType {
      get { return _tabletype; }
      set { _tabletype = value; RaisePropertyChanged("TableType"); }
    }

    private int _status;
    public int Status {
      get { return _status; }
      set { _status = value; RaisePropertyChanged("Status"); }
    }

    private int _persons;
    public int Persons {
      get {
        return _persons;
      }
      set {
        _persons = value;
        RaisePropertyChanged("Persons");
      }
    }

    private bool _istimer;
    public bool IsTimer {
      get {
        return _istimer;
      }
      set {
        _istimer = value;
        RaisePropertyChanged("IsTimer");
      }
    }

    private DateTime _time;
    public DateTime Time {
      // Notifies on change, so timer displays bound to Time update when it is reassigned.
      get { return _time; } set {
        _time = value;
        RaisePropertyChanged("Time");
      }
    }

    public string Employee { get; set; }
    public bool Payed { get; set; }
    /// <summary>
    /// Total and Descuento are plain auto-properties, so views bound to them do not refresh on
    /// change.
    /// </summary>
    public decimal Total { get; set; }
    public decimal Descuento { get; set; }
    public string Orden { get; set; }
  }
}
