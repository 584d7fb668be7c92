// Stand-in for Xamarin.Forms.Platform.Android: the activity that shows a Forms application. It
// tracks the page on screen (the main page, through side menus and navigation stacks), sends it
// Appearing and Disappearing, creates the registered renderers for its elements, prints each page
// that comes on screen, and keeps the alerts for whoever plays the user.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from the plain Android Activity, whereas the library's FormsAppCompatActivity
    /// derives from the AppCompat activity.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private readonly List<BindableObject> _containers = new List<BindableObject>();

        /// <summary>
        /// Only calls the base here, while the library's activity also sets up its content layout
        /// in OnCreate.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            Screen.Activity = this;
            application.PropertyChanged += OnContainerChanged;
            application.SendStart();
            Refresh();
        }

        private void OnContainerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) || e.PropertyName == nameof(MasterDetailPage.Detail) || e.PropertyName == nameof(MasterDetailPage.Master))
                Refresh();
        }

        private void OnNavigated(object sender, NavigationEventArgs e) => Refresh();

        /// <summary>Follows the main page down to the page on screen, watching every container on the way.</summary>
        private void Refresh()
        {
            foreach (var container in _containers)
            {
                container.PropertyChanged -= OnContainerChanged;
                if (container is NavigationPage navigation)
                {
                    navigation.Pushed -= OnNavigated;
                    navigation.Popped -= OnNavigated;
                    navigation.PoppedToRoot -= OnNavigated;
                }
            }
            _containers.Clear();

            Page page = _application.MainPage;
            var shown = new List<Page>();
            while (page != null)
            {
                shown.Add(page);
                if (page is MasterDetailPage masterDetail)
                {
                    _containers.Add(masterDetail);
                    masterDetail.PropertyChanged += OnContainerChanged;
                    page = masterDetail.Detail;
                }
                else if (page is NavigationPage navigation)
                {
                    _containers.Add(navigation);
                    navigation.Pushed += OnNavigated;
                    navigation.Popped += OnNavigated;
                    navigation.PoppedToRoot += OnNavigated;
                    page = navigation.CurrentPage;
                }
                else
                {
                    page = null;
                }
            }
            if (_application.MainPage is MasterDetailPage menu && menu.Master != null)
                shown.Add(menu.Master);
            Screen.Show(shown);
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }

        /// <summary>The back key goes to the main page first.</summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage == null || !_application.MainPage.SendBackButtonPressed())
                base.OnBackPressed();
        }
    }

    /// <summary>The device's screen: the page shown, its renderers and the alerts on it.</summary>
    public static class Screen
    {
        private static readonly ConditionalWeakTable<Element, IVisualElementRenderer> Renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        private static readonly ConditionalWeakTable<ListView, List<Cell>> ListCells = new ConditionalWeakTable<ListView, List<Cell>>();
        private static List<Page> _shown = new List<Page>();
        private static HashSet<Page> _tree = new HashSet<Page>();
        private static Dictionary<Type, Type> _handlers;

        static Screen()
        {
            // Alerts are only printed and kept in Alerts until Answer is called, while the
            // library's platform shows an Android dialog for each alert message.
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Screen), Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine($"[screen] alert '{alert.Title}': {alert.Message} [{alert.Accept}] [{alert.Cancel}]");
                Alerts.Add(alert);
            });
        }

        public static global::Android.App.Activity Activity { get; internal set; }

        /// <summary>The page on screen: the innermost page of the main page.</summary>
        public static Page Page { get; private set; }

        /// <summary>Every alert shown, oldest first; the last one not yet answered is on screen.</summary>
        public static List<AlertArguments> Alerts { get; } = new List<AlertArguments>();

        public static AlertArguments Alert => Alerts.LastOrDefault(a => !a.Result.Task.IsCompleted);

        /// <summary>The user presses the alert's accept (true) or cancel (false) button.</summary>
        public static void Answer(bool accept)
        {
            var alert = Alert ?? throw new InvalidOperationException("No alert is on screen.");
            Console.WriteLine("[screen] alert answered " + (accept ? alert.Accept ?? alert.Cancel : alert.Cancel));
            alert.SetResult(accept);
        }

        public static IVisualElementRenderer RendererOf(Element element) => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        internal static void Show(List<Page> shown)
        {
            foreach (var page in _shown.Where(p => !shown.Contains(p)).Reverse())
            {
                page.DescendantAdded -= OnDescendantAdded;
                page.SendDisappearing();
            }
            // A page that left the application's page tree loses its renderers; shown again, it gets new ones.
            var tree = new HashSet<Page>();
            if (shown.Count > 0)
                AddTree(shown[0], tree);
            foreach (var page in _tree.Where(p => !tree.Contains(p)))
                Unrender(page);
            _tree = tree;
            foreach (var page in shown.Where(p => !_shown.Contains(p)))
            {
                page.IsPlatformEnabled = true;
                page.DescendantAdded += OnDescendantAdded;
                Render(page);
                page.SendAppearing();
            }
            _shown = shown;
            var top = shown.LastOrDefault(p => !(p is MasterDetailPage || p is NavigationPage) && !(p.Parent is MasterDetailPage menu && menu.Master == p));
            if (top != Page)
            {
                Page = top;
                Console.WriteLine($"[screen] {top?.GetType().FullName} '{top?.Title}'");
            }
        }

        private static void AddTree(Page page, HashSet<Page> tree)
        {
            tree.Add(page);
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                AddTree(child, tree);
        }

        private static void Unrender(Element element)
        {
            if (Renderers.TryGetValue(element, out var renderer))
            {
                Renderers.Remove(element);
                renderer.Dispose();
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Unrender(child);
            foreach (var cell in CellsOf(element as ListView).OfType<ViewCell>().Where(c => c.View != null))
                Unrender(cell.View);
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e) => Render(e.Element);

        private static void Render(Element element)
        {
            if (element is VisualElement visual && Renderers.TryGetValue(element, out _) == false)
            {
                var handler = HandlerFor(element.GetType());
                if (handler != null)
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(handler, (global::Android.Content.Context)Activity ?? global::Android.App.Application.Context);
                    Renderers.Add(element, renderer);
                    renderer.SetElement(visual);
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Render(child);
            if (element is ListView list)
            {
                if (!ListCells.TryGetValue(list, out _))
                {
                    ListCells.Add(list, new List<Cell>());
                    ((ITemplatedItemsView<Cell>)list).TemplatedItems.CollectionChanged += (sender, e) => RenderCells(list);
                }
                RenderCells(list);
            }
        }

        /// <summary>A list view shows a row for each of its items: their cells are made and rendered.</summary>
        private static void RenderCells(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var shown = ListCells.GetOrCreateValue(list);
            shown.Clear();
            shown.AddRange(Enumerable.Range(0, cells.Count).Select(i => cells[i]));
            foreach (var cell in shown.OfType<ViewCell>().Where(c => c.View != null))
                Render(cell.View);
        }

        /// <summary>The rows a list view shows.</summary>
        public static IReadOnlyList<Cell> CellsOf(ListView list) => list != null && ListCells.TryGetValue(list, out var cells) ? cells : new List<Cell>();

        private static Type HandlerFor(Type type)
        {
            if (_handlers == null)
            {
                _handlers = new Dictionary<Type, Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    foreach (ExportRendererAttribute export in assembly.GetCustomAttributes(typeof(ExportRendererAttribute)))
                        _handlers[export.ElementType] = export.RendererType;
            }
            for (; type != null; type = type.BaseType)
                if (_handlers.TryGetValue(type, out var handler))
                    return handler;
            return null;
        }
    }
}
