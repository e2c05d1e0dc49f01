/*
 * A numeric keypad popup that builds a decimal number as a string, shows it through bindings to
 * the page itself, and hands the parsed value to a subscriber on accept. Digit and dot buttons
 * reach onNumber and onDot as event handlers, while cancel, delete and accept run through lazily
 * created commands. Numbers starts at "0", delete falls back to "0", and accept parses with the
 * invariant culture before closing the popup.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using FFImageLoading.Svg.Forms;

namespace CajaAdicional.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberDialogPage : PopupPage
    {
        /// <summary>
        /// Raised only from onAccept, with the boxed integer 1 as the sender argument instead of
        /// the page.
        /// </summary>
        public EventHandler<decimal> ResultReturn;

        string _caption;
        string _numbers;

        Command _onCancelCommand;
        public Command onCancelCommand
        {
            get => _onCancelCommand ?? (_onCancelCommand = new Command(async () => await onCancel()));
        }

        Command _onDeleteCommand;
        public Command onDeleteCommand
        {
            get => _onDeleteCommand ?? (_onDeleteCommand = new Command(async () => await onDelete()));
        }

        Command _onAcceptCommand;
        public Command onAcceptCommand
        {
            get => _onAcceptCommand ?? (_onAcceptCommand = new Command(async () => await onAccept()));
        }

        public string Numbers
        {
            get => _numbers;
            set {
                _numbers = value;
                OnPropertyChanged("Numbers");
            }
        }

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                OnPropertyChanged("Caption");
            }
        }

        public NumberDialogPage()
        {
            InitializeComponent();

            Numbers = "0";

            // Binding to the page itself lets the XAML read Numbers, Caption and the three
            // commands directly.
            BindingContext = this;
        }

        void onNumber(object sender, EventArgs e)
        {
            var b = sender as Button;
            if (b != null)
            {
                if(!string.IsNullOrEmpty(Numbers))
                {
                    // A lone "0" is replaced instead of appended to, so pressing 5 gives "5", not
                    // "05"; "0." is kept because its length is 2.
                    if (Numbers.Length == 1)
                        if(Numbers.Substring(0,1) == "0")
                            Numbers = "";
                }

                Numbers += b.Text;
            }
        }
        async Task onDelete()
        {
            string o = Numbers;
            if (!string.IsNullOrEmpty(o))
            {
                if (o.Length > 0)
                {
                    // Removing the only character, such as "7", leaves an empty string, so the
                    // display returns to "0".
                    string v = o.Substring(0, o.Length - 1);
                    if (!string.IsNullOrEmpty(v))
                        Numbers = v;
                    else
                        Numbers = "0";
                }
            }
        }
        void onDot(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(Numbers))
            {
                // Only one separator is allowed: "12" becomes "12.", and a second press changes
                // nothing.
                if (!Numbers.Contains("."))
                    Numbers += ".";
            }
        }
        async Task onCancel()
        {
            await PopupNavigation.Instance.PopAsync();
        }
        async Task onAccept()
        {
            decimal r = 0;
            if (ResultReturn != null)
            {
                try
                {
                    // The invariant culture matches the "." that onDot inserts; text that fails to
                    // parse yields 0.
                    r = Convert.ToDecimal(Numbers, CultureInfo.InvariantCulture);
                }
                catch
                {
                    r = 0;
                }
                ResultReturn(1, r);
            }

            // The popup closes whether or not anyone subscribed to ResultReturn.
            await PopupNavigation.Instance.PopAsync();
        }
    }
}
