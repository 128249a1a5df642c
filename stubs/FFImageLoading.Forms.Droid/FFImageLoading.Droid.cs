// Stand-in for FFImageLoading's Android platform: the renderer's Init is plain (images are not
// drawn on the stand-in screen); the crop transformation really crops, through the Bitmap
// stand-in (SkiaSharp).
using System;
using Android.Graphics;

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool enableFastRenderer)
        {
        }
    }
}

namespace FFImageLoading.Transformations
{
    public class CropTransformation
    {
        /// <summary>
        /// Crops <paramref name="source"/> to the aspect ratio cropWidthRatio:cropHeightRatio,
        /// the largest such area (divided by <paramref name="zoomFactor"/> when above 1), centred and moved
        /// by the offsets (fractions of the source's width and height).
        /// </summary>
        public static Bitmap ToCropped(Bitmap source, double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            var info = source.GetBitmapInfo();
            double width = info.Width, height = info.Height;
            double ratio = cropWidthRatio / cropHeightRatio;
            double cropWidth = width, cropHeight = height;
            if (width / height > ratio)
                cropWidth = height * ratio;
            else
                cropHeight = width / ratio;
            if (zoomFactor > 1)
            {
                cropWidth /= zoomFactor;
                cropHeight /= zoomFactor;
            }
            int w = Math.Max(1, (int)Math.Round(cropWidth));
            int h = Math.Max(1, (int)Math.Round(cropHeight));
            int x = (int)Math.Round((width - w) / 2 + xOffset * width);
            int y = (int)Math.Round((height - h) / 2 + yOffset * height);
            x = Math.Clamp(x, 0, (int)width - w);
            y = Math.Clamp(y, 0, (int)height - h);
            using (var identity = new Matrix())
                return Bitmap.CreateBitmap(source, x, y, w, h, identity, true);
        }
    }
}
