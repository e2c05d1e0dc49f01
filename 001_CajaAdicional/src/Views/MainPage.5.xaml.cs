using System.ComponentModel;
using System.Net.NetworkInformation;
using CajaAdicional.Validations;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    public partial class MainPage : ContentPage, INotifyPropertyChanged
    {

    }
}
