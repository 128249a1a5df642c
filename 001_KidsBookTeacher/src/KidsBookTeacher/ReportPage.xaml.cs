/*
 * Code-behind for a report page that, when it has no binding context, binds to
 * ReportViewModel.Instance and forwards button and pull-to-refresh events to that view model. On
 * iOS it enables three text inputs while the page is visible, and on leaving it disables them and
 * resets their cursor and selection. The date button saves the current data before it changes the
 * view model's date. Every handler casts BindingContext to ReportViewModel, so a context must be
 * set before they run.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using KidsBookTeacher.ViewModels;
using Plugin.Media;
using Syncfusion.SfPullToRefresh.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    /// <summary>
    /// Report page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPage
    {
        public ReportPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A binding context set before the page appears is kept rather than replaced by the
            // shared instance.
            if (BindingContext == null)
            {
                BindingContext = ReportViewModel.Instance;
            }
            if (Device.RuntimePlatform == "iOS") {
                BreakEntry.IsEnabled = true;
                FoodNoteEntry.IsEnabled = true;
                inputBox.IsEnabled = true;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Device.RuntimePlatform == "iOS") {
                BreakEntry.IsEnabled = false;
                FoodNoteEntry.IsEnabled = false;
                inputBox.IsEnabled = false;
                inputBox.SelectionLength = 0;
                inputBox.CursorPosition = 0;
                BreakEntry.SelectionLength = 0;
                BreakEntry.CursorPosition = 0;
                FoodNoteEntry.SelectionLength = 0;
                FoodNoteEntry.CursorPosition = 0;
            }
        }
        public async void OnButtonClicked(object sender, EventArgs args)
        {
            var result = await UserDialogs.Instance.DatePromptAsync(new DatePromptConfig()
            {
                SelectedDate = ((ReportViewModel)BindingContext).CurrentDate,
                CancelText = "Hoy",
                OkText = "Aceptar",
                IsCancellable=true
            });
            ((ReportViewModel)BindingContext).SaveData();

            // Ok applies the picked date, while cancelling (the "Hoy" button) sets today's date,
            // so the dialog cannot leave the date unchanged.
            if (result.Ok)
                ((ReportViewModel)BindingContext).CurrentDate = result.SelectedDate;
            else
                ((ReportViewModel)BindingContext).CurrentDate = DateTime.Today;
        }
        public void OnBackButtonClicked(object sender, EventArgs args)
        {
            ((ReportViewModel)BindingContext).NavigateToPreviousReport();
        }
        void pullToRefresh_Refreshing(object sender, System.EventArgs e)
        {
            ReportView.IsRefreshing = true;
            // The finally block clears the refresh indicator even if DownloadReport throws, and it
            // clears it as soon as that call returns.
            try
            {
                ((ReportViewModel)BindingContext).DownloadReport();
            }
            finally
            {
                ReportView.IsRefreshing = false;
            }

        }
    }
}
