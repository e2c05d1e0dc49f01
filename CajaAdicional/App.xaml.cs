/*
 * The app's startup class checks storage and camera permissions while showing a navigation stack
 * rooted at a login page. In OnStart it opens a client socket to the configured address, asks the
 * BT dependency service to connect to Settings.PrinterUUID, and keeps the device for the current
 * platform in static state. Globals holds that shared state (socket, logged-in user, environment,
 * Bluetooth device) along with helpers: a default client, local address lookup, random digit
 * strings, padding-tolerant Base64 decoding and permission checks on a user's Access entries.
 * ObservableObject is a base class that raises PropertyChanged for data binding.
 */
using System;
using System.Linq;
using CajaAdicional.Bluetooth;
using CajaAdicional.Helpers;
using CajaAdicional.Socket;
using CajaAdicional.Views;

using Xamarin.Forms;

namespace CajaAdicional
{
    public partial class App : Xamarin.Forms.Application
    {
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        public App()
        {
            InitializeComponent();
            // CheckPermissions is async void, so the constructor does not wait for it: MainPage is
            // set at once and the permission prompts run while the login page is already up.
            CheckPermissions();
            MainPage = new NavigationPage(new LoginPage());
        }

        protected override void OnStart()
        {
            // Globals.client stays null until this line runs, so anything that reads it before
            // OnStart gets null.
            Globals.client = new ClientSocket(Settings.Address);
            // DependencyService.Get returns the same global instance by default, so Init and
            // ConnectToDevice both act on one BT object, and Init is called first.
            DependencyService.Get<BT>().Init();
            DependencyService.Get<BT>().ConnectToDevice(Settings.PrinterUUID);
            // Only the field for the current platform is filled; the other device field stays
            // null, so readers must check Platforms.OS before using either one.
            if (Platforms.OS == PlatformOS.IOS)
            {
                Globals.ios_device = DependencyService.Get<BT>().IOS_device;
            } else
            {
                Globals.droid_device = DependencyService.Get<BT>().DROID_device;
            }
            
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Storage and Camera are each checked, and only those not yet granted are added to the
        /// list. An explanatory alert comes first when the platform says a rationale should be
        /// shown. All missing permissions are then requested in a single call.
        /// </summary>
        private async void CheckPermissions()
        {
            var permissions = new System.Collections.Generic.List<Plugin.Permissions.Abstractions.Permission>();

            try
            {

                var status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {

                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Storage))
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Requires permissions", "Permission Required");
                    permissions.Add(Plugin.Permissions.Abstractions.Permission.Storage);
                }


                status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Camera);
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    if (await Plugin.Permissions.CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Camera))
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Requires permissions", "Permission Required");
                    permissions.Add(Plugin.Permissions.Abstractions.Permission.Camera);
                }

                var results = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(permissions.ToArray());
                // A result that is not Granted shows an alert and quits the app.
                foreach (var p in results)
                {
                    if (p.Value != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("One or more required permissions were not granted, cannot continue", "Permission Required");
                        Current.Quit();
                    }
                }

            }
            catch (Exception)
            {
                // Any exception from the checks, the request or the dialogs also ends the app
                // after an alert.
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("An exception occured requesting Application Permissions, Cannot continue", "Permission Exception");
                Current.Quit();
            }
        }
    }

    public static class Globals
    {
        public static string version = "1.0.37";
        public static CajaAdicional.Socket.ClientSocket client { get; set; }
        public static CajaAdicional.Models.Users user { get; set; }
        /// <summary>
        /// The environment starts as Clasic unless other code changes it.
        /// </summary>
        public static TypeEnvironment Environment = TypeEnvironment.Clasic;
        public static Plugin.Bluetooth.Abstractions.IBluetoothDevice droid_device { get; set; }
        public static Plugin.BLE.Abstractions.Contracts.IDevice ios_device { get; set; }
        

        /// <summary>
        /// Each call builds a new object with ID 1, the name "Publico en General" and empty strings
        /// elsewhere. Callers can change the result without affecting the default that later calls
        /// return.
        /// </summary>
        public static CajaAdicional.Models.Clients ClientDefault()
        {
            return new Models.Clients()
            {
                ID = 1,
                ClientID = string.Empty,
                Name = "Publico en General",
                Photo = string.Empty,
                Phone = string.Empty,
                RazonSocial = string.Empty,
                Direcction = string.Empty,
                Email = string.Empty
            };
        }

        /// <summary>
        /// Resolves this host's own name through DNS and returns every address it reports, IPv4 and
        /// IPv6 alike, as text in the order returned.
        /// </summary>
        public static System.Collections.Generic.List<string>  GetMyAddress()
        {
            var iplist = new System.Collections.Generic.List<string>();
            var addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());

            foreach (var address in addresses)
            {
                iplist.Add(address.ToString());
            }
            return iplist;

        }

        /// <summary>
        /// Picks length characters from the ten digits. For example, length 3 gives a string such
        /// as "407". A negative length throws from Enumerable.Repeat.
        /// </summary>
        public static string RandomString(int length = 6)
        {
            var random = new System.Random();
            const string chars = "0123456789";
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[random.Next(s.Length)]).ToArray());
        }

        /// <summary>
        /// Builds the string one random digit at a time, so a length of zero or less returns an
        /// empty string.
        /// </summary>
        public static string RandomDigits(int length)
        {
            var random = new Random();
            string s = string.Empty;
            for (int i = 0; i < length; i++)
                s = String.Concat(s, random.Next(10).ToString());
            return s;
        }

        public static bool isTablet()
        {
            if(Device.Idiom == TargetIdiom.Tablet)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts input that is missing up to two trailing '=' padding characters. For example,
        /// "SGk" fails to decode, the first retry tries "SGk=", and that yields "Hi". If every
        /// attempt throws, the result is an empty string.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = new byte[0];
            try { 
                base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);

                // When the first decode gives zero bytes, a '=' is appended and decoding is tried
                // again. Because base64EncodedData keeps that change, the catch blocks below add
                // further padding on top of it.
                if(base64EncodedBytes.Count() == 0)
                {
                    base64EncodedData = base64EncodedData + "=";
                    base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                }
                // The decoded bytes are read as UTF-8 text.
                return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
            } catch
            {
                try
                {
                    base64EncodedData = base64EncodedData + "=";
                    base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                    return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                } catch
                {
                    try
                    {
                        base64EncodedData = base64EncodedData + "=";
                        base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                    } catch
                    {
                        return string.Empty;
                    }
                }
                
                
            }
        }
        /// <summary>
        /// A user is an admin only when the first Access entry with permiso_id 24 has activo set. A
        /// null user, or a user with no such entry, gives false.
        /// </summary>
        public static bool IsAdmin(this CajaAdicional.Models.Users user)
        {
            
            if(user != null)
            {
                var access = user.Access.Where(x => x.permiso_id == 24).FirstOrDefault();
                if(access != null)
                {
                    if(access.activo)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// With asAdmin true, being an admin is enough. Otherwise the first entry with permiso_id 1
        /// must be active. For example, a user whose only active entry is 24 gets true from
        /// IsVenta() and false from IsVenta(false).
        /// </summary>
        public static bool IsVenta(this CajaAdicional.Models.Users user, bool asAdmin = true)
        {
            if (user != null)
            {

                if (asAdmin)
                {
                    if(user.IsAdmin())
                    {
                        return true;
                    }
                }


                var access = user.Access.Where(x => x.permiso_id == 1).FirstOrDefault();
                if (access != null)
                {
                    if (access.activo)
                    {
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Same rule as IsVenta, but it checks permiso_id 0 instead.
        /// </summary>
        public static bool IsCobrar(this CajaAdicional.Models.Users user, bool asAdmin = true)
        {

            if (user != null)
            {

                if (asAdmin)
                {
                    if (user.IsAdmin())
                    {
                        return true;
                    }
                }

                var access = user.Access.Where(x => x.permiso_id == 0).FirstOrDefault();
                if (access != null)
                {
                    if (access.activo)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as IsVenta, but it checks permiso_id 2 instead.
        /// </summary>
        public static bool IsOrder(this CajaAdicional.Models.Users user, bool asAdmin = true)
        {

            if (user != null)
            {
                if (asAdmin)
                {
                    if (user.IsAdmin())
                    {
                        return true;
                    }
                }



                var access = user.Access.Where(x => x.permiso_id == 2).FirstOrDefault();
                if (access != null)
                {
                    if (access.activo)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        
    }

    public abstract class ObservableObject : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Routes through OnPropertyChanged, so a subclass that overrides it also changes what this
        /// public method does.
        /// </summary>
        public virtual void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local before the null check. If the last subscriber
            // unsubscribes between the check and the call, the invocation still does not hit null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var args = new System.ComponentModel.PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }
    }


}
