/*
 * Immutable entry for a navigation menu: all display values are fixed by the constructors, and
 * only AssociatedGroup and StudentProperty can be set afterwards.
 */
using Xamarin.Forms;

namespace KidsBookTeacher.Model
{
    public class MenuItem
    {
        /// <summary>
        /// Chains to the full constructor with no badge and a black badge color.
        /// </summary>
        public MenuItem(string id, string title, string subtitle, string iconsource, MenuItemTypeEnum menuitemtype)
            : this(id, title, subtitle, iconsource, menuitemtype, false, Color.Black)
        {

        }
        public MenuItem(string id, string title, string subtitle, string iconsource, MenuItemTypeEnum menuitemtype, bool badge, Color badgecolor)
        {
            ID = id;
            Title = title;
            Subtitle = subtitle;
            IconSource = iconsource;
            Badge = badge;
            BadgeColor = badgecolor;
            MenuItemType = menuitemtype;
            // Derived once here, so IsSeparator and HasText always agree with the type given at
            // construction; a Separator item reports HasText as false.
            IsSeparator = (menuitemtype == MenuItemTypeEnum.Separator);
        }

        public string ID { get; private set; }
        public string Title { get; private set; }
        public string Subtitle { get; private set; }
        public string IconSource { get; private set; }

        public bool Badge { get; private set; }
        public Color BadgeColor { get; private set; }

        public MenuItemTypeEnum MenuItemType { get; private set; }

        public bool IsSeparator { get; private set; }

        public bool HasText { get { return !IsSeparator; } }

        public enum MenuItemTypeEnum
        {
            Group,
            StudentProperty,
            Separator,
            MenuOption
        }
        public Group AssociatedGroup { get; set; }
        /// <summary>
        /// StudentProperty is a plain int, so it reads 0 on any item where it was never set.
        /// </summary>
        public int StudentProperty { get; set; }
    }   
}
