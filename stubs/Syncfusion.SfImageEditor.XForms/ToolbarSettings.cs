// Stand-in for Syncfusion.SfImageEditor.XForms' toolbar: the settings the XAML gives and the
// editor's default toolbar items. Header items (reset, undo, redo, save) come first, then the
// footer items text, pen, shapes, transform and effects with their sub-items, so that once the
// page hides what it does not want the remaining items sit where it indexes them.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ToolbarItem
    {
        public string Name { get; set; }

        public string Text { get; set; }

        public ImageSource Icon { get; set; }

        public double IconHeight { get; set; }
    }

    public class FooterToolbarItem : ToolbarItem
    {
        public ObservableCollection<ToolbarItem> SubItems { get; set; } = new ObservableCollection<ToolbarItem>();
    }

    public class ToolbarSettings
    {
        public ToolbarSettings()
        {
            ToolbarItems = new ObservableCollection<ToolbarItem>
            {
                Item("reset", "Reset"),
                Item("undo", "Undo"),
                Item("redo", "Redo"),
                Item("save", "Save"),
                Footer("text", "Text", Item("add", "Add"), Item("color", "Color"), Item("TextAlignment", "Alignment"), Item("opacity", "Opacity")),
                Footer("pen", "Pen", Item("stroke", "Stroke"), Item("color", "Color"), Item("opacity", "Opacity")),
                Footer("shapes", "Shapes", Shape("rectangle", "Rectangle"), Shape("circle", "Circle"), Shape("arrow", "Arrow")),
                Footer("transform", "Transform", Item("crop", "Crop"), Item("rotate", "Rotate"), Item("flip", "Flip")),
                Footer("effects", "Effects")
            };
        }

        public event EventHandler<ToolbarItemSelectedEventArgs> ToolbarItemSelected;

        public ObservableCollection<ToolbarItem> ToolbarItems { get; }

        public Color BackgroundColor { get; set; }

        public bool IsVisible { get; set; } = true;

        public double SubItemToolbarHeight { get; set; }

        internal void OnItemSelected(ToolbarItem item)
        {
            ToolbarItemSelected?.Invoke(this, new ToolbarItemSelectedEventArgs(item));
        }

        static ToolbarItem Item(string name, string text)
        {
            return new ToolbarItem { Name = name, Text = text };
        }

        static FooterToolbarItem Footer(string name, string text, params ToolbarItem[] subItems)
        {
            return new FooterToolbarItem { Name = name, Text = text, SubItems = new ObservableCollection<ToolbarItem>(subItems) };
        }

        static FooterToolbarItem Shape(string name, string text)
        {
            return Footer(name, text, Item("stroke", "Stroke"), Item("color", "Color"), Item("opacity", "Opacity"));
        }
    }
}
