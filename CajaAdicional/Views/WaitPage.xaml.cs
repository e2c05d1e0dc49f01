/*
 * Shows or hides a wait view from a one-second repeating timer; the static layout points at the
 * last constructed instance, and a static tick count shared by all instances limits how long it
 * stays shown. Each time a parent is set, the view is hidden and a new timer starts.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitPage : ContentView
    {
        static int timer = 0;
        public static ContentView layout { get; private set; }
        bool ret = true;
        public WaitPage()
        {
            InitializeComponent();
            layout = this;

        }

        protected override void OnParentSet()
        {
            base.OnParentSet(); 

            timer = 1;
            layout.IsVisible = false;
            ret = true;
            // Device.StartTimer calls onTimer every second until onTimer returns false.
            Device.StartTimer(TimeSpan.FromSeconds(1), onTimer);
        }

        private bool onTimer()
        {
            // Starting from 1, four shown ticks raise the count to 5, so the next tick hides the
            // view and stops the timer.
            if (timer >= 5)
            {
                if (layout.IsVisible)
                {
                    timer = 1;
                    layout.IsVisible = false;
                    ret = false;
                    return ret;
                }
                else
                {
                    timer = 1;
                    ret = false;
                    return ret;
                }
            }

            // OnParentSet hides the view before starting the timer, so if it is still hidden, the
            // first tick stops the timer here.
            if (!layout.IsVisible)
            {
                timer = 1;
                ret = false;
                return ret;
            }

            layout.IsVisible = true;
            timer += 1;
            return ret;
        }
    }
}
