// Stand-in for Syncfusion.SfImageEditor.XForms' SfImageEditor: real image work with SkiaSharp. The
// Source file is decoded (turned upright as its EXIF says), cropping takes a centred rectangle of
// the asked ratio, Rotate turns 90° clockwise, every change is a state in an undo/redo history and
// Save encodes the current image. On the phone's screen the editor shows one line about the image
// and its toolbar as buttons: tapping one raises ToolbarItemSelected and opens its sub-items; the
// transform items (rotate, flip) and the header items (reset, undo, redo, save) act on the image.
// Drawing text, strokes and shapes needs touches on the picture, which the stand-in does not take.
// Custom views (stickers) are the phone's native views: they are counted as edits, not drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using SkiaSharp;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class SfImageEditor : ContentView
    {
        /// <summary>One point of the history: the picture and the custom views placed on it.</summary>
        class EditState
        {
            public EditState(SKBitmap image, IReadOnlyList<object> views)
            {
                Image = image;
                Views = views;
            }

            public SKBitmap Image { get; }

            public IReadOnlyList<object> Views { get; }
        }

        readonly List<EditState> history = new List<EditState>();
        int current = -1;
        SKRectI? cropRect;
        readonly HashSet<string> hiddenItems = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        readonly List<FooterToolbarItem> openItems = new List<FooterToolbarItem>();
        readonly Label status = new Label();
        readonly StackLayout toolbar = new StackLayout();
        ImageSource source;
        ToolbarSettings toolbarSettings;

        public SfImageEditor()
        {
            SyncfusionLicenseProvider.ControlCreated();
            Content = new StackLayout { Children = { status, toolbar } };
            ToolbarSettings = new ToolbarSettings();
            ShowStatus();
        }

        public event EventHandler<ImageLoadedEventArgs> ImageLoaded;

        public event EventHandler<ImageEditedEventArgs> ImageEdited;

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public event EventHandler<ImageSavedEventArgs> ImageSaved;

        /// <summary>The picture to edit; setting it starts a new history and raises ImageLoaded.</summary>
        public ImageSource Source
        {
            get { return source; }
            set
            {
                source = value;
                Load(value);
            }
        }

        public ToolbarSettings ToolbarSettings
        {
            get { return toolbarSettings; }
            set
            {
                if (toolbarSettings != null)
                {
                    toolbarSettings.ToolbarItems.CollectionChanged -= OnToolbarItemsChanged;
                }
                toolbarSettings = value ?? new ToolbarSettings();
                toolbarSettings.ToolbarItems.CollectionChanged += OnToolbarItemsChanged;
                openItems.Clear();
                ShowToolbar();
            }
        }

        /// <summary>The colours offered for text, strokes and shapes.</summary>
        public ObservableCollection<Color> ColorPalette { get; } = new ObservableCollection<Color>();

        public ImageEditorElements RotatableElements { get; set; }

        EditState State => current >= 0 ? history[current] : null;

        /// <summary>
        /// Switches the crop rectangle on (the largest centred rectangle of the ratio, or of the
        /// picture's own ratio when a value is not a number) or off when it is already on.
        /// </summary>
        public void ToggleCropping(float widthRatio, float heightRatio)
        {
            if (cropRect != null || State == null)
            {
                cropRect = null;
                ShowStatus();
                return;
            }
            var image = State.Image;
            double ratio = float.IsNaN(widthRatio) || float.IsNaN(heightRatio) || widthRatio <= 0 || heightRatio <= 0
                ? (double)image.Width / image.Height
                : (double)widthRatio / heightRatio;
            int width = image.Width;
            int height = (int)Math.Round(width / ratio);
            if (height > image.Height)
            {
                height = image.Height;
                width = (int)Math.Round(height * ratio);
            }
            width = Math.Max(1, Math.Min(width, image.Width));
            height = Math.Max(1, Math.Min(height, image.Height));
            cropRect = SKRectI.Create((image.Width - width) / 2, (image.Height - height) / 2, width, height);
            ShowStatus();
        }

        /// <summary>Cuts the picture to the crop rectangle, if cropping is on.</summary>
        public void Crop()
        {
            if (cropRect == null || State == null)
            {
                return;
            }
            var rect = cropRect.Value;
            var cropped = new SKBitmap(rect.Width, rect.Height);
            using (var canvas = new SKCanvas(cropped))
            {
                canvas.DrawBitmap(State.Image, rect, SKRect.Create(rect.Width, rect.Height));
            }
            Edit(cropped, State.Views);
        }

        /// <summary>Turns the picture 90° clockwise; cropping is switched off.</summary>
        public void Rotate()
        {
            if (State == null)
            {
                return;
            }
            Edit(Turned(State.Image, 1), State.Views);
        }

        public void Undo()
        {
            if (current > 0)
            {
                current--;
                Edited();
            }
        }

        public void Redo()
        {
            if (current >= 0 && current < history.Count - 1)
            {
                current++;
                Edited();
            }
        }

        /// <summary>
        /// Encodes the current picture (JPEG unless "png" is asked), scaled to the size when one is
        /// given, and offers it to ImageSaving; unless a handler cancels, writes it to a file and
        /// raises ImageSaved with its path.
        /// </summary>
        public void Save(string format = ".jpg", Size size = default(Size))
        {
            if (State == null)
            {
                return;
            }
            bool png = string.Equals((format ?? "").TrimStart('.'), "png", StringComparison.OrdinalIgnoreCase);
            var image = State.Image;
            int width = (int)Math.Round(size.Width);
            int height = (int)Math.Round(size.Height);
            var output = image;
            if (width > 0 && height > 0 && (width != image.Width || height != image.Height))
            {
                output = image.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear));
            }
            byte[] bytes;
            using (var data = output.Encode(png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90))
            {
                bytes = data.ToArray();
            }
            if (output != image)
            {
                output.Dispose();
            }

            // The handler gets its own stream over the bytes, so reading it later (after an await)
            // is not disturbed by the file written here.
            var saving = new ImageSavingEventArgs(new MemoryStream(bytes, false));
            ImageSaving?.Invoke(this, saving);
            if (saving.Cancel)
            {
                return;
            }
            var folder = Path.Combine(Path.GetTempPath(), "SfImageEditor");
            Directory.CreateDirectory(folder);
            var location = Path.Combine(folder, "Image_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + (png ? ".png" : ".jpg"));
            File.WriteAllBytes(location, bytes);
            ImageSaved?.Invoke(this, new ImageSavedEventArgs(location));
        }

        /// <summary>
        /// Hides the comma-separated toolbar items: a top-level item is taken out of
        /// ToolbarItems (the app indexes what remains), a sub-item is no longer shown. Showing
        /// again applies to sub-items only.
        /// </summary>
        public void SetToolbarItemVisibility(string names, bool visible)
        {
            foreach (var part in (names ?? "").Split(','))
            {
                var name = part.Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                if (visible)
                {
                    hiddenItems.Remove(name);
                }
                else
                {
                    hiddenItems.Add(name);
                }
            }
            var items = ToolbarSettings.ToolbarItems;
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (IsHidden(items[i]))
                {
                    items.RemoveAt(i);
                }
            }
            ShowToolbar();
        }

        /// <summary>Places a custom view (a native view, here only recorded) on the picture as an edit.</summary>
        public void AddCustomView(object view, CustomViewSettings settings)
        {
            if (State == null)
            {
                return;
            }
            Edit(State.Image, new List<object>(State.Views) { view });
        }

        void Load(ImageSource value)
        {
            var images = new HashSet<SKBitmap>();
            foreach (var state in history)
            {
                if (images.Add(state.Image))
                {
                    state.Image.Dispose();
                }
            }
            history.Clear();
            current = -1;
            cropRect = null;
            openItems.Clear();

            var file = (value as FileImageSource)?.File;
            var image = string.IsNullOrEmpty(file) ? null : Decode(file);
            if (image != null)
            {
                history.Add(new EditState(image, new List<object>()));
                current = 0;
            }
            ShowStatus();
            ShowToolbar();
            if (image == null)
            {
                return;
            }
            if (Phone.MainLoop.IsMainThread)
            {
                ImageLoaded?.Invoke(this, new ImageLoadedEventArgs());
            }
            else
            {
                Phone.MainLoop.Post(() => ImageLoaded?.Invoke(this, new ImageLoadedEventArgs()));
            }
        }

        /// <summary>Adds a state after the current one (dropping what could be redone) and makes it current.</summary>
        void Edit(SKBitmap image, IReadOnlyList<object> views)
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(new EditState(image, views));
            current = history.Count - 1;
            Edited();
        }

        void Edited()
        {
            cropRect = null;
            ShowStatus();
            var loaded = history[0];
            bool edited = State.Views.Count > 0 || !SamePixels(State.Image, loaded.Image);
            ImageEdited?.Invoke(this, new ImageEditedEventArgs(edited));
        }

        void Reset()
        {
            if (current > 0 || history.Count > 1)
            {
                history.RemoveRange(1, history.Count - 1);
                current = 0;
                Edited();
            }
        }

        void Flip()
        {
            if (State == null)
            {
                return;
            }
            var image = State.Image;
            var flipped = new SKBitmap(image.Width, image.Height);
            using (var canvas = new SKCanvas(flipped))
            {
                canvas.Translate(image.Width, 0);
                canvas.Scale(-1, 1);
                canvas.DrawBitmap(image, 0, 0);
            }
            Edit(flipped, State.Views);
        }

        static SKBitmap Decode(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (var codec = SKCodec.Create(path))
            {
                if (codec == null)
                {
                    return null;
                }
                var info = codec.Info.WithColorType(SKImageInfo.PlatformColorType).WithAlphaType(SKAlphaType.Premul);
                var image = SKBitmap.Decode(codec, info);
                if (image == null)
                {
                    return null;
                }
                int turns;
                switch (codec.EncodedOrigin)
                {
                    case SKEncodedOrigin.RightTop:
                        turns = 1;
                        break;
                    case SKEncodedOrigin.BottomRight:
                        turns = 2;
                        break;
                    case SKEncodedOrigin.LeftBottom:
                        turns = 3;
                        break;
                    default:
                        return image;
                }
                var upright = Turned(image, turns);
                image.Dispose();
                return upright;
            }
        }

        /// <summary>A copy of the picture turned clockwise by the given number of quarter turns.</summary>
        static SKBitmap Turned(SKBitmap image, int turns)
        {
            bool across = turns % 2 == 1;
            var turned = new SKBitmap(across ? image.Height : image.Width, across ? image.Width : image.Height);
            using (var canvas = new SKCanvas(turned))
            {
                if (turns == 1)
                {
                    canvas.Translate(turned.Width, 0);
                }
                else if (turns == 2)
                {
                    canvas.Translate(turned.Width, turned.Height);
                }
                else
                {
                    canvas.Translate(0, turned.Height);
                }
                canvas.RotateDegrees(90 * turns);
                canvas.DrawBitmap(image, 0, 0);
            }
            return turned;
        }

        static bool SamePixels(SKBitmap a, SKBitmap b)
        {
            if (a == b)
            {
                return true;
            }
            if (a.Width != b.Width || a.Height != b.Height || a.ColorType != b.ColorType || a.RowBytes != b.RowBytes)
            {
                return false;
            }
            return a.GetPixelSpan().SequenceEqual(b.GetPixelSpan());
        }

        bool IsHidden(ToolbarItem item)
        {
            return item.Name != null && hiddenItems.Contains(item.Name);
        }

        void OnToolbarItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowToolbar();
        }

        /// <summary>One line about the picture: its size, the crop rectangle and the stickers on it.</summary>
        void ShowStatus()
        {
            if (State == null)
            {
                status.Text = "[sin imagen]";
                return;
            }
            var text = "[imagen " + State.Image.Width + "x" + State.Image.Height;
            if (cropRect != null)
            {
                text += ", recorte " + cropRect.Value.Width + "x" + cropRect.Value.Height;
            }
            if (State.Views.Count > 0)
            {
                text += ", adhesivos " + State.Views.Count;
            }
            status.Text = text + "]";
        }

        /// <summary>
        /// The toolbar as rows of buttons: the top-level items, then the sub-items of each item
        /// opened in the row above.
        /// </summary>
        void ShowToolbar()
        {
            toolbar.Children.Clear();
            if (!ToolbarSettings.IsVisible)
            {
                return;
            }
            IList<ToolbarItem> row = ToolbarSettings.ToolbarItems;
            for (int level = 0; row != null; level++)
            {
                var buttons = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var item in row)
                {
                    if (item == null || IsHidden(item))
                    {
                        continue;
                    }
                    var button = new Button { Text = Caption(item) };
                    int itemLevel = level;
                    button.Clicked += (s, e) => Select(item, itemLevel);
                    buttons.Children.Add(button);
                }
                toolbar.Children.Add(buttons);
                row = level < openItems.Count ? openItems[level].SubItems : null;
            }
        }

        void Select(ToolbarItem item, int level)
        {
            openItems.RemoveRange(level, openItems.Count - level);
            var footer = item as FooterToolbarItem;
            if (footer?.SubItems != null && footer.SubItems.Count > 0)
            {
                openItems.Add(footer);
            }
            ToolbarSettings.OnItemSelected(item);
            switch (item.Name)
            {
                case "rotate":
                    Rotate();
                    break;
                case "flip":
                    Flip();
                    break;
                case "reset":
                    Reset();
                    break;
                case "undo":
                    Undo();
                    break;
                case "redo":
                    Redo();
                    break;
                case "save":
                    Save();
                    break;
            }
            ShowToolbar();
        }

        static string Caption(ToolbarItem item)
        {
            if (!string.IsNullOrEmpty(item.Text))
            {
                return item.Text;
            }
            if (!string.IsNullOrEmpty(item.Name))
            {
                return item.Name;
            }
            var icon = (item.Icon as FileImageSource)?.File;
            return string.IsNullOrEmpty(icon) ? "?" : Path.GetFileNameWithoutExtension(icon);
        }
    }
}
