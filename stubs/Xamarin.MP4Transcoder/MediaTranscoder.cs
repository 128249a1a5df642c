// Stand-in for Xamarin.MP4Transcoder (ypresto's android-transcoder): there is no codec, so the
// transcoder asks the strategy for the output formats of the input's real tracks and then copies
// the input to the output on a background thread, reporting progress and completion through the
// listener on the phone's main thread.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Media;
using Net.Ypresto.Androidtranscoder.Format;
using Phone;
using Xamarin.MP4Transcoder;

namespace Net.Ypresto.Androidtranscoder.Format
{
    public interface IMediaFormatStrategy
    {
        MediaFormat CreateVideoOutputFormat(MediaFormat inputFormat);

        MediaFormat CreateAudioOutputFormat(MediaFormat inputFormat);
    }
}

namespace Net.Ypresto.Androidtranscoder
{
    public sealed class MediaTranscoder
    {
        MediaTranscoder()
        {
        }

        public static MediaTranscoder Instance { get; } = new MediaTranscoder();

        public void TranscodeVideo(string inPath, string outPath, IMediaFormatStrategy outFormatStrategy, TranscoderListener listener)
        {
            var info = Mp4Info.Read(inPath);
            if (info != null)
            {
                var video = info.VideoMime == null ? null
                    : outFormatStrategy.CreateVideoOutputFormat(MediaFormat.CreateVideoFormat(info.VideoMime, info.VideoWidth, info.VideoHeight));
                var audio = info.AudioMime == null ? null
                    : outFormatStrategy.CreateAudioOutputFormat(MediaFormat.CreateAudioFormat(info.AudioMime, info.AudioSampleRate, info.AudioChannels));
                // Thrown here to the caller. In the library this check runs on its worker thread,
                // and the failure reaches the listener's failure callback instead.
                if (video == null && audio == null)
                    throw new Java.Lang.Exception("MediaFormatStrategy returned pass-through for both video and audio. No transcoding is necessary.");
            }
            Task.Run(() =>
            {
                try
                {
                    if (info == null)
                        throw new Java.Lang.Exception("Not an MP4 video: " + inPath);
                    // Copies the bytes unchanged, so the output keeps the input's size and codecs
                    // whatever formats the strategy chose.
                    Copy(inPath, outPath, listener);
                    MainLoop.Post(() => listener.TranscodeCompleted?.Invoke());
                }
                catch (Exception e)
                {
                    var failure = e as Java.Lang.Exception ?? new Java.Lang.Exception(e.Message);
                    MainLoop.Post(() => listener.TranscodeFailed?.Invoke(failure));
                }
            });
        }

        static void Copy(string inPath, string outPath, TranscoderListener listener)
        {
            using (var input = File.OpenRead(inPath))
            using (var output = File.Create(outPath))
            {
                var buffer = new byte[1 << 20];
                long done = 0;
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    done += read;
                    var progress = (double)done / input.Length;
                    MainLoop.Post(() => listener.TranscodeProgress?.Invoke(progress));
                }
            }
        }
    }
}

namespace Xamarin.MP4Transcoder
{
    public class TranscoderListener
    {
        public Action<double> TranscodeProgress { get; set; }

        public Action<Java.Lang.Exception> TranscodeFailed { get; set; }

        public Action TranscodeCanceled { get; set; }

        public Action TranscodeCompleted { get; set; }
    }
}
