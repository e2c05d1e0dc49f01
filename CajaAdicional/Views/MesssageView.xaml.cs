/*
 * Shows a colored message strip for a few seconds, then hides it. The constructor stores itself in
 * the static window property and caches the Status frame and Message label; MessageShow fills and
 * reveals them and starts a one-second timer whose onTimer callback counts down and hides the
 * frame. The static fields give every instance one shared showing state.
 */
using Rg.Plugins.Popup;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MesssageView : ContentView,INotifyPropertyChanged
    {
        private Frame _status;
        private Label _Message;
        /// <summary>
        /// Seconds left while shown; reset to 3 for each message.
        /// </summary>
        private static int timer = 3;
        /// <summary>
        /// While true, new messages are dropped, not queued.
        /// </summary>
        private static bool isShowing = false;

        /// <summary>
        /// Each constructor overwrites this, so it holds the latest instance created.
        /// </summary>
        public static MesssageView window
        {
            get;
            private set;
        }
        public Frame _Status
        {
            get { return _status; }
            set {
                _status = value;
                OnPropertyChanged("_Status");
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Points the inner content at this view, so its bindings read these properties instead
            // of the inherited context.
            Content.BindingContext = this;
        }
        public MesssageView()
        {
            InitializeComponent();
            window = this;
            _Status = Status;
            _Message = Message;
        }
        public void MessageShow(string message ,Color color )
        {
            if (!isShowing)
            {
                timer =3;
                _Status.BackgroundColor = color;
                _Message.Text = message;
                _Status.IsVisible = true;
                isShowing = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), onTimer);
                
            }
        }

        bool onTimer()
        {
            Device.BeginInvokeOnMainThread(() => {
                // This check runs before the decrement, so the tick that brings the count to zero
                // still leaves the strip visible until the next tick.
                if (timer == 0)
                {                  
                    isShowing = false;
                    _Status.IsVisible = false;
                }
                if (isShowing)
                {
                    timer--;
                }    
           });
            // The posted block has not run yet, so the tick that hides the strip (timer at 0) stops
            // the timer itself, and no old timer outlives its message.
            return isShowing && timer > 0;
        }
    }
}
