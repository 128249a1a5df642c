/*
 * Renders the shared FloatingActionButton control as a Material floating action button on Android.
 * When an element is attached, a native button is built with the element's ButtonColor as
 * background tint and its image file as drawable, and native clicks are passed back to the element
 * as a button click. Later changes to the colour or image are copied onto the same native view,
 * and every layout pass lifts that view above its siblings.
 */
using System;
using Android.Content.Res;
using AndroidX.Core.View;
using Dortatro.Controls;
using Dortatro.Droid.CustomRenderers;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using FloatingActionButton = Dortatro.Controls.FloatingActionButton;
using FabView = Google.Android.Material.FloatingActionButton.FloatingActionButton;
using ResourceManager = Xamarin.Forms.Platform.Android.ResourceManager;

[assembly: ExportRenderer(typeof(FloatingActionButton), typeof(FloatingActionButtonRenderer))]

namespace Dortatro.Droid.CustomRenderers
{
    public class FloatingActionButtonRenderer : ViewRenderer<FloatingActionButton, FabView>
    {
        public static void Initialize()
        {
        }
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<FloatingActionButton> e)
        {
            base.OnElementChanged(e);
            // When the renderer is being detached there is no element to read, so no native view
            // is built.
            if (e.NewElement == null) return;

            var fabView = new FabView(Context);
            ViewCompat.SetBackgroundTintList(fabView, ColorStateList.ValueOf(ColorExtensions.ToAndroid(Element.ButtonColor)));

            fabView.UseCompatPadding = true;
            // With no image set, the button gets no drawable and shows only its tinted background.
            var image = Element.Image?.File;
            if (image != null)
            {
                fabView.SetImageDrawable(ResourceManager.GetDrawable(Context.Resources, image));
            }
            fabView.Click += Fab_Click;
            
            SetNativeControl(fabView);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);

            // Brought to the front after each layout so other views in the same parent do not draw
            // over the button.
            Control.BringToFront();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var fabView = Control;
            if (e.PropertyName == FloatingActionButton.ButtonColorProperty.PropertyName)
            {
                ViewCompat.SetBackgroundTintList(fabView, ColorStateList.ValueOf(ColorExtensions.ToAndroid(Element.ButtonColor)));
            }
            if (e.PropertyName == "Image")
            {
                var image = Element.Image?.File;
                // Clearing the image leaves the previous drawable in place.
                if (image != null)
                {
                    fabView.SetImageDrawable(ResourceManager.GetDrawable(Context.Resources, image));
                }
            }
            base.OnElementPropertyChanged(sender, e);
        }

        private void Fab_Click(object sender, EventArgs e)
        {
            ((IButtonController)Element).SendClicked();
        }
    }
}
