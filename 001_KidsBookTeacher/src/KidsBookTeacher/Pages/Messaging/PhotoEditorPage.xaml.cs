/*
 * Shows a photo in a Syncfusion image editor with its toolbar tools plus a set of sticker views,
 * then writes the result back over the original file. One page instance is kept in a static field
 * and reused: OpenPhoto points it at a file and pushes it. Ok either leaves directly or, after an
 * edit, asks the editor to save. The ImageSaving handler then cancels the editor's own save,
 * resizes the image into the caller's file, raises the NotifyString's notification and pops the
 * page.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

using KidsBookTeacher.ViewModels;

using Dortatro.Controls;
using Dortatro.Media;
using Dortatro.Utils;

using Syncfusion.SfImageEditor.XForms;
using ToolbarItem = Syncfusion.SfImageEditor.XForms.ToolbarItem;

namespace KidsBookTeacher.Pages.Messaging {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoEditorPage : ContentPage {
        /// <summary>
        /// Shared across calls to OpenPhoto. It is created on first use and never replaced, so its
        /// fields carry over between sessions unless reset.
        /// </summary>
        private static PhotoEditorPage page;
        /// <summary>
        /// Value is both the file loaded into the editor and the file overwritten on save.
        /// </summary>
        private NotifyString photo;
        /// <summary>
        /// Set from the editor's ImageEdited event and read by Ok_Clicked to choose between saving
        /// and simply closing.
        /// </summary>
        private bool edited;

        public PhotoEditorPage() {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            // Hides these built-in toolbar items by name, using one comma-separated string.
            PhotoEditor.SetToolbarItemVisibility("effects,TextAlignment,crop,opacity,undo,redo,reset,save", false);
            PhotoEditor.Undo();
            PhotoEditor.RotatableElements = ImageEditorElements.All;
            // Indexes 0 to 3 address the editor's built-in toolbar items by position. This line
            // and the casts to FooterToolbarItem below rely on those positions and on each item
            // having the sub-items indexed; a mismatch throws during construction.
            PhotoEditor.ToolbarSettings.ToolbarItems[0].Icon = "ic_format_text.png";
            PhotoEditor.ToolbarSettings.ToolbarItems[1].Icon = "ic_brush.png";
            PhotoEditor.ToolbarSettings.ToolbarItems[2].Icon = "ic_shape.png";
            PhotoEditor.ToolbarSettings.ToolbarItems[3].Icon = "ic_reflect.png";
            ((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[0]).SubItems[0].Text = "+ Añadir";
            // ic_palette.png is set on these sub-items only on Android; other platforms keep the
            // editor's default icons for them.
            if (Device.RuntimePlatform == "Android") {
                ((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[0]).SubItems[1].Icon = "ic_palette.png";
                ((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[1]).SubItems[1].Icon = "ic_palette.png";
                ((FooterToolbarItem)((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[2]).SubItems[0]).SubItems[1].Icon = "ic_palette.png";
                ((FooterToolbarItem)((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[2]).SubItems[1]).SubItems[1].Icon = "ic_palette.png";
                ((FooterToolbarItem)((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[2]).SubItems[2]).SubItems[1].Icon = "ic_palette.png";
            }

            ((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[3]).SubItems[1].Icon = "ic_rotate.png";
            ((FooterToolbarItem)PhotoEditor.ToolbarSettings.ToolbarItems[3]).SubItems[2].Icon = "ic_reflect.png";

            // Appends a sticker item after the built-in items, with three category sub-menus.
            // Every leaf's Name starts with v_, which is how ToolbarItemSelected recognises a
            // sticker, and the same Name is passed on to build the sticker view.
            PhotoEditor.ToolbarSettings.ToolbarItems.Add(new FooterToolbarItem() {
                Icon = "ic_sticker.png",
                Text = "",
                SubItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>() {
                    new FooterToolbarItem() {
                        // Category entries have no Name, so ToolbarItemSelected ignores them. Each
                        // leaf's Icon is its Name with _ic inserted: v_sun uses v_ic_sun.png.
                        Icon = "v_ic_sun.png", Text = "General", SubItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>() {
                            new ToolbarItem() { Name = "v_cloud",       Icon = "v_ic_cloud.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_crown",       Icon = "v_ic_crown.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_diamond",     Icon = "v_ic_diamond.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_glasses",     Icon = "v_ic_glasses.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_hat",         Icon = "v_ic_hat.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_hearts",      Icon = "v_ic_hearts.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_moon",        Icon = "v_ic_moon.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_star",        Icon = "v_ic_star.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_strawberry",  Icon = "v_ic_strawberry.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_sun",         Icon = "v_ic_sun.png", IconHeight=42},
                        }
                    },
                    new FooterToolbarItem() {
                        Icon = "v_ic_acorn.png", Text = "Otoño", SubItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>() {
                            new ToolbarItem() { Name = "v_acorn",       Icon = "v_ic_acorn.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_branch",      Icon = "v_ic_branch.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_hedgehog",    Icon = "v_ic_hedgehog.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_leaf",        Icon = "v_ic_leaf.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_leaf2",       Icon = "v_ic_leaf2.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_leaves",      Icon = "v_ic_leaves.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_mushroom",    Icon = "v_ic_mushroom.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_mushrooms",   Icon = "v_ic_mushrooms.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_pumpkin",     Icon = "v_ic_pumpkin.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_umbrella",    Icon = "v_ic_umbrella.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_squirrel",     Icon = "v_ic_squirrel.png", IconHeight=42},
                        }
                    },
                    new FooterToolbarItem() {
                        Icon = "v_ic_hpumpkin.png", Text = "Halloween", SubItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>() {
                            new ToolbarItem() { Name = "v_hpumpkin",    Icon = "v_ic_hpumpkin.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_hpumpkin2",   Icon = "v_ic_hpumpkin2.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_spider",      Icon = "v_ic_spider.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_bat",         Icon = "v_ic_bat.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_witchhat",    Icon = "v_ic_witchhat.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_ghost",       Icon = "v_ic_ghost.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_ghost2",      Icon = "v_ic_ghost2.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_potion",      Icon = "v_ic_potion.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_couldron",    Icon = "v_ic_couldron.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_castle",      Icon = "v_ic_castle.png", IconHeight=42},
                            new ToolbarItem() { Name = "v_broom",       Icon = "v_ic_broom.png", IconHeight=42},
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Acts only on items whose Name starts with v_. A null item or Name, or any other name, is
        /// ignored here.
        /// </summary>
        private void ToolbarItemSelected(System.Object sender, ToolbarItemSelectedEventArgs e) {
            if (e.ToolbarItem != null && e.ToolbarItem.Name != null) {
                if (e.ToolbarItem.Name.StartsWith("v_")) {
                    // The ICustomViewResourceDependencyService implementation turns the name, for
                    // example v_hat, into a view, given this page. The view is added with default
                    // CustomViewSettings.
                    var activeItem = DependencyService.Get<ICustomViewResourceDependencyService>().GetCustomView(e.ToolbarItem.Name, this);
                    PhotoEditor.AddCustomView(activeItem, new CustomViewSettings());
                }
            }
        }

        /// <summary>
        /// Creates the shared page on the first call and reuses it afterwards, so the per-photo
        /// state is reset before the page is pushed again, without animation.
        /// </summary>
        public static async Task OpenPhoto(NotifyString filename) {
            if (page == null) {
                page = new PhotoEditorPage();
            }

            page.photo = filename;
            // Must be cleared on reuse; a true value left from the previous photo would make Ok
            // save an unedited image.
            page.edited = false;
            page.PhotoEditor.Source = ImageSource.FromFile(filename.Value);

            await Task.Yield();
            await App.Navigation.Navigation.PushAsync(page, false);
            await Task.Yield();
        }

        private void Undo_Clicked(object sender, EventArgs e) {
            PhotoEditor.Undo();
        }

        private void Redo_Clicked(object sender, EventArgs e) {
            PhotoEditor.Redo();
        }

        /// <summary>
        /// Both branches leave the page. Save raises ImageSaving, whose handler writes the file and
        /// pops. With no edit, the page is popped right away and the file is left untouched.
        /// </summary>
        private async void Ok_Clicked(object sender, EventArgs e) {
            if (edited) {
                PhotoEditor.Save();
            } else {
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Replaces the editor's own save with a write to the caller's file. Cancel is set before
        /// the first await because an async void handler returns control to the editor at that
        /// await, so the flag is already in place by then.
        /// </summary>
        private async void PhotoEditor_ImageSaving(System.Object sender, ImageSavingEventArgs args) {
            if (!args.Cancel) {
                args.Cancel = true;

                // The editor's stream is first copied to a new temporary JPEG, because the resize
                // step works from file paths.
                var tempfname = Media.GetNewFilename(".jpg", FolderTypeEnum.TEMP);
                using (var outputFileStream = new FileStream(tempfname, FileMode.Create)) {
                    await args.Stream.CopyToAsync(outputFileStream);
                }

                var resizedFilename = Media.GetNewFilename(".jpg", FolderTypeEnum.TEMP);
                // Writes a second temporary JPEG, passing MediaSettings.MAX_PHOTO_SIZE as both
                // size limits and MediaSettings.PHOTO_QUALITY.
                App.imagetool.ResizeImage(tempfname,
                                            resizedFilename,
                                            MediaSettings.MAX_PHOTO_SIZE,
                                            MediaSettings.MAX_PHOTO_SIZE,
                                            MediaSettings.PHOTO_QUALITY,
                                            false);

                // Overwrites the original photo in place, so the caller keeps the same path and
                // only the file contents change.
                File.Copy(resizedFilename, photo.Value, true);

                // Raised even though Value is unchanged, since only the contents of the file
                // behind it differ.
                photo.Notify();

                // No podemos usar los await en el iOS porque luego da error, sin embargo en
                // el android si es necesario usarlo para que todo funcione bien
                MainThread.BeginInvokeOnMainThread(async () => {
                    await Navigation.PopAsync();
                });
            }
            args.Cancel = true;
        }

        private void PhotoEditor_ImageSaved(System.Object sender, ImageSavedEventArgs args) {
        }

        /// <summary>
        /// Keeps the flag in step with the editor's latest report, and Ok_Clicked relies on it to
        /// choose between Save and a plain pop.
        /// </summary>
        private void PhotoEditor_ImageEdited(System.Object sender, ImageEditedEventArgs e) {
            edited = e.IsImageEdited;
        }
    }
}
