// Stand-in for the Android head's start (MainActivity): initialises the headless platform and the
// head's services, shows the pages' appearing and disappearing, writes and answers dialogs, and
// runs the app on its main thread. The start program and the tests both start the app here.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using CajaAdicional.Bluetooth;
using CajaAdicional.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CajaAdicional.Start
{
    public sealed class AppHost : IDisposable
    {
        public MainLoop Loop { get; } = new MainLoop();
        public App App { get; private set; }

        /// <summary>Every alert and action sheet shown, as "Title: Message".</summary>
        public ConcurrentQueue<string> Alerts { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// How the person at the screen answers an alert: true presses accept. With nobody there
        /// it is always accept; a test may set its own.
        /// </summary>
        public Func<AlertArguments, bool> AnswerAlert { get; set; } = args => true;

        /// <summary>The button pressed on an action sheet; by default the first one.</summary>
        public Func<ActionSheetArguments, string> AnswerActionSheet { get; set; } =
            args => args.Buttons != null ? System.Linq.Enumerable.FirstOrDefault(args.Buttons) : args.Cancel;

        public static AppHost Start()
        {
            var host = new AppHost();
            host.Loop.Run(() => { host.Launch(); return true; }).Wait();
            return host;
        }

        void Launch()
        {
            Device.PlatformServices = new HeadlessPlatform(Loop);
            Ticker.SetDefault(new HeadlessTicker(Loop)); // Xamarin.Forms keeps the first ticker made; each start has its own main thread
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Tablet);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IWebsocketConnection>(new WebsocketConnection());
            DependencyService.RegisterSingleton<IAudio>(new Audio());
            DependencyService.RegisterSingleton<BT>(new PrinterConnection());
            Platforms.OS = PlatformOS.Android;

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                Alerts.Enqueue(args.Title + ": " + args.Message);
                var answer = args.Accept != null && AnswerAlert(args);
                Console.WriteLine($"[Alert] {args.Title}: {args.Message} [{args.Accept}/{args.Cancel}] -> {(answer ? args.Accept : args.Cancel)}");
                args.SetResult(answer);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                Alerts.Enqueue(args.Title + ": " + string.Join(", ", args.Buttons));
                var answer = AnswerActionSheet(args);
                Console.WriteLine($"[ActionSheet] {args.Title}: {string.Join(", ", args.Buttons)} -> {answer}");
                args.SetResult(answer);
            });

            App = new App();
            App.ModalPushed += (s, e) => Show(e.Modal);
            App.ModalPopped += (s, e) => Hide(e.Modal);
            Show(App.MainPage);
            App.SendStart();
        }

        /// <summary>
        /// What a renderer does when a page comes on screen: the page is live (its alerts go
        /// out) and gets its appearing. A navigation page also shows its pushes and pops.
        /// </summary>
        void Show(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigation)
            {
                navigation.CurrentPage.IsPlatformEnabled = true;
                navigation.Pushed += (s, e) =>
                {
                    var previous = navigation.Navigation.NavigationStack;
                    if (previous.Count > 1) previous[previous.Count - 2].SendDisappearing();
                    e.Page.IsPlatformEnabled = true;
                    e.Page.SendAppearing();
                    Console.WriteLine($"[Page] {e.Page.GetType().Name} \"{e.Page.Title}\"");
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage.SendAppearing();
                    Console.WriteLine($"[Page] {navigation.CurrentPage.GetType().Name} \"{navigation.CurrentPage.Title}\"");
                };
            }
            page.SendAppearing();
            var shown = (page as NavigationPage)?.CurrentPage ?? page;
            Console.WriteLine($"[Page] {shown.GetType().Name} \"{shown.Title}\"");
        }

        void Hide(Page page)
        {
            page.SendDisappearing();
            Console.WriteLine($"[Page closed] {page.GetType().Name}");
        }

        /// <summary>Runs an action on the main thread, as a touch would, and waits for it.</summary>
        public Task<T> Run<T>(Func<T> func) => Loop.Run(func);

        public Task Run(Action action) => Loop.Run(() => { action(); return true; });

        /// <summary>Waits until a condition read on the main thread holds, or fails after the timeout.</summary>
        public async Task WaitFor(Func<bool> condition, string what, int seconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Loop.Run(condition))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out waiting for " + what);
                await Task.Delay(50);
            }
        }

        public void Dispose()
        {
            Loop.Run(() =>
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
                return true;
            }).Wait(TimeSpan.FromSeconds(5));
            Loop.Quit();
        }
    }
}
