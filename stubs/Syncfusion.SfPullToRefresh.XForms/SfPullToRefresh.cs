// Stand-in for Syncfusion.SfPullToRefresh.XForms' SfPullToRefresh: hosts its pullable content (a
// list given in XAML) as its content. The pull itself is the person's gesture: the launcher plays
// it through StartRefreshing, the real control's programmatic refresh, which raises Refreshing.
using System;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfPullToRefresh.XForms
{
    public class SfPullToRefresh : ContentView
    {
        public SfPullToRefresh()
        {
            SyncfusionLicenseProvider.ControlCreated();
        }

        public event EventHandler Refreshing;

        public View PullableContent
        {
            get { return Content; }
            set { Content = value; }
        }

        /// <summary>True while a refresh runs; the app clears it when its download ends.</summary>
        public bool IsRefreshing { get; set; }

        public double PullingThreshold { get; set; }

        public Color ProgressStrokeColor { get; set; }

        public double RefreshContentHeight { get; set; }

        public double RefreshContentThreshold { get; set; }

        public double RefreshContentWidth { get; set; }

        /// <summary>Starts a refresh as a completed pull would: IsRefreshing turns on and Refreshing is raised.</summary>
        public void StartRefreshing()
        {
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
        }
    }
}
