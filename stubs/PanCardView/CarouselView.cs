// Stand-in for PanCardView's CarouselView: a layout that shows the current item of ItemsSource,
// built from ItemTemplate, as its child (so its texts are on the page); the controls given in the
// XAML (the indicators) are children on top of it. Swipes are the renderer's side: the current
// item changes through SelectedIndex.
using System.Collections;
using Xamarin.Forms;

namespace PanCardView
{
    public class CarouselView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowCurrent());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(
            nameof(SelectedIndex), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((CarouselView)bindable).ShowCurrent());

        DataTemplate itemTemplate;
        View current;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set
            {
                itemTemplate = value;
                ShowCurrent();
            }
        }

        /// <summary>Whether a swipe past the last card goes back to the first (swipes are not played here).</summary>
        public bool IsCyclical { get; set; }

        /// <summary>The number of items in ItemsSource.</summary>
        internal int ItemCount
        {
            get
            {
                int count = 0;
                if (ItemsSource != null)
                {
                    foreach (var item in ItemsSource)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        void ShowCurrent()
        {
            if (current != null)
            {
                Children.Remove(current);
                current = null;
            }
            object item = ItemAt(SelectedIndex);
            if (item == null || itemTemplate == null)
            {
                return;
            }
            var template = itemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : itemTemplate;
            current = (View)template.CreateContent();
            current.BindingContext = item;
            SetLayoutBounds(current, new Rectangle(0, 0, 1, 1));
            SetLayoutFlags(current, AbsoluteLayoutFlags.All);
            Children.Insert(0, current);
        }

        object ItemAt(int index)
        {
            if (ItemsSource == null || index < 0)
            {
                return null;
            }
            foreach (var item in ItemsSource)
            {
                if (index-- == 0)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
