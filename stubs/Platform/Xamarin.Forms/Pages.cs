// Stand-in for Xamarin.Forms: pages, navigation and Shell (routes, ShellContent templates, attached Shell properties).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Text;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        Task PushAsync(Page page);
        Task<Page> PopAsync();
    }

    // Every page navigates the stack on screen: the current Shell section's, or the application's own.
    sealed class NavigationProxy : INavigation
    {
        internal static readonly NavigationProxy Instance = new NavigationProxy();

        public IReadOnlyList<Page> NavigationStack => Application.Current?.CurrentStack.ToArray() ?? new Page[0];

        public Task PushAsync(Page page)
        {
            App.Push(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => Task.FromResult(App.Pop());

        static Application App => Application.Current ?? throw new InvalidOperationException("There is no application.");
    }

    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public INavigation Navigation => NavigationProxy.Instance;

        public Task DisplayAlert(string title, string message, string cancel) => ShowDialog("alert", title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => accept != null && await ShowDialog("alert", title, message, accept, cancel) == accept;

        // Returns the text of the chosen button (also the cancel text), or null when dismissed.
        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => ShowDialog("sheet", title, null, (buttons ?? new string[0]).Concat(new[] { destruction, cancel }).ToArray());

        // Returns the entered text, or null when cancelled.
        public Task<string> DisplayPromptAsync(string title, string message, string accept = "OK", string cancel = "Cancel")
            => ShowDialog("prompt", title, message, accept, cancel);

        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual bool OnBackButtonPressed() => false;

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        internal void SendAppearing() => OnAppearing();

        internal void SendDisappearing() => OnDisappearing();

        /// <summary>
        /// Without a TextHost.Current the returned task never completes, so an awaited alert,
        /// action sheet or prompt waits forever here; Xamarin.Forms shows a platform dialog and
        /// completes when it is answered.
        /// </summary>
        static Task<string> ShowDialog(string kind, string title, string message, params string[] buttons)
            => TextHost.Current?.ShowDialog(kind, title, message, buttons.Where(b => b != null).ToArray())
               ?? new TaskCompletionSource<string>().Task;
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: ScrollView.OnContentChanged);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
    }

    public static class Routing
    {
        static readonly Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public static void RegisterRoute(string route, Type type)
        {
            lock (routes)
                routes[route] = type;
        }

        internal static Page CreatePage(string route)
        {
            Type type;
            lock (routes)
                if (!routes.TryGetValue(route, out type))
                    throw new ArgumentException("unable to figure out route for: " + route, nameof(route));
            return (Page)Activator.CreateInstance(type);
        }

        internal static void Reset()
        {
            lock (routes)
                routes.Clear();
        }
    }

    // One Shell page slot: its root page is made from ContentTemplate when first shown; pages pushed on it stack above.
    [ContentProperty("Content")]
    public class ShellContent : Element
    {
        readonly List<Page> stack = new List<Page>();

        public string Route { get; set; }
        public string Title { get; set; }
        public DataTemplate ContentTemplate { get; set; }
        public object Content { get; set; }

        internal List<Page> Stack
        {
            get
            {
                if (stack.Count == 0)
                {
                    var page = Content as Page ?? ContentTemplate?.CreateContent() as Page;
                    if (page != null)
                    {
                        Content = page;
                        page.Parent = this;
                        stack.Add(page);
                    }
                }
                return stack;
            }
        }

        internal void PopToRoot()
        {
            while (stack.Count > 1)
            {
                Page page = stack[stack.Count - 1];
                stack.RemoveAt(stack.Count - 1);
                page.Parent = null;
            }
        }
    }

    [ContentProperty("Items")]
    public class Shell : Page
    {
        public static readonly BindableProperty NavBarIsVisibleProperty = BindableProperty.CreateAttached("NavBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty TabBarIsVisibleProperty = BindableProperty.CreateAttached("TabBarIsVisible", typeof(bool), typeof(Shell), true);
        public static readonly BindableProperty FlyoutBehaviorProperty = BindableProperty.CreateAttached("FlyoutBehavior", typeof(FlyoutBehavior), typeof(Shell), FlyoutBehavior.Flyout);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(Shell), null,
            propertyChanged: ScrollView.OnContentChanged);
        public static new readonly BindableProperty BackgroundColorProperty = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Shell), Color.Default);
        public static readonly BindableProperty ForegroundColorProperty = BindableProperty.CreateAttached("ForegroundColor", typeof(Color), typeof(Shell), Color.Default);

        ShellContent currentItem;

        public Shell() => Items = new ElementCollection<ShellContent>(this);

        public static Shell Current => Application.Current?.MainPage as Shell;

        public IList<ShellContent> Items { get; }

        public static bool GetNavBarIsVisible(BindableObject obj) => (bool)obj.GetValue(NavBarIsVisibleProperty);
        public static void SetNavBarIsVisible(BindableObject obj, bool value) => obj.SetValue(NavBarIsVisibleProperty, value);
        public static bool GetTabBarIsVisible(BindableObject obj) => (bool)obj.GetValue(TabBarIsVisibleProperty);
        public static void SetTabBarIsVisible(BindableObject obj, bool value) => obj.SetValue(TabBarIsVisibleProperty, value);
        public static FlyoutBehavior GetFlyoutBehavior(BindableObject obj) => (FlyoutBehavior)obj.GetValue(FlyoutBehaviorProperty);
        public static void SetFlyoutBehavior(BindableObject obj, FlyoutBehavior value) => obj.SetValue(FlyoutBehaviorProperty, value);
        public static View GetTitleView(BindableObject obj) => (View)obj.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject obj, View value) => obj.SetValue(TitleViewProperty, value);
        public static Color GetBackgroundColor(BindableObject obj) => (Color)obj.GetValue(BackgroundColorProperty);
        public static void SetBackgroundColor(BindableObject obj, Color value) => obj.SetValue(BackgroundColorProperty, value);
        public static Color GetForegroundColor(BindableObject obj) => (Color)obj.GetValue(ForegroundColorProperty);
        public static void SetForegroundColor(BindableObject obj, Color value) => obj.SetValue(ForegroundColorProperty, value);

        // "//route" shows that ShellContent's root page (its pushed pages are dropped); "route" pushes a registered route's page.
        public Task GoToAsync(string state)
        {
            // Only "//route[/more]" and single registered routes are handled. "..", query strings
            // such as "detail?id=1" and relative multi-segment routes reach Routing.CreatePage as
            // one string and throw ArgumentException, where Xamarin.Forms navigates back or passes
            // the query to the page.
            string[] segments = state.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (state.StartsWith("//"))
            {
                ShellContent content = Items.FirstOrDefault(c => c.Route == segments.FirstOrDefault())
                    ?? throw new ArgumentException("unable to figure out route for: " + state, nameof(state));
                content.PopToRoot();
                currentItem = content;
                foreach (string route in segments.Skip(1))
                    Push(Routing.CreatePage(route));
                Application.Current?.UpdateTopPage();
            }
            else
                Application.Current?.Push(Routing.CreatePage(state));
            return Task.CompletedTask;
        }

        internal List<Page> CurrentStack => (currentItem = currentItem ?? Items.FirstOrDefault())?.Stack ?? new List<Page>();

        internal void Push(Page page)
        {
            page.Parent = this;
            CurrentStack.Add(page);
        }
    }
}
