/*
 * Carries a logo image and an address string for a popup to bind to.
 */
using Xamarin.Forms;

namespace CajaAdicional.Popups {
  public class HostModel {

    public ImageSource Logo { get; set; }
    public string Address { get; set; }

  }
}
