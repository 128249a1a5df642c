/*
 * A list cell that shows up to two gallery items side by side. Each time its binding context
 * changes it clears both images, then shows full images for photos or thumbnails with video icons
 * for videos, and stores each item on its image's tap recognizer. A tap opens videos through
 * App.imagetool, or sets the photo ID on the shared gallery view model and opens the photo viewer.
 */
using System;
using Dortatro.Media;
using KidsBookTeacher.Helpers;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.PictureGallery
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GalleryViewCell : ViewCell
    {
        public GalleryViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Do not upgrade the image if we have not assigned the new still valid context
            if (BindingContext == null) return;

	        var data = (Photogrouper) BindingContext;

	        // Clearing first keeps a reused cell from showing the previous row's images when
	        // Photo1 is null.
	        if (Image1.Source != null)
				Image1.Source = null;

			if (Image2.Source != null)
				Image2.Source = null;

			bool showVideoIcon1 = false;
			bool showVideoIcon2 = false;

			if (data.Photo1 != null)
            {
				// Photo1's content type alone decides how both images are shown.
				if (data.Photo1.ContentType == MessageContentType.Photo)
				{
					Image1.Source = data.Photo1.ImageFileName;
		            Image2.Source = data.Photo2?.ImageFileName;
				}
	            else
	            {
					Image1.Source = data.Photo1.ThumbFileName;
					Image2.Source = data.Photo2?.ThumbFileName;

					showVideoIcon1 = true;
					// The second icon appears only when a second item exists.
					showVideoIcon2 = data.Photo2!=null;
				}

                ((TapGestureRecognizer)Image1.GestureRecognizers[0]).CommandParameter = data.Photo1;
                ((TapGestureRecognizer)Image2.GestureRecognizers[0]).CommandParameter = data.Photo2;
			}

	        Video_Icon1.IsVisible = showVideoIcon1;
			Video_Icon2.IsVisible = showVideoIcon2;


            base.OnBindingContextChanged();
        }

        private async void OnPhotoClicked(object sender, EventArgs e)
        {
            var ae = (TappedEventArgs)e;
            if (ae != null)
            {
                // The parameter is the item stored during binding, so it is null for an empty
                // second slot.
                var photo = (Message)ae.Parameter;
                if (photo != null)
                {
                    if (photo.ContentType == MessageContentType.Video)
                    {
                        //Display Video
                        App.imagetool.OpenFile(photo.ImageFileName);
                    }
                    else
                    {
                        GalleryViewModel.Instance.SelectedPhotoID = photo.ID;
                        await GalleryPage.OpenPhotoViewer(App.Navigation.Navigation);
                    }

                }
            }
        }

    }
}
