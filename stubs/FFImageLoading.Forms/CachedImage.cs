// Stand-in for FFImageLoading.Forms CachedImage: an Image with the loader's settings the XAML sets.
// Loading, downsampling, fading and caching are the renderer's side; here they are plain settings.
using System;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public double DownsampleWidth { get; set; }
        public bool DownsampleUseDipUnits { get; set; }
        public bool FadeAnimationEnabled { get; set; }
        public int LoadingDelay { get; set; }
        public TimeSpan CacheDuration { get; set; }
        public LoadingPriority LoadingPriority { get; set; }
        public CacheType CacheType { get; set; }
    }
}
