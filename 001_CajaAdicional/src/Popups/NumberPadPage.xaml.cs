using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    #region "NumberPadPage"
    // Clase que representa la página emergente del teclado numérico
    public partial class NumberPadPage : Rg.Plugins.Popup.Pages.PopupPage, System.ComponentModel.INotifyPropertyChanged
    {
        public EventHandler<decimal> ResultReturn;
        private string _numbers;
        private string _caption;

        // Comando para cancelar la operación
        private Xamarin.Forms.Command _onCancelCommand;
        public Xamarin.Forms.Command onCancelCommand
        {
            get
            {
                // The command is created on first access and the same instance is returned
                // afterwards.
                return _onCancelCommand ?? (_onCancelCommand = new Xamarin.Forms.Command(async () => await onCancel()));
            }
        }

        // Comando para eliminar un número
        private Xamarin.Forms.Command _onDeleteCommand;
        public Xamarin.Forms.Command onDeleteCommand
        {
            get
            {
                return _onDeleteCommand ?? (_onDeleteCommand = new Xamarin.Forms.Command(async () => await onDelete()));
            }
        }

        // Comando para manejar el estado pendiente
        private Xamarin.Forms.Command _onPendingCommand;
        public Xamarin.Forms.Command onPendingCommand
        {
            get
            {
                return _onPendingCommand ?? (_onPendingCommand = new Xamarin.Forms.Command(async () => await onPending()));
            }
        }

        // Comando para aceptar la entrada de números
        private Xamarin.Forms.Command _onAcceptCommand;
        public Xamarin.Forms.Command onAcceptCommand
        {
            get
            {
                return _onAcceptCommand ?? (_onAcceptCommand = new Xamarin.Forms.Command(async () => await onAccept()));
            }
        }

        // Propiedad que almacena los números ingresados en el teclado numérico
        public string Numbers
        {
            get => _numbers;
            set
            {
                _numbers = value;
                OnPropertyChanged(nameof(Numbers));
            }
        }

        // Propiedad que representa el texto de encabezado de la página
        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        // Constructor de la clase NumberPadPage
        public NumberPadPage()
        {
            InitializeComponent();
            Numbers = "0";
            // The page is its own binding context, so the XAML binds directly to Numbers, Caption
            // and the commands.
            BindingContext = this;
        }

        // Manejador de eventos para cuando se presiona un número en el teclado
        private void onNumber(object sender, EventArgs e)
        {
            // Only Button senders append, and the button's Text is the digit added.
            Button b = sender as Button;
            if (b != null)
            {
                // A lone "0" is replaced rather than extended, so typing 5 gives "5", not "05";
                // "0." is longer than one character and is kept.
                if (!string.IsNullOrEmpty(Numbers) && Numbers.Length == 1 && Numbers.Substring(0, 1) == "0")
                {
                    Numbers = "";
                }
                Numbers += b.Text;
            }
        }

        // Método para eliminar un número ingresado
        private async Task onDelete()
        {
            string n = Numbers.ToString();

            if (!string.IsNullOrEmpty(n) && n.Length > 0)
            {
                string n2 = n.Substring(0, n.Length - 1);

                if (!string.IsNullOrEmpty(n2))
                {
                    Numbers = n2;
                }
                else
                {
                    // Deleting the last character resets to "0" rather than empty, which keeps
                    // onDot working, since it refuses an empty string.
                    Numbers = "0";
                }
            }
        }

        // Manejador de eventos para cuando se presiona un punto decimal en el teclado
        private void onDot(object sender, EventArgs e)
        {
            // Allows only one decimal point per amount.
            if (!string.IsNullOrEmpty(Numbers) && !Numbers.Contains("."))
            {
                Numbers += ".";
            }
        }

        // Método para cancelar la operación y cerrar la página
        private async Task onCancel()
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        // Método para devolver el resultado pendiente
        private async Task onPending()
        {
            decimal n = 0;
            if (ResultReturn != null)
            {
                try
                {
                    // InvariantCulture makes "." the decimal separator whatever the device
                    // culture, matching what onDot inserts.
                    n = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Any parse failure, including an overflow from too many digits, returns 0
                    // instead of closing with an error.
                    n = 0;
                }
                // The sender slot carries a flag instead of the page: 0 marks "pending" here and 1
                // marks "accept" in onAccept, so subscribers must read sender as that int.
                ResultReturn(0, n);
            }
            // The pop-up closes even when nobody subscribed, so the value is then discarded.
            await PopupNavigation.Instance.PopAsync(true);
        }

        // Método para aceptar la entrada de números
        private async Task onAccept()
        {
            decimal n = 0;
            if (ResultReturn != null)
            {
                try
                {
                    n = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
                }
                catch
                {
                    n = 0;
                }
                ResultReturn(1, n);
            }
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
#endregion
