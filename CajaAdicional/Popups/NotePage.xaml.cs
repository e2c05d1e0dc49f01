/*
 * Shows a note text in a popup that is either editable or read-only. When the popup is closed, it
 * reads back the editor's text, hands it once to the caller's callback, and then removes itself
 * from the popup stack. The static Instance points to the page while it is on screen.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using Plugin.Settings;

using Rg.Plugins.Popup.Services;

using CajaAdicional;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Propiedads
        public static NotePage Instance { get; private set; }
        /// <summary>
        /// Set by the caller before closing. It receives a null sender and the final text as its
        /// argument.
        /// </summary>
        public EventHandler<object> CallBack;
        string Anotacion;
        #endregion

        #region Constructores
        public NotePage(string anotacion,bool read = false)
        {
            InitializeComponent();
            Anotacion = anotacion;
            Instance = this;
            TxtAnotacion.Text = Anotacion;
            TxtAnotacion.IsReadOnly = read;
        }
        #endregion

        #region Metodos de la Pagina
        protected override void OnAppearing()
        {
            Instance = this;
            base.OnAppearing(); 
        }
        protected override void OnDisappearing()
        {
            // Clearing this leaves Instance null whenever no note popup is visible.
            Instance = null;
            base.OnDisappearing();
        }
        #endregion

        #region Manejo de Eventos
        //Evento para cerrar el Popup
        async void onClose(object sender, EventArgs e)
        {
            Anotacion = TxtAnotacion.Text;
            if (CallBack != null)
            {
                CallBack(null, Anotacion);
                // Cleared after use, so a repeated close does not send the text a second time.
                CallBack=null;   
            }
            await PopupNavigation.Instance.PopAsync();
        }
        #endregion
    }
}
