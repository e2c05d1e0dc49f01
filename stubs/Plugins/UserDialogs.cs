// Stand-in for Acr.UserDialogs: the loading overlay is kept as state and written to standard output;
// alerts go through the current page's DisplayAlert on the main thread.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public bool IsLoading { get; private set; }
        public string LoadingText { get; private set; }

        public void ShowLoading(string text)
        {
            LoadingText = text;
            IsLoading = true;
            Console.WriteLine("[Loading] " + text);
        }

        public void HideLoading()
        {
            IsLoading = false;
            LoadingText = null;
            Console.WriteLine("[Loading hidden]");
        }

        public Task AlertAsync(string message, string title)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                var page = Application.Current.MainPage;
                page = page.Navigation.ModalStack.LastOrDefault() ?? page;
                if (page is NavigationPage nav)
                    page = nav.CurrentPage;
                return page.DisplayAlert(title, message, "OK");
            });
        }
    }
}
