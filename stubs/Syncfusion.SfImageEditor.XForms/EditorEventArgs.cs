// Stand-in for Syncfusion.SfImageEditor.XForms' event arguments and small settings types: only the
// members the app reads or sets.
using System;
using System.IO;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageLoadedEventArgs : EventArgs
    {
    }

    public class ImageEditedEventArgs : EventArgs
    {
        internal ImageEditedEventArgs(bool isImageEdited)
        {
            IsImageEdited = isImageEdited;
        }

        /// <summary>Whether the image now differs from the one loaded.</summary>
        public bool IsImageEdited { get; }
    }

    public class ImageSavingEventArgs : EventArgs
    {
        internal ImageSavingEventArgs(Stream stream)
        {
            Stream = stream;
        }

        /// <summary>The encoded image, readable from the start; it stays open for the handler.</summary>
        public Stream Stream { get; }

        /// <summary>Set by a handler to keep the editor from writing its own file.</summary>
        public bool Cancel { get; set; }
    }

    public class ImageSavedEventArgs : EventArgs
    {
        internal ImageSavedEventArgs(string location)
        {
            Location = location;
        }

        /// <summary>The path of the file the editor wrote.</summary>
        public string Location { get; }
    }

    public class ToolbarItemSelectedEventArgs : EventArgs
    {
        internal ToolbarItemSelectedEventArgs(ToolbarItem toolbarItem)
        {
            ToolbarItem = toolbarItem;
        }

        public ToolbarItem ToolbarItem { get; }
    }

    /// <summary>How a custom view (a sticker) is placed; the app uses the defaults.</summary>
    public class CustomViewSettings
    {
    }

    public enum ImageEditorElements
    {
        All
    }
}
