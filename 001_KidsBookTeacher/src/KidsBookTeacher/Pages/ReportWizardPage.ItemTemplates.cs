using Xamarin.Forms;

namespace KidsBookTeacher.Pages
{
    /// <summary>The wizard's lists and the row templates that ReportWizardPage.Layout.cs builds them with.</summary>
    public partial class ReportWizardPage : TabbedPage
    {
        ListView lstLiew0;
        ListView lstLiew;
        ListView lstLiew2;
        ListView lstLiew3;
        ListView lstLiew4;

        class ItemTemplate
        {
            public ReportWizardPage root;
            public object[] parentValues;
        }

        /// <summary>Breakfast rows: liquid and solid ratings (MealRating factory).</summary>
        class BreakfastItemTemplate : ItemTemplate
        {
            public object LoadDataTemplate() => root.CreateMealRatingTemplate().CreateContent();
        }

        /// <summary>Dish rows: one rating that writes back to the row.</summary>
        class DishItemTemplate : ItemTemplate
        {
            public object LoadDataTemplate() => root.CreatePieRatingTemplate(BindingMode.TwoWay).CreateContent();
        }

        class FirstDishItemTemplate : DishItemTemplate { }

        class SecondDishItemTemplate : DishItemTemplate { }

        class DessertItemTemplate : DishItemTemplate { }

        class SnackItemTemplate : DishItemTemplate { }
    }
}
