// Stand-in for Android.Graphics: bitmaps are real and decoded, scaled, rotated and encoded with
// SkiaSharp; colors and drawables are plain holders (nothing is drawn on the stand-in screen).
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }
    }

    /// <summary>Pixel format of a surface (ISurfaceHolderCallback.SurfaceChanged).</summary>
    public enum Format
    {
        Unknown = 0
    }

    public struct AndroidBitmapInfo
    {
        public uint Width { get; internal set; }
        public uint Height { get; internal set; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        SKBitmap pixels;

        internal Bitmap(SKBitmap pixels)
        {
            this.pixels = pixels;
        }

        public enum CompressFormat
        {
            Jpeg
        }

        public bool IsRecycled => pixels == null;

        public void Recycle()
        {
            pixels?.Dispose();
            pixels = null;
        }

        public AndroidBitmapInfo GetBitmapInfo()
        {
            var p = Pixels;
            return new AndroidBitmapInfo { Width = (uint)p.Width, Height = (uint)p.Height };
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            return Pixels.Encode(stream, SKEncodedImageFormat.Jpeg, Math.Clamp(quality, 0, 100));
        }

        /// <summary>
        /// The (x, y, width, height) part of <paramref name="source"/> transformed by
        /// <paramref name="m"/>; returns the source itself when nothing would change, as Android does.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var src = source.Pixels;
            if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > src.Width || y + height > src.Height)
                throw new Java.Lang.IllegalArgumentException("The area must lie inside the bitmap and not be empty.");
            var matrix = m?.Value ?? SKMatrix.Identity;
            if (matrix.IsIdentity && x == 0 && y == 0 && width == src.Width && height == src.Height)
                return source;

            var bounds = matrix.MapRect(SKRect.Create(width, height));
            var info = new SKImageInfo(
                Math.Max(1, (int)Math.Round(bounds.Width)), Math.Max(1, (int)Math.Round(bounds.Height)),
                src.ColorType, src.AlphaType);
            var result = new SKBitmap(info);
            using (var canvas = new SKCanvas(result))
            using (var image = SKImage.FromBitmap(src))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.SetMatrix(matrix.PostConcat(SKMatrix.CreateTranslation(-bounds.Left, -bounds.Top)));
                var sampling = new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(width, height), sampling);
            }
            return new Bitmap(result);
        }

        SKBitmap Pixels => pixels ?? throw new Java.Lang.Exception("IllegalStateException: the bitmap has been recycled");

        protected override void Dispose(bool disposing)
        {
            Recycle();
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            /// <summary>When true, nothing is decoded and DecodeFile returns null.</summary>
            public bool InJustDecodeBounds { get; set; }

            /// <summary>Density scaling; a file carries no density, so it never scales here.</summary>
            public bool InScaled { get; set; } = true;
        }

        /// <summary>Null when the file is missing or is not an image.</summary>
        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (opts != null && opts.InJustDecodeBounds)
                return null;
            if (!File.Exists(pathName))
                return null;
            var pixels = SKBitmap.Decode(pathName);
            return pixels == null ? null : new Bitmap(pixels);
        }
    }

    public sealed class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value { get; private set; } = SKMatrix.Identity;

        public bool PostScale(float sx, float sy)
        {
            Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }

        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Something that can be drawn (an icon); a plain holder here.</summary>
    public class Drawable : Java.Lang.Object
    {
    }
}
