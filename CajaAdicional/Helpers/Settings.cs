using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Xamarin.Essentials;

namespace CajaAdicional.Helpers {
  /// <summary>
  /// Values persist through Plugin.Settings, the password through secure storage, under the literal
  /// keys below. Renaming a key loses the stored value.
  /// </summary>
  public static class Settings {
    private static ISettings AppSettings {
      get {
        return CrossSettings.Current;
      }
    }

    public static string Account {
      // A string key that was never saved reads back as an empty string.
      get { return AppSettings.GetValueOrDefault("Account", string.Empty); }
      set { AppSettings.AddOrUpdateValue("Account", value); }
    }

    public static string Password {
      // Kept in the platform's secure storage (Keystore, Keychain), not in the plain preferences.
      get { return SecureStorage.GetAsync("Password").Result ?? string.Empty; }
      set { SecureStorage.SetAsync("Password", value).Wait(); }
    }

    public static string Code {
      get { return AppSettings.GetValueOrDefault("Code", string.Empty); }
      set { AppSettings.AddOrUpdateValue("Code", value); }
    }

    public static string Address {
      get { return AppSettings.GetValueOrDefault("Address", string.Empty); }
      set { AppSettings.AddOrUpdateValue("Address", value); }
    }

    public static bool Printer80mm {
      // Bool settings read false until they are first saved.
      get { return AppSettings.GetValueOrDefault("Printer80mm", false); }
      set { AppSettings.AddOrUpdateValue("Printer80mm", value); }
    }

    public static string PrinterUUID {
      get { return AppSettings.GetValueOrDefault("PrinterUUID", ""); }
      set { AppSettings.AddOrUpdateValue("PrinterUUID", value); }
    }

    public static bool OnlyTableEmployer {
      get { return AppSettings.GetValueOrDefault("OnlyTableEmployer", false); }
      set { AppSettings.AddOrUpdateValue("OnlyTableEmployer", value); }
    }
    
  }
}
