/*
 * Shows a connection banner that a one-second timer refreshes on the UI thread. The constructor
 * copies the XAML Status frame and Message label into static fields for the static callback, so
 * with several instances only the last one built is updated.
 */
using Plugin.Connectivity;

using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatusPage : ContentView
    {
        private static Frame _Status;
        private static Label _Message;

        public StatusPage()
        {
            InitializeComponent();

            _Status = Status;
            _Message = Message;

            Device.StartTimer(TimeSpan.FromSeconds(1), TimerReconnect);
        }

        public static bool TimerReconnect()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_Status == null || _Message == null)
                    return;

                if (Globals.client.IsConnected)
                {
                    _Status.BackgroundColor = Color.FromRgb(52, 140, 5);
                    _Message.Text = "Conectado";
                    _Status.IsVisible = false;
                    return;
                }
                else if (CrossConnectivity.Current.IsConnected)
                {
                    _Status.BackgroundColor = Color.FromRgb(255, 135, 0);
                    _Message.Text = "Reconectando con el servicio";
                    // Runs on every tick while the device has network but the client is not
                    // connected, so a reconnect is tried once per second.
                    Globals.client.Connect();
                }
                else
                {
                    _Status.BackgroundColor = Color.Red;
                    _Message.Text = "No hay conexión a internet";
                }

                // Only the two disconnected branches reach this; the connected branch returned
                // after hiding the banner.
                _Status.IsVisible = true;

            });

            // Returning true keeps the timer repeating.
            return true;

        }


    }


}
