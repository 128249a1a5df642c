/*
 * Gives a toolbar item a bindable IsVisible, emulated by removing the item from, or adding it back
 * to, its parent page's ToolbarItems on the main thread.
 */
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Dortatro.Controls
{
    public class ToolbarItemEx : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(ToolbarItemEx), true, BindingMode.TwoWay, propertyChanged: OnIsVisibleChanged);
        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public ContentPage ParentPage => this.Parent as ContentPage;

        static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var item = bindable as ToolbarItemEx;
            // Without a ContentPage parent there is no list to edit, so the change is ignored.
            if (item.ParentPage == null)
            {
                return;
            }
            bool newVisible = (bool)newvalue;
            var items = item.ParentPage.ToolbarItems;
            
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The Contains checks stop repeated changes from adding the item twice or removing
                // an item that is absent; a re-added item goes to the end of the list.
                if (newVisible && !items.Contains(item))
                {
                    items.Add(item);
                }
                else if (!newVisible && items.Contains(item))
                {
                    items.Remove(item);
                }
            });
      
        }
    }
}
