using System;
using System.Runtime;
using Android.Content;
using Android.Media;
using AndroidX.Core.Content;
using Java.IO;
using Dortatro.Media;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Console = System.Console;

[assembly: Dependency(typeof(Dortatro.Droid.AudioService_Android))]
namespace Dortatro.Droid
{
    /// <summary>
    /// Records to a single fixed file, so each recording overwrites the previous one.
    /// </summary>
    public class AudioService_Android: IAudioService
    {
        private MediaRecorder recorder;
        private MediaPlayer player;
        private string filename;

        public event EventHandler Recorded;
        public event EventHandler FinishedPlaying;

        public string Filename()
        {
            return filename;
        }

        public AudioService_Android()
        {
            var folderservice = DependencyService.Get<IImageResizer>(DependencyFetchTarget.GlobalInstance);
            filename = System.IO.Path.Combine(folderservice.getFolder(FolderTypeEnum.DOCUMENTS), "record.mp3");
        }

        public void RecordAudio(int maxduration)
        {
            recorder = new MediaRecorder();
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.Mpeg4);
            // HE-AAC in an MPEG-4 container, mono at 44.1 kHz and 40 kbps. The file name says mp3,
            // but the content is AAC.
            recorder.SetAudioEncoder(AudioEncoder.HeAac);
            recorder.SetAudioSamplingRate(44100);
            recorder.SetAudioEncodingBitRate(40000);
            recorder.SetAudioChannels(1);
            // maxduration is in seconds. The recorder takes milliseconds, so 60 becomes 60000.
            recorder.SetMaxDuration(maxduration * 1000);
            recorder.SetOutputFile(filename);
            recorder.Info += Recorder_Info;
            recorder.Prepare();
            recorder.Start();
        }

        public void StopRecording()
        {
            recorder.Stop();
            // A stop by hand ends the recording as the length limit does; the page hears it after
            // its own Stop handling, as it hears the recorder's info event.
            Device.BeginInvokeOnMainThread(() => Recorder_Info(null, null));
        }

        /// <summary>
        /// Any info event, including reaching the max duration, releases the recorder and raises
        /// Recorded.
        /// </summary>
        void Recorder_Info(object sender, MediaRecorder.InfoEventArgs e)
        {
            recorder.Release();
            recorder.Info -= Recorder_Info;
            Recorded?.Invoke(this, null);
        }

        public void PlayAudio(string filename)
        {
            var audioTemp = new File(filename);
            audioTemp.SetReadable(true);
            var uri = FileProvider.GetUriForFile(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, global::Android.App.Application.Context.PackageName + ".fileprovider", audioTemp);
            // The previous player is released first, so it stops and no two play at once.
            player?.Release();
            // MediaPlayer.Create prepares synchronously, and the result is null if the URI cannot
            // be played; then nothing plays.
            player = MediaPlayer.Create(global::Android.App.Application.Context, uri);
            if (player == null)
                return;
            player.Completion += Player_Completion;
            player.Start();
        }

        public void StopPlaying()
        {
            player?.Stop();
        }

        void Player_Completion(object sender, EventArgs e)
        {
            player.Completion -= Player_Completion;
            FinishedPlaying?.Invoke(this, null);
        }
    }
}
