/*
 * Popup form that collects a table name, guest count and type, sends a create request over the
 * shared socket client, and passes the server's first returned table to ResultReturn before
 * closing. The button's enabled state doubles as the flag for whether a reply has arrived.
 */
using CajaAdicional.Models;
using CajaAdicional.Socket;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewTableDialogPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Raised only with a non-null first element of a non-empty reply list; no subscriber means
        /// the reply is ignored.
        /// </summary>
        public EventHandler<Tables> ResultReturn;

        public NewTableDialogPage()
        {
            InitializeComponent();
            // Index 1 maps to 2 persons under the index-plus-one rule in
            // TxtPersons_SelectedIndexChanged, matching the Persons default.
            TxtPersons.SelectedIndex = 1;
            TxtTableType.SelectedIndex = 0;
            this.BindingContext = this;
        }

        public int TableType { get; set; }
        public int Persons { get; set; } = 2;

        private void TxtPersons_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the last valid count is kept.
            if (TxtPersons.SelectedIndex >= 0)
            {
                this.Persons = (TxtPersons.SelectedIndex + 1);
            }
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void BtnAccept_Clicked(object sender, EventArgs e)
        {
            // Null text becomes empty and surrounding spaces are dropped, so a name of only spaces
            // is rejected.
            string name = TxtName.Text?.Trim() ?? string.Empty;

            if (string.IsNullOrEmpty(name))
            {
                await DisplayAlert("Requerido", "El nombre de la mesa es requerido", "Aceptar");
                return;
            }

            if (Persons <= 0)
            {
                await DisplayAlert("Requerido", "El número de personas es requerido", "Aceptar");
                return;
            }

            // New tables always start with Status 1 and the timer running from the local current
            // time.
            Tables newTable = new Tables()
            {
                Name = name,
                Persons = Persons,
                TableType = TableType,
                Status = 1,
                IsTimer = true,
                Time = DateTime.Now
            };

            try
            {
                BtnAccept.IsEnabled = false;
                BtnAccept.Text = "Creando...";

                // The callback runs once per reply; it closes the popup whether or not the reply
                // parsed.
                await Globals.client.SendMessage(WebType.CreateTable, newTable,
                    async (object s, object result) =>
                    {
                        // A reply within 500 ms leaves the button enabled, so the later check
                        // shows no alert.
                        BtnAccept.IsEnabled = true;
                        // Procesar respuesta si viene
                        if (result != null)
                        {
                            try
                            {
                                // The reply must be a JSON array of tables; a two-element array
                                // yields only its first, and parse errors are swallowed.
                                List<Tables> tables = JsonConvert.DeserializeObject<List<Tables>>(result.ToString());
                                if (tables != null && tables.Count > 0 && ResultReturn != null)
                                {
                                    ResultReturn(this, tables.FirstOrDefault());
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }

                        await PopupNavigation.Instance.PopAsync(true);
                    });

                // After 500 ms, a still-disabled button is taken as "no reply yet"; the reply
                // callback, this branch and the catch block re-enable it.
                await Task.Delay(500);
                if (BtnAccept.IsEnabled == false) // Si sigue deshabilitado
                {
                    BtnAccept.IsEnabled = true;
                    BtnAccept.Text = "Crear";
                    await DisplayAlert("Tiempo agotado", "No se recibió respuesta del servidor. Intente nuevamente.", "Aceptar");
                }
            }
            catch (Exception)
            {
                // Reached when SendMessage or the delay throws; the button is restored so the user
                // can retry.
                await DisplayAlert("Error", "No se pudo crear la mesa. Intente nuevamente.", "Aceptar");
                BtnAccept.IsEnabled = true;
                BtnAccept.Text = "Crear";
            }
        }
    }
}
