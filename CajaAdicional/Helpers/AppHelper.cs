/*
 * Vibrates the device for a given number of seconds, swallowing unsupported-feature and other
 * errors so callers never see a failure.
 */
using CajaAdicional.Dictionary;
using CajaAdicional.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace CajaAdicional.Helpers {
  public static class AppHelper {

    /// <summary>
    /// The method awaits nothing, so it completes synchronously and the returned Task is already
    /// finished.
    /// </summary>
    public async static Task Vibrate(int seconds = 1) {
      try {
        Vibration.Vibrate();
        Vibration.Vibrate(TimeSpan.FromSeconds(seconds));
      } catch (FeatureNotSupportedException fnsEx) {
        // Feature not supported on device
      } catch (Exception ex) {
        // Other error has occurred.
      }
    }


  }
}
