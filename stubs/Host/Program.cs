// The phone, headless: installs the Xamarin.Forms platform stand-in and the device stand-ins, then does
// what MainActivity does (AppBootstrapper.Initialize(), new App(), start). Its screen is text: after each
// step it prints the page or popup on top. Its touch is typed, one command a line on standard input:
//   tap NAME [N] | type NAME TEXT | pick NAME N | scroll LIST | back | show | wait SECONDS | help | quit
// and the device inputs listed by `help`.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading;
using ReactiveUI;
using Xamarin.Forms;

namespace QuabeDex.Host
{
    public static partial class Program
    {
        public static readonly UiThread Ui = new UiThread();
        static readonly Screen Screen = new Screen();
        static List<Page> _visible = new List<Page>();
        static TimeSpan Quiet = TimeSpan.FromMilliseconds(int.TryParse(Environment.GetEnvironmentVariable("QUABEDEX_HOST_QUIET_MS"), out var ms) ? ms : 600);

        public static Application App { get; private set; }

        public static int Main(string[] args)
        {
            var input = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) input.Add(line);
                input.CompleteAdding();
            }) { IsBackground = true }.Start();

            Start();
            foreach (var line in input.GetConsumingEnumerable())
            {
                Console.WriteLine("> " + line);
                if (line.Trim() == "quit") break;
                Ui.Post(_ => Command(line.Trim()), null);
                Settle();
            }
            return 0;
        }

        /// <summary>Starts the app on the UI thread as MainActivity does, and shows its first screen.</summary>
        public static void Start()
        {
            HttpWatch.Install();
            FormsPlatform.Install(Ui);
            RxApp.MainThreadScheduler = new SynchronizationContextScheduler(Ui);
            InstallDevices();
            Ui.Post(_ =>
            {
                QuabeDex.AppBootstrapper.Initialize();
                App = new QuabeDex.App();
                Lifecycle("SendStart");
            }, null);
            Settle();
        }

        /// <summary>Runs the UI thread until it is quiet, sending appearing and disappearing as pages come and go, then prints the screen.</summary>
        public static void Settle(bool print = true)
        {
            while (true)
            {
                Ui.RunUntil(() => HttpWatch.Idle(Quiet) && (!(App?.MainPage is NavigationPage nav) || nav.CurrentPage != null), Quiet);
                if (!UpdateVisible() && !SendPageRequests()) break;
            }
            if (print) Console.WriteLine(Show());
        }

        public static string Show() => Screen.Render(Screen.Top(App.MainPage, Popups()), App.MainPage);

        static bool UpdateVisible()
        {
            var chain = new List<Page>();
            for (var page = App?.MainPage; page != null;)
            {
                chain.Add(page);
                page = page is NavigationPage nav ? (nav.Navigation.ModalStack.LastOrDefault() ?? nav.CurrentPage)
                     : page is MultiPage<Page> multi ? multi.CurrentPage
                     : page is MasterDetailPage md ? md.Detail : null;
            }
            if (chain.SequenceEqual(_visible)) return false;
            // On a device, Xamarin.Forms' platform renderers raise Appearing and Disappearing as
            // pages are shown and hidden. There are no renderers here, so this comparison of the
            // shown chain with the previous one raises them: pages that left disappear innermost
            // first, then pages that came appear outermost first.
            foreach (var gone in _visible.Except(chain).Reverse()) gone.SendDisappearing();
            foreach (var come in chain.Except(_visible)) come.SendAppearing();
            _visible = chain;
            return true;
        }

        static void Lifecycle(string method) =>
            typeof(Application).GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(App, null);

        /// <summary>One typed command, run on the UI thread.</summary>
        public static void Command(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            var arg1 = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2] : null;
            switch (words[0])
            {
                case "show": return;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(arg1 ?? "1"))); return;
                case "tap":
                    var target = int.TryParse(rest, out var n) || rest == null ? Screen.Find(arg1, n) : Screen.Find(arg1 + " " + rest);
                    if (target == null || !Screen.Tap(target)) Console.WriteLine("! nothing to tap: " + arg1);
                    return;
                case "type":
                    switch (Screen.Find(arg1))
                    {
                        case InputView input: input.Text = rest ?? ""; return;
                        case DatePicker date: date.Date = DateTime.Parse(rest); return;
                        default: Console.WriteLine("! nothing to type into: " + arg1); return;
                    }
                case "pick": Pick(arg1, int.Parse(rest ?? "0")); return;
                case "scroll":
                    if (!(Screen.Find(arg1) is ListView scrolled)) { Console.WriteLine("! nothing to scroll: " + arg1); return; }
                    // On a device, ListView raises ItemAppearing only for rows as they scroll into
                    // view. Here one scroll command raises it for every row the list has made, in
                    // order.
                    foreach (var row in ((ITemplatedItemsView<Cell>)scrolled).TemplatedItems.ToList()) ((IListViewController)scrolled).SendCellAppearing(row);
                    return;
                case "back":
                    if (!Back()) (App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage).SendBackButtonPressed();
                    return;
                case "sleep": Lifecycle("SendSleep"); return;
                case "resume": Lifecycle("SendResume"); return;
                default:
                    if (!Device(words[0], arg1, rest)) Console.WriteLine("! unknown command: " + line + " (help lists them)");
                    return;
            }
        }

        static void Pick(string key, int index)
        {
            var tabs = Screen.Top(App.MainPage, Popups())?.Parent as TabbedPage;
            if (key == "tabs" && tabs != null) { tabs.CurrentPage = tabs.Children[index]; return; }
            if (key == "sheet" && Sheet != null) { var sheet = Sheet; Sheet = null; sheet.SetResult(sheet.Buttons.ElementAtOrDefault(index) ?? sheet.Cancel); return; }
            switch (Screen.Find(key))
            {
                case Picker picker: picker.SelectedIndex = index; return;
                case ListView list:
                    var cell = ((ITemplatedItemsView<Cell>)list).TemplatedItems[index];
                    ((IListViewController)list).NotifyRowTapped(index, cell);
                    return;
                case SelectableItemsView items:
                    items.SelectedItem = items.ItemsSource.Cast<object>().ElementAt(index);
                    return;
                case Lorvobex.Controls.ExtWebView web when web.Source is HtmlWebViewSource html:
                    // The n-th item of the page that calls back into the app when touched.
                    var actions = System.Text.RegularExpressions.Regex.Matches(html.Html ?? "", @"invokeCSharpAction\('([^']*)'\)");
                    if (index < actions.Count) web.InvokeAction(System.Net.WebUtility.HtmlDecode(actions[index].Groups[1].Value));
                    else Console.WriteLine("! nothing to pick from: " + key);
                    return;
                case Layout<View> layout when layout.Children.Count > index:
                    Screen.Tap(layout.Children[index]);
                    return;
                default: Console.WriteLine("! nothing to pick from: " + key); return;
            }
        }
    }
}
