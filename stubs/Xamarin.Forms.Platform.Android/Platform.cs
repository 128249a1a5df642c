// Stand-in for the Android platform's screen: the pages shown, their appearing and disappearing,
// the project's registered renderers attached to the elements shown, and Xamarin.Forms' own
// alerts and action sheets as phone dialogs. Nothing is drawn; the launcher prints the page.
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        internal static global::Android.Content.Context Context { get; private set; }
        static List<Page> _shown = new List<Page>();

        public static Application Application { get; private set; }

        /// <summary>Host entry: the pages shown, from the root to the page in front.</summary>
        public static IReadOnlyList<Page> ShownPages => _shown;

        internal static void Show(global::Android.Content.Context context, Application application)
        {
            Context = context;
            Application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(context, Page.AlertSignalName, (page, args) =>
            {
                var dialog = new Phone.Dialog { Kind = args.Accept == null || args.Cancel == null ? "alert" : "confirm", Title = args.Title, Message = args.Message };
                if (args.Accept != null) dialog.Options.Add(args.Accept);
                if (args.Cancel != null) dialog.Options.Add(args.Cancel);
                dialog.OnPick = i => args.SetResult(args.Accept != null && i == 0);
                dialog.OnCancel = () => args.SetResult(false);
                Phone.Dialogs.Show(dialog);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(context, Page.ActionSheetSignalName, (page, args) =>
            {
                var dialog = new Phone.Dialog { Kind = "actionsheet", Title = args.Title };
                var options = (args.Buttons ?? new string[0]).Concat(new[] { args.Destruction, args.Cancel }).Where(x => x != null).ToList();
                dialog.Options.AddRange(options);
                dialog.OnPick = i => args.SetResult(options[i]);
                dialog.OnCancel = () => args.SetResult(args.Cancel);
                Phone.Dialogs.Show(dialog);
            });
            Update();
        }

        /// <summary>
        /// Host entry, called by the launcher after the main loop ran: pages that came to the front
        /// appear, pages that left disappear, and elements shown get their registered renderer.
        /// </summary>
        public static void Update()
        {
            if (Application == null) return;
            // A modal page covers the pages under it, which disappear while it is shown.
            var shown = new List<Page>();
            var modal = Application.MainPage?.Navigation.ModalStack.LastOrDefault();
            Collect(modal ?? Application.MainPage, shown);
            foreach (var page in _shown.AsEnumerable().Reverse().Where(p => !shown.Contains(p)))
            {
                page.SendDisappearing();
            }
            var before = _shown;
            _shown = shown;
            foreach (var page in shown.Where(p => !before.Contains(p)))
            {
                // A page on the screen is on the platform: its waiting alerts and action sheets show.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            foreach (var page in shown)
            {
                AttachRenderers(page);
            }
        }

        static void Collect(Page page, List<Page> shown)
        {
            if (page == null) return;
            shown.Add(page);
            switch (page)
            {
                case NavigationPage navigation:
                    Collect(navigation.CurrentPage, shown);
                    break;
                case MasterDetailPage masterdetail:
                    if (masterdetail.IsPresented) Collect(masterdetail.Master, shown);
                    Collect(masterdetail.Detail, shown);
                    break;
                case TabbedPage tabbed:
                    Collect(tabbed.CurrentPage, shown);
                    break;
            }
        }

        static void AttachRenderers(Element element)
        {
            if (element is VisualElement visual && visual.GetValue(RendererProperty) == null && Registrar.Registered.GetHandlerTypeForObject(visual) != null)
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(visual, Context);
                renderer.SetElement(visual);
                visual.SetValue(RendererProperty, renderer);
            }
            // A page's own content; the pages inside a page are in the shown list themselves.
            var children = element is ContentPage content ? new Element[] { content.Content }
                : element is Page ? new Element[0]
                : ((IElementController)element).LogicalChildren.ToArray();
            foreach (var child in children.Where(c => c != null))
            {
                AttachRenderers(child);
            }
        }
    }
}
