using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CajaAdicional.Recursos;
using CajaAdicional.ViewModels;
using CajaAdicional.Servicios;
using CajaAdicional.Models;
using CajaAdicional.Api;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectPayPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// This hides the inherited event, and re-listing INotifyPropertyChanged maps that
        /// interface's subscribers here instead of to BindableObject's event.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        public SelectPayPage() : base()
        {
            // Loads the compiled XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
