// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: shows the app headless, drives the pages'
// Appearing/Disappearing as Android's platform does, and answers alerts and action sheets through the Host.
using System.Linq;
using System.Runtime.CompilerServices;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Keeps one Application and raises Start and page Appearing/Disappearing from its modal,
    /// navigation and tab events rather than from native views. Enable marks each page
    /// platform-enabled and sizes it to the screen. The weak table makes Enable hook a page's
    /// NavigationPage or TabbedPage events only once, and it recurses into that page's children.
    /// Alerts and action sheets become one text line sent to HostLink.Ask, and an alert counts as
    /// accepted only when the answer equals its Accept text, ignoring case.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private readonly ConditionalWeakTable<Page, object> _hooked = new ConditionalWeakTable<Page, object>();
        private Application _app;

        protected void LoadApplication(Application app)
        {
            _app = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
            app.ModalPushed += (sender, e) =>
            {
                var stack = app.MainPage.Navigation.ModalStack;
                (stack.Count > 1 ? stack[stack.Count - 2] : app.MainPage).SendDisappearing();
                Enable(e.Modal);
                e.Modal.SendAppearing();
            };
            app.ModalPopped += (sender, e) =>
            {
                e.Modal.SendDisappearing();
                Root().SendAppearing();
            };
            Enable(app.MainPage);
            // As on Android, Start and the first Appearing come once OnCreate has returned.
            Device.BeginInvokeOnMainThread(() =>
            {
                app.SendStart();
                app.MainPage.SendAppearing();
            });
        }

        private Page Root() => _app.MainPage.Navigation.ModalStack.LastOrDefault() ?? _app.MainPage;

        /// <summary>Whether the page is the shown root or a current page inside it.</summary>
        private bool IsShown(Page page)
        {
            for (var shown = Root(); shown != null; shown = (shown as IPageContainer<Page>)?.CurrentPage)
            {
                if (shown == page)
                {
                    return true;
                }
            }
            return false;
        }

        private void Enable(Page page)
        {
            page.IsPlatformEnabled = true;
            // Shown pages fill the screen, as on the phone; pages that load on SizeChanged rely on it.
            page.Layout(new Rectangle(0, 0, Device.Info.ScaledScreenSize.Width, Device.Info.ScaledScreenSize.Height));
            if (!_hooked.TryAdd(page, null))
            {
                return;
            }
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) =>
                {
                    var stack = navigation.Navigation.NavigationStack;
                    if (stack.Count > 1)
                    {
                        stack[stack.Count - 2].SendDisappearing();
                    }
                    Enable(e.Page);
                    if (IsShown(navigation))
                    {
                        e.Page.SendAppearing();
                    }
                };
                navigation.Popped += (sender, e) =>
                {
                    e.Page.SendDisappearing();
                    if (IsShown(navigation))
                    {
                        navigation.CurrentPage.SendAppearing();
                    }
                };
                foreach (var child in navigation.Navigation.NavigationStack)
                {
                    Enable(child);
                }
            }
            else if (page is TabbedPage tabs)
            {
                tabs.PropertyChanging += (sender, e) =>
                {
                    if (e.PropertyName == nameof(TabbedPage.CurrentPage))
                    {
                        tabs.CurrentPage?.SendDisappearing();
                    }
                };
                tabs.CurrentPageChanged += (sender, e) =>
                {
                    Enable(tabs.CurrentPage);
                    if (IsShown(tabs))
                    {
                        tabs.CurrentPage.SendAppearing();
                    }
                };
                foreach (var child in tabs.Children)
                {
                    Enable(child);
                }
            }
        }

        private async void OnAlert(Page sender, AlertArguments args)
        {
            var line = $"Alert: {args.Title} | {args.Message}" + (args.Accept != null ? $" [{args.Accept}]" : "") + (args.Cancel != null ? $" [{args.Cancel}]" : "");
            var answer = await HostLink.Ask(line);
            args.SetResult(string.Equals(answer, args.Accept, System.StringComparison.OrdinalIgnoreCase));
        }

        private async void OnActionSheet(Page sender, ActionSheetArguments args)
        {
            var buttons = new[] { args.Destruction }.Concat(args.Buttons).Append(args.Cancel).Where(b => b != null);
            var line = $"Action sheet: {args.Title}" + string.Concat(buttons.Select(b => $" [{b}]"));
            args.SetResult(await HostLink.Ask(line));
        }
    }
}
