/*
 * Renders a VideoRecorder element as an Android VideoView and drives a MediaRecorder through the
 * element's RecordAction and StopAction. Setting the element fixes the output file, forces
 * landscape and creates the view. RecordAction then builds and starts a new recorder that previews
 * on the view's surface. A recorder info event or StopAction ends the recording through
 * Recorder_Info, which releases the recorder and raises the element's Recorded event.
 */
using System;
using Android.Media;
using Android.Views;
using Dortatro.Controls;
using Dortatro.Media;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.IO;
using Android.Widget;

[assembly: ExportRenderer(typeof(VideoRecorder), typeof(KidsBookTeacher.Droid.VideoRecorderRenderer))]

namespace KidsBookTeacher.Droid {
    /// <summary>
    /// Implements ISurfaceHolderCallback so the view's surface lifecycle calls back into this
    /// renderer.
    /// </summary>
    public class VideoRecorderRenderer : ViewRenderer<VideoRecorder, VideoView>, ISurfaceHolderCallback {
		private MediaRecorder recorder;
		private VideoView videoview;
		private ISurfaceHolder videoholder;
		public VideoRecorderRenderer(Android.Content.Context context) : base(context) {
        }

        public void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height) {
            
        }

        public void SurfaceDestroyed(ISurfaceHolder holder) {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<VideoRecorder> e) {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            // Every recording targets this same path in the temp folder.
            var path = Path.Combine(DependencyService.Get<IImageResizer>().getFolder(FolderTypeEnum.TEMP), "video.mp4");
            e.NewElement.FileName = path;
            ((Android.App.Activity)Context).RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
            // Does nothing before RecordAction has run or once the recording has ended, since
            // recorder is null then.
            e.NewElement.StopAction=new Action(()=> {
                recorder?.Stop();
				Recorder_Info(null,null);
            });

            // Uses videoview, which is assigned at the end of OnElementChanged, so this should run
            // only after that method has finished and the surface exists.
            e.NewElement.RecordAction=new Action(()=> {
                videoview.StopPlayback();
                recorder = new MediaRecorder();
                // MaxDuration is in milliseconds, so a VIDEO_LENGHT of 30 becomes 30000.
                recorder.SetMaxDuration(MediaSettings.VIDEO_LENGHT*1000);
                // MediaRecorder requires sources, then output format, then encoders, file and
                // size, all before Prepare and Start. Reordering these setters makes Android
                // throw.
                recorder.SetVideoSource(VideoSource.Camera);
                recorder.SetAudioSource(AudioSource.Mic);
                recorder.SetOutputFormat(OutputFormat.Mpeg4);
                recorder.SetVideoEncoder(VideoEncoder.H264);
                recorder.SetAudioEncoder(AudioEncoder.Aac);
                recorder.SetOutputFile(e.NewElement.FileName);
                recorder.SetPreviewDisplay(videoview.Holder.Surface);
                recorder.SetVideoSize(1280, 720);
                // Four times the configured bitrate; a VIDEO_BITRATE of 1000000 yields 4000000
                // bits per second.
                recorder.SetVideoEncodingBitRate(4*MediaSettings.VIDEO_BITRATE);
				recorder.Info += Recorder_Info;
                recorder.Prepare();
                recorder.Start();
            });

            videoview = new VideoView(Context);
            // After SetNativeControl, Control is this VideoView, so adding the callback routes its
            // surface events here.
            SetNativeControl(videoview);
            Control.Holder.AddCallback(this);
            Control.Layout(0, 200, 200, 200);
        }

        /// <summary>
        /// Handles every info event, not only the duration limit. The recorder is released and
        /// dropped, so a later call does nothing and RecordAction creates a new one for each
        /// recording.
        /// </summary>
        private void Recorder_Info(object sender, MediaRecorder.InfoEventArgs e) {
			if (recorder == null)
				return;
			videoview.StopPlayback();
			recorder.Release();
			recorder = null;
			Element.RaiseRecorded(EventArgs.Empty);
		}

        public void SurfaceCreated(ISurfaceHolder holder) {
            videoholder = holder;
        }
    }
}
