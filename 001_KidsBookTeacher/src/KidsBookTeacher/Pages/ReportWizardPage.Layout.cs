/*
 * Builds a tabbed page in code with five tabs: breakfast, first dish, second dish, dessert and
 * snack. Each tab holds a ListView whose items come from a bound collection and whose header is a
 * row of tappable rating images. Those images take their positions and commands from bindings.
 * Local helper functions build the icons, rating images, rating rows, header lines and tab pages.
 * The main body registers the five lists by name, copies them into the page's fields, sets the
 * page's resources and colours, then builds and adds each tab in display order.
 */
using KidsBook.Converters;
using Dortatro;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace KidsBookTeacher.Pages {
    public partial class ReportWizardPage : TabbedPage {
        private void InitializeComponent ()
        {
            // Only X and width are proportional here, so a row's Y of 0.5 is an absolute offset
            // rather than a centring fraction, while labels below also get a proportional Y.
            var rowFlags = AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional;
            var labelFlags = AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional;

            Image CreateIcon (string source)
            {
                var image = new Image { Source = source };
                AbsoluteLayout.SetLayoutFlags (image, AbsoluteLayoutFlags.PositionProportional);
                // A width and height of -1 let the image keep its own size; with both position
                // values proportional, (0, 0.5) places it at the left edge, vertically centred.
                AbsoluteLayout.SetLayoutBounds (image, new Rectangle (0, 0.5, -1, -1));
                return image;
            }

            // With a ratingIndex, the image's position comes from the binding context's Rating_Inc
            // entry, so the view model can move each image. Without one it sits fixed at the left.
            // Tapping runs the command found at commandPath, with parameter as a string argument.
            Image CreateRatingImage (string source, string commandPath, string parameter, int? ratingIndex, bool bindVisibility)
            {
                var image = new Image { Source = source };
                AbsoluteLayout.SetLayoutFlags (image, AbsoluteLayoutFlags.PositionProportional);
                if (ratingIndex.HasValue)
                    image.SetBinding (AbsoluteLayout.LayoutBoundsProperty, new Binding ("Rating_Inc[" + ratingIndex.Value + "]"));
                else
                    AbsoluteLayout.SetLayoutBounds (image, new Rectangle (0, 0.5, -1, -1));
                // Only the last image of each row is built with bindVisibility set, so
                // RepeatValue_Enabled shows or hides just that one.
                if (bindVisibility)
                    image.SetBinding (VisualElement.IsVisibleProperty, new Binding ("RepeatValue_Enabled"));
                var tap = new TapGestureRecognizer ();
                tap.SetBinding (TapGestureRecognizer.CommandProperty, new Binding (commandPath));
                tap.CommandParameter = parameter;
                image.GestureRecognizers.Add (tap);
                return image;
            }

            AbsoluteLayout CreateRatingRow (double height)
            {
                var row = new AbsoluteLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = height
                };
                // X = 1 is proportional, so the row is pushed to the right edge, and 0.62 makes it
                // 62% of the line's width. Its height comes from HeightRequest.
                AbsoluteLayout.SetLayoutBounds (row, new Rectangle (1, 0.5, 0.62, -1));
                AbsoluteLayout.SetLayoutFlags (row, rowFlags);
                return row;
            }

            AbsoluteLayout CreateBreakfastLine (string title, string icon, string commandPath, Thickness padding)
            {
                var line = new AbsoluteLayout { Padding = padding, HorizontalOptions = LayoutOptions.FillAndExpand };
                var label = new Label {
                    Text = title,
                    TextColor = Color.Black,
                    FontFamily = "OpenSansBold",
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Takes the left 36% of the line, vertically centred, so it stays clear of the
                // rating row on the right 62%; long titles are cut off at the tail instead of
                // wrapping.
                AbsoluteLayout.SetLayoutBounds (label, new Rectangle (0, 0.5, 0.36, -1));
                AbsoluteLayout.SetLayoutFlags (label, labelFlags);
                line.Children.Add (label);
                var ratings = CreateRatingRow (35);
                ratings.Children.Add (CreateIcon (icon));
                // Five images with parameters "0" to "4". Image i uses Rating_Inc[i] for its
                // bounds, so i = 3 gives "ic_pie_3", parameter "3" and Rating_Inc[3].
                for (int i = 0; i < 5; i++)
                    ratings.Children.Add (CreateRatingImage ("ic_pie_" + i, commandPath, i.ToString (), i, i == 4));
                line.Children.Add (ratings);
                return line;
            }

            StackLayout CreateDishHeader (string commandPath)
            {
                var header = new StackLayout {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = AppColors.PrimaryUltraLight2,
                    Padding = new Thickness (0, 0, 0, 1)
                };
                var line = new AbsoluteLayout { Padding = new Thickness (10, 8, 10, 8), HorizontalOptions = LayoutOptions.FillAndExpand };
                var ratings = CreateRatingRow (40);
                // In dish headers "ic_pie_0" has no bound position and stays fixed at the left. It
                // still sends parameter "0" to the command.
                ratings.Children.Add (CreateRatingImage ("ic_pie_0", commandPath, "0", null, false));
                // Indices here are one lower than the parameters: i = 3 gives "ic_pie_3",
                // parameter "3", placed by Rating_Inc[2], so the bound bounds are Rating_Inc[0] to
                // Rating_Inc[4].
                for (int i = 1; i <= 5; i++)
                    ratings.Children.Add (CreateRatingImage ("ic_pie_" + i, commandPath, i.ToString (), i - 1, i == 5));
                line.Children.Add (ratings);
                header.Children.Add (line);
                return header;
            }

            // Every tab gets its own save toolbar item, and all of them share OnSaveClicked. The
            // list's items come from itemsPath on the inherited binding context, and the given
            // header view scrolls with the list.
            ContentPage CreatePage (string title, string icon, ListView list, string itemsPath, View header)
            {
                var page = new ContentPage { Title = title };
                page.SetValue (Page.IconProperty, (FileImageSource)icon);
                var save = new ToolbarItem { Name = "SaveFirstDish", Text = "Guardar" };
                save.Clicked += OnSaveClicked;
                page.ToolbarItems.Add (save);
                list.SeparatorVisibility = SeparatorVisibility.None;
                list.HasUnevenRows = true;
                list.SetBinding (ListView.ItemsSourceProperty, new Binding (itemsPath));
                list.BackgroundColor = Color.White;
                list.SelectionMode = ListViewSelectionMode.None;
                list.Margin = new Thickness (0, 0, 0, 5);
                list.Header = header;
                page.Content = list;
                return page;
            }

            // RecycleElement reuses row views while scrolling, so item templates must rely on
            // bindings rather than per-row state.
            var breakfastList = new ListView (ListViewCachingStrategy.RecycleElement);
            var firstDishList = new ListView (ListViewCachingStrategy.RecycleElement);
            var secondDishList = new ListView (ListViewCachingStrategy.RecycleElement);
            var dessertList = new ListView (ListViewCachingStrategy.RecycleElement);
            var snackList = new ListView (ListViewCachingStrategy.RecycleElement);

            // An existing name scope is reused, so names registered here are added to whatever the
            // page already had.
            var nameScope = NameScope.GetNameScope (this) ?? new NameScope ();
            NameScope.SetNameScope (this, nameScope);
            void RegisterList (string name, ListView list)
            {
                nameScope.RegisterName (name, list);
                // A StyleId that is already set is left alone; only lists without one take their
                // registered name.
                if (list.StyleId == null)
                    list.StyleId = name;
            }
            RegisterList ("lstLiew0", breakfastList);
            RegisterList ("lstLiew", firstDishList);
            RegisterList ("lstLiew2", secondDishList);
            RegisterList ("lstLiew3", dessertList);
            RegisterList ("lstLiew4", snackList);
            lstLiew0 = breakfastList;
            lstLiew = firstDishList;
            lstLiew2 = secondDishList;
            lstLiew3 = dessertList;
            lstLiew4 = snackList;

            // The key "not" maps to an inverse boolean converter, which views within this page can
            // look up by that key.
            Resources = new ResourceDictionary { { "not", new InverseBooleanConverter () } };
            Title = "Asistente de Comedor";
            BackgroundColor = Color.White;
            BarBackgroundColor = Color.White;
            UnselectedTabColor = AppColors.PrimaryVeryLight;
            SelectedTabColor = AppColors.PrimaryDark;

            var breakfastHeader = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = AppColors.PrimaryUltraLight2,
                Padding = new Thickness (0, 0, 0, 2),
                Spacing = 0
            };
            // Padding is split between the two lines, with top on the first and bottom on the
            // second, and header Spacing is 0, so the two rows sit directly against each other.
            breakfastHeader.Children.Add (CreateBreakfastLine ("D. LIQUIDO", "ic_milk.png", "BreakfastLiquidClickedCommand", new Thickness (10, 8, 10, 0)));
            breakfastHeader.Children.Add (CreateBreakfastLine ("D. SOLIDO", "ic_baguette.png", "BreakfastSolidClickedCommand", new Thickness (10, 0, 10, 8)));
            var breakfastPage = CreatePage ("Desayuno", "ic_milk", breakfastList, "Breakfasts", breakfastHeader);
            // The variable is declared before the lambda so the lambda can capture it. The lambda
            // runs only when the list builds a row, and by then the variable holds the finished
            // template. Each row is given the page, the template, its list and its tab page.
            DataTemplate breakfastTemplate = null;
            breakfastTemplate = new DataTemplate (() => new BreakfastItemTemplate {
                root = this,
                parentValues = new object[] { breakfastTemplate, breakfastList, breakfastPage, this }
            }.LoadDataTemplate ());
            breakfastList.ItemTemplate = breakfastTemplate;
            // The order of Children.Add sets the tab order, so breakfast is the first tab.
            Children.Add (breakfastPage);

            // The first-dish tab and the tabs after it share the same dish header layout and
            // differ only in the command path, the items path and the item template type.
            var firstDishPage = CreatePage ("Primero", "ic_bowl", firstDishList, "FirstDishes", CreateDishHeader ("FirstDishClickedCommand"));
            DataTemplate firstDishTemplate = null;
            firstDishTemplate = new DataTemplate (() => new FirstDishItemTemplate {
                root = this,
                parentValues = new object[] { firstDishTemplate, firstDishList, firstDishPage, this }
            }.LoadDataTemplate ());
            firstDishList.ItemTemplate = firstDishTemplate;
            Children.Add (firstDishPage);

            var secondDishPage = CreatePage ("Segundo", "ic_restaurant2", secondDishList, "SecondDishes", CreateDishHeader ("SecondDishClickedCommand"));
            DataTemplate secondDishTemplate = null;
            secondDishTemplate = new DataTemplate (() => new SecondDishItemTemplate {
                root = this,
                parentValues = new object[] { secondDishTemplate, secondDishList, secondDishPage, this }
            }.LoadDataTemplate ());
            secondDishList.ItemTemplate = secondDishTemplate;
            Children.Add (secondDishPage);

            var dessertPage = CreatePage ("Postre", "ic_food_apple", dessertList, "Desserts", CreateDishHeader ("DessertClickedCommand"));
            DataTemplate dessertTemplate = null;
            dessertTemplate = new DataTemplate (() => new DessertItemTemplate {
                root = this,
                parentValues = new object[] { dessertTemplate, dessertList, dessertPage, this }
            }.LoadDataTemplate ());
            dessertList.ItemTemplate = dessertTemplate;
            Children.Add (dessertPage);

            var snackPage = CreatePage ("Merienda", "ic_food_apple", snackList, "Snacks", CreateDishHeader ("SnackClickedCommand"));
            DataTemplate snackTemplate = null;
            snackTemplate = new DataTemplate (() => new SnackItemTemplate {
                root = this,
                parentValues = new object[] { snackTemplate, snackList, snackPage, this }
            }.LoadDataTemplate ());
            snackList.ItemTemplate = snackTemplate;
            // Snack is the last tab added, so it sits at the end of the tab bar.
            Children.Add (snackPage);
        }
    }
}
