/*
 * Android helpers the shared app reaches through its IImageResizer dependency: scaling and
 * rotating photos to JPEG, making video thumbnails, transcoding videos, opening, sharing and
 * scanning files, picking files, battery settings and resolving storage folders. Files handed to
 * other apps go through a FileProvider URI built from the package name, with read permission
 * granted on the intent. Gallery picks return the task of a static completion source, which stays
 * pending until that source is completed. getFolder creates each folder on demand, and the audio
 * recorder also stores its file in the DOCUMENTS folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Widget;
using AndroidX.Core.Content;
using FFImageLoading.Transformations;
using Dortatro.Droid;
using Dortatro.Media;
using Dortatro.Utils;
using KidsBookTeacher.Model;
using Net.Ypresto.Androidtranscoder;
using Net.Ypresto.Androidtranscoder.Format;
using Plugin.CurrentActivity;
using Path = System.IO.Path;
using Size = System.Drawing.Size;

[assembly: Xamarin.Forms.Dependency(typeof(ImageResizer_Android))]
namespace Dortatro.Droid
{
	public class ImageResizer_Android : IImageResizer
	{
		public const string PHOTO_FOLDERNAME = "kidfyteacher2/photos";
		public const string THUMBS_FOLDERNAME = "thumbs";
		public const string DOCUMENT_FOLDERNAME = "kidfyteacher2/documents";
		public const string TEMP_FOLDERNAME = "temp";
		public const string APP_ID = "kidfyteacher.calmefen.com";
		public static int OPENGALLERYCODE = 100;
		public bool ResizeImage(string sourceFile, string targetFile, float maxWidth, float maxHeight, int quality, bool crop)
		{
			// Returns false without work when the target already exists or the source is missing,
			// so an existing output is never overwritten.
			if (!File.Exists(targetFile) && File.Exists(sourceFile))
			{
				using (var options = new BitmapFactory.Options { InJustDecodeBounds = false, InScaled = false })
				{
					// Decoded at full size with no density scaling, so width and height are the
					// file's real pixels.
					var bitmap = BitmapFactory.DecodeFile(sourceFile, options);

					if (bitmap != null)
					{
						try
						{
							if (crop)
							{
								// The cropped bitmap replaces the decoded one, so the size and
								// scale below are measured on it.
								bitmap = CropTransformation.ToCropped(bitmap, 1, 0, 0, 1, 1);
							}

							int orientation;
							using (var exif = new ExifInterface(sourceFile))
							{
								// Missing orientation data reads as normal, which applies no
								// rotation below.
								orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, ExifInterface.OrientationNormal);
							}

							var sourceImageSize = new Size((int)bitmap.GetBitmapInfo().Width, (int)bitmap.GetBitmapInfo().Height);
							// The smaller ratio keeps the aspect and fits both limits; for a
							// 4000x3000 photo and 1024x1024 limits it is min(0.256, 0.341) =
							// 0.256.
							var maxResizeFactor = Math.Min(maxWidth / sourceImageSize.Width, maxHeight / sourceImageSize.Height);

							var destDirectory = Path.GetDirectoryName(targetFile);
							if (!Directory.Exists(destDirectory))
								Directory.CreateDirectory(destDirectory);

							int width = sourceImageSize.Width;
							int height = sourceImageSize.Height;

							// Factors above 0.9 keep the original size, so images already near or
							// under the limits are neither shrunk slightly nor enlarged; the
							// 4000x3000 example drops to 1024x768.
							if (maxResizeFactor > 0.9)
							{
								width = sourceImageSize.Width;
								height = sourceImageSize.Height;
							}
							else
							{
								width = (int)(maxResizeFactor * sourceImageSize.Width);
								height = (int)(maxResizeFactor * sourceImageSize.Height);
							}

							using (var matrix = new Matrix())
							{

								if (width != sourceImageSize.Width)
									matrix.PostScale((float)width / (float)sourceImageSize.Width, (float)height / (float)sourceImageSize.Height);

								// Rotation is posted after the scale, so the matrix scales first
								// and then rotates; orientation values other than these three get
								// no rotation.
								switch (orientation)
								{
									case 6:
										matrix.PostRotate(90);
										break;
									case 3:
										matrix.PostRotate(180);
										break;
									case 8:
										matrix.PostRotate(-90);
										break;
								}

								// The whole source is drawn through the matrix with filtering, so
								// the new bitmap already has the scaled and rotated size.
								using (var newBitmap = Bitmap.CreateBitmap(bitmap, 0, 0, sourceImageSize.Width, sourceImageSize.Height, matrix, true))
								{
									using (var outputStream = File.Create(targetFile))
									{
										newBitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, outputStream);
									}

									if (newBitmap != null && !newBitmap.IsRecycled)
										newBitmap.Recycle();


									// Skips the source when CreateBitmap returned the same object,
									// which would otherwise be recycled twice.
									if (bitmap != null && bitmap != newBitmap && !bitmap.IsRecycled)
										bitmap.Recycle();
								}
							}
						}
						finally
						{
							bitmap.Dispose();
							bitmap = null;
						}


						// True once the JPEG is written; a decode failure is logged and falls
						// through to false.
						return true;
					}
					Log.Error("Image scaling failed: ", sourceFile);
				}
			}
			return false;
		}

		public void RateApp()
		{
			try
			{
				// Tries the store app first; when no activity handles that link, the web page is
				// opened instead, and a second failure is only logged.
				var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + APP_ID));
				Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
			}
			catch (ActivityNotFoundException e)
			{
				try
				{
					var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + APP_ID));
					Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
					System.Console.WriteLine("AppRater Android Exception 1: " + e.Message);
				}
				catch (ActivityNotFoundException f)
				{
					System.Console.WriteLine("AppRater Android Exception 2: " + f.Message);
				}
			}
		}

		public void OpenFile(string filename)
		{

			if (File.Exists(filename))
			{
				File.ReadAllBytes(filename);

				var storagePath = global::Android.OS.Environment.ExternalStorageState;
				String mimetype = "";
				switch (Path.GetExtension(filename).ToLower())
				{
					case ".doc":
					case ".docx":
						mimetype = "application/msword"; break;
					case ".pdf":
						mimetype = "application/pdf"; break;
					case ".xls":
					case ".xlsx":
						mimetype = "application/vnd.ms-excel"; break;
					case ".jpg":
					case ".jpeg":
					case ".png":
						mimetype = "image/jpeg"; break;
					case ".mp4":
						mimetype = "video/*"; break;
					case ".mp3":
						mimetype = "audio/*"; break;
					case ".html":
						mimetype = "text/html"; break;
					default:
						mimetype = "*/*"; break;
				}
				Java.IO.File file = new Java.IO.File(filename);
				file.SetReadable(true);

				// A content URI from the app's FileProvider lets another app read this file; the
				// intent flags grant that read access.
				var uri = global::AndroidX.Core.Content.FileProvider.GetUriForFile(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, global::Android.App.Application.Context.PackageName + ".fileprovider", file);

				Intent intent = new Intent(Intent.ActionView);
				intent.SetDataAndType(uri, mimetype);
				intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearWhenTaskReset);
				try
				{
					Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
				}
				catch (System.Exception ex)
				{
					// When no installed app can open the file, a short toast is shown instead of
					// the exception escaping.
					Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, "No hay aplicación que pueda visualizar este fichero", ToastLength.Short).Show();
				}
			}
		}

		public void ScanMediaFile(string filename)
		{
			Intent scanFileIntent = new Intent(Intent.ActionMediaScannerScanFile);
			// The scan broadcast uses a plain file URI so the system media scanner picks up the
			// file.
			global::Android.Net.Uri fileContentUri = global::Android.Net.Uri.FromFile(new Java.IO.File(filename));
			scanFileIntent.SetData(fileContentUri);
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.SendBroadcast(scanFileIntent);
		}

		public void Share(string filename)
		{
			Java.IO.File file = new Java.IO.File(filename);
			file.SetReadable(true);
			var uri = global::AndroidX.Core.Content.FileProvider.GetUriForFile(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, global::Android.App.Application.Context.PackageName + ".fileprovider", file);
			Intent intent = new Intent(Intent.ActionSend);
			if (Path.GetExtension(filename).ToLower() == ".mp4")
			{
				intent.SetType("video/mp4");
			}
			else
			{
				intent.SetType("image/jpeg");
			}
			intent.PutExtra(Intent.ExtraStream, uri);
			intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.ClearWhenTaskReset);

			Intent chooserIntent = Intent.CreateChooser(intent, "Compartir");

			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivityForResult(chooserIntent, 111);

		}

		public async Task<bool> SaveVideoThumnail(string sourceFile, string destfilename, int quality)
		{
			var tbitmap = await ThumbnailUtils.CreateVideoThumbnailAsync(sourceFile, ThumbnailKind.MiniKind);
			// Returns false when no thumbnail could be made from the video.
			if (tbitmap != null)
			{
				using (MemoryStream stream = new MemoryStream())
				{
					tbitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
					tbitmap.Recycle();
					if (stream != null)
					{
						// The JPEG is built in memory first; rewinding to 0 makes the save read it
						// from the start rather than from its end.
						stream.Position = 0;
						await StreamUtils.SaveStreamToFile(destfilename, stream);
						return true;
					}
				}
			}
			return false;

		}

		public async Task<bool> ConvertVideo(string inputFile, string ouputFile, Action<double> onProgress = null)
		{
			// Video is capped at MediaSettings.VIDEO_BITRATE and audio is re-encoded at 40000 bits
			// per second in two channels.
			await ConvertVideoAsync(new VideoMediaFormat(MediaSettings.VIDEO_BITRATE, 40000, 2), new Java.IO.File(inputFile), new Java.IO.File(ouputFile), onProgress);
			return true;
		}

		public Task ConvertVideoAsync(IMediaFormatStrategy strategy, Java.IO.File inputFile, Java.IO.File outputFile,
		   Action<double> progress = null)
		{
			// The transcoder reports through callbacks, and this completion source turns them into
			// one awaitable task: progress passes straight through, failure and cancel end the
			// task, and completion sets its result.
			var taskSource = new TaskCompletionSource<object>();

			try
			{
				MediaTranscoder.Instance.TranscodeVideo(inputFile.AbsolutePath,
					outputFile.AbsolutePath,
					strategy,
					new Xamarin.MP4Transcoder.TranscoderListener
					{
						TranscodeProgress = progress,
						TranscodeFailed = e => taskSource.TrySetException(e),
						TranscodeCanceled = () => taskSource.TrySetCanceled(),
						TranscodeCompleted = () => taskSource.SetResult(null)
					});
			}
			catch (Java.Lang.Exception ex)
			{
				//Video is under the strategy requirements
				if (ex.Message == "MediaFormatStrategy returned pass-through for both video and audio. No transcoding is necessary.")
				{
					// When the strategy leaves both tracks unchanged the library refuses to
					// transcode, so the input is copied to the output instead, replacing any
					// existing output and reporting progress 0.30 and then 1.
					return Task.Run(() =>
					{
						if (System.IO.File.Exists(outputFile.AbsolutePath))
							System.IO.File.Delete(outputFile.AbsolutePath);

						progress?.Invoke(0.30);
						System.IO.File.Copy(inputFile.AbsolutePath, outputFile.AbsolutePath);
						progress?.Invoke(1);

					});
				}


				// Any other Java exception faults the returned task instead of being thrown to the
				// caller.
				taskSource.TrySetException(ex);
			}

			return taskSource.Task;
		}

		public long GetVideoDuration(string filename)
		{
			MediaMetadataRetriever readMetaData = new MediaMetadataRetriever();
			readMetaData.SetDataSource(filename);
			// The metadata duration is in milliseconds; integer division gives whole seconds, so
			// 12500 becomes 12.
			var duration = Java.Lang.Long.ParseLong(readMetaData.ExtractMetadata(MetadataKey.Duration)) / 1000;
			readMetaData.Release();
			return duration;
		}

		public bool IsBatteryOptimized()
		{
			// Battery optimization exemptions exist from API level 23; earlier versions report not
			// optimized and open nothing.
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				var packageName = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.PackageName;
				var pm = (PowerManager)Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.GetSystemService(Context.PowerService);
				return !pm.IsIgnoringBatteryOptimizations(packageName);
			}
			return false;
		}
		public void OpenPowerSettings()
		{
			if ((int)Build.VERSION.SdkInt >= 23)
			{
				Intent intent = new Intent();
				intent.SetAction(global::Android.Provider.Settings.ActionIgnoreBatteryOptimizationSettings);
				Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
			}
		}

		public System.IO.Stream GetStreamFromURI(string URI)
		{
			return Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.ContentResolver.OpenInputStream(global::Android.Net.Uri.Parse(URI));
		}

		public static TaskCompletionSource<List<PickedFileData>> PickImageTaskCompletionSource { get; set; }

		public void ResetOrientation()
		{
			Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.RequestedOrientation = ScreenOrientation.Unspecified;
		}

		public Task<List<PickedFileData>> OpenPhotoGallery()
		{
			return OpenGallery("image/*", true);
		}

		public Task<List<PickedFileData>> OpenPDFGallery()
		{
			return OpenGallery("application/pdf", false);
		}


		/// <summary>
		/// Each call starts a system chooser for the given MIME type and replaces the static
		/// completion source, so only the latest pick can be completed through it; if starting
		/// fails, a toast is shown and null is returned instead of a task.
		/// </summary>
		public Task<List<PickedFileData>> OpenGallery(string mimetype, bool multiselect)
		{
			try
			{
				var intent = new Intent();
				intent.SetType(mimetype);
				String[] mimetypes = { mimetype };
				intent.PutExtra(Intent.ExtraMimeTypes, mimetypes);
				intent.AddCategory(Intent.CategoryOpenable);
				if (multiselect)
				{
					intent.PutExtra(Intent.ExtraAllowMultiple, true);
				}
				intent.SetAction(Intent.ActionGetContent);
				Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivityForResult(

					Android.Content.Intent.CreateChooser(intent, "Seleccionar"), OPENGALLERYCODE);

				PickImageTaskCompletionSource = new TaskCompletionSource<List<PickedFileData>>();

				return PickImageTaskCompletionSource.Task;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				Toast.MakeText(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, "Error. Vuelvalo a intentar", ToastLength.Long).Show();
			}
			return null;
		}

		public void CloseApp()
		{
			global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
		}

		public String getFolder(FolderTypeEnum foldertype)
		{
			string path;
			// TEMP and THUMBNAIL stay under the app's own documents folder; DOCUMENTS and photos
			// go to external storage, or to the public Pictures folder when it is not mounted,
			// unless the current school hides photos.
			if (foldertype == FolderTypeEnum.TEMP)
			{
				path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), TEMP_FOLDERNAME);
			}
			else if (foldertype == FolderTypeEnum.DOCUMENTS)
			{
				string exposedDirectory;

				if (global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
				{
					exposedDirectory = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
				}
				else
				{
					exposedDirectory = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures).AbsolutePath;
				}

				String subfolder = foldertype == FolderTypeEnum.THUMBNAIL ? THUMBS_FOLDERNAME : (foldertype == FolderTypeEnum.DOCUMENTS ? DOCUMENT_FOLDERNAME : PHOTO_FOLDERNAME);


				path = System.IO.Path.Combine(exposedDirectory, subfolder);
			}
			else if (foldertype == FolderTypeEnum.THUMBNAIL)
			{
				path = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), THUMBS_FOLDERNAME);
			}
			else
			{
				string exposedDirectory;
				// Schools with HIDE_PHOTOS_IN_GALERRY keep photos in the app's documents folder,
				// out of shared storage.
				if (KidsBookTeacher.App.CurrentSchool.Settings.HasFlag(SettingsEnum.HIDE_PHOTOS_IN_GALERRY))
				{
					exposedDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
				}
				else if (global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted)
				{
					exposedDirectory = global::Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
				}
				else
				{
					exposedDirectory = global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures).AbsolutePath;
				}

				String subfolder = PHOTO_FOLDERNAME;
				path = System.IO.Path.Combine(exposedDirectory, subfolder);
			}

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			// An empty .nomedia file in thumbnail and temp folders tells the Android media scanner
			// to skip them, so those images are not indexed as media.
			if (foldertype == FolderTypeEnum.THUMBNAIL || foldertype == FolderTypeEnum.TEMP)
			{
				if (!File.Exists(System.IO.Path.Combine(path, ".nomedia")))
				{
					using (FileStream fs = System.IO.File.Create(System.IO.Path.Combine(path, ".nomedia")))
					{
						fs.Close();
					}
				}
			}

			return path;
		}
	}
}
