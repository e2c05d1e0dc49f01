/*
 * Edits an existing client or creates a new one on a Xamarin.Forms page that binds to itself, so
 * the XAML reads the Client property. The action button checks the client, asks for confirmation,
 * capitalizes the name's first character and sends the client through Globals.client.SendMessage
 * with a reply handler. An update reply pops the page. A new-client reply replaces Client with the
 * returned object, passes it once to CallBack, then pops the page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientInfoPage : ContentPage
    {
        /// <summary>
        /// Invoked with the created client when a new-client reply arrives, then set to null so a
        /// later reply cannot fire it again.
        /// </summary>
        public EventHandler<object> CallBack;

        /// <summary>
        /// True only when the page was built from an existing client; onAction uses it to choose
        /// between onUpdate and onNew.
        /// </summary>
        bool isEdit;

        #region Properties

        Models.Clients _Client;
        public Models.Clients Client
        {
            get { return _Client; }
            set {
                _Client = value;
                OnPropertyChanged("Client");
            }
        }

        #endregion

        public ClientInfoPage(Models.Clients item)
        {
            InitializeComponent();

            Client = item;
            isEdit = true;
            BindingContext = this;
        }

        public ClientInfoPage()
        {
            InitializeComponent();

            Client = new Models.Clients();
            // A new client gets a six-character ClientID from Globals.RandomString before it is
            // sent.
            Client.ClientID = Globals.RandomString(6);

            isEdit = false;

            BtnAction.Text = "Agregar";
            BindingContext = this;
        }


        #region Methods

        async void onAction(System.Object sender, System.EventArgs e)
        {
            // A client whose ID is 1 is refused before the name check, whichever mode the page is
            // in.
            if (Client.ID == 1)
            {
                await DisplayAlert("Atencion", "No puedes modificar este Cliente.", "Ok");
                return;
            }

            if(String.IsNullOrEmpty(Client.Name))
            {
                await DisplayAlert("Requerido", "Debes colocar un nombre.", "Ok");
                return;
            }            

            if (isEdit)
            {
                onUpdate();
            } else {
                onNew();
            }
        }

        async void onUpdate()
        {
            var result = await DisplayAlert("Confirmacion", "¿Deseas actualizar este usuario?", "SI", "NO");
            if (!result) return;

            Client.Name = Client.Name.UpperCaseFirstCharacter();

            await Globals.client.SendMessage(Socket.WebType.SetUpdateClient, Client, onSetUpdateClient);
        }

        /// <summary>
        /// The page is popped only when the reply is a Models.Clients; any other reply leaves it
        /// open.
        /// </summary>
        async void onSetUpdateClient(object sender, object e)
        {
            if (e is Models.Clients)
            {
                await Navigation.PopAsync();
            }
        }

        async void onNew()
        {
            var result = await DisplayAlert("Confirmacion", "¿Deseas agregar este usuario?", "SI", "NO");
            if (!result) return;

            Client.Name = Client.Name.UpperCaseFirstCharacter();

            await Globals.client.SendMessage(Socket.WebType.SetNewClient, Client, onSetNewClient);
        }

        async void onSetNewClient(object sender, object e)
        {
            if(e is Models.Clients)
            {
                // The reply replaces the form's copy, so CallBack and the binding see the client
                // as returned.
                Client = (Models.Clients)e;
                if(CallBack != null)
                {
                    CallBack.Invoke(null, Client);
                    CallBack = null;
                }
                await Navigation.PopAsync();
            }
        }

        #endregion
    }

}
