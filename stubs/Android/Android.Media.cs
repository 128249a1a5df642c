// Stand-in for Android.Media. The microphone, camera and speaker are devices: the recorder asks
// the person at the launcher for the recorded clip (a path) and copies it to the output file; the
// player logs what plays and ends when the clip would. What can be read from files is real:
// durations and track formats come from the MP4 boxes, EXIF orientation from SkiaSharp. There is
// no video decoder, so a video thumbnail is a blank frame of the video's shape.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Phone;
using SkiaSharp;

// The transcoder stand-in reads the input's track formats with Mp4Info.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Xamarin.MP4Transcoder")]

namespace Android.Media
{
    public enum AudioSource
    {
        Mic = 1
    }

    public enum VideoSource
    {
        Camera = 1
    }

    public enum OutputFormat
    {
        Mpeg4 = 2
    }

    public enum AudioEncoder
    {
        Aac = 3,
        HeAac = 4
    }

    public enum VideoEncoder
    {
        H264 = 2
    }

    public class MediaRecorder : Java.Lang.Object
    {
        AudioSource? audioSource;
        VideoSource? videoSource;
        OutputFormat? outputFormat;
        AudioEncoder? audioEncoder;
        VideoEncoder? videoEncoder;
        int samplingRate, audioBitRate, audioChannels, videoBitRate, videoWidth, videoHeight;
        int maxDurationMs;
        string outputFile;
        Surface preview;
        bool prepared, recording;
        int session;
        Dialog dialog;
        string clip;

        /// <summary>
        /// Carries no What or Extra code, unlike the Android event, so a handler cannot tell which
        /// info occurred; this stub raises it only on reaching the maximum duration.
        /// </summary>
        public class InfoEventArgs : EventArgs
        {
            internal InfoEventArgs()
            {
            }
        }

        /// <summary>Raised on the main thread when the maximum duration is reached.</summary>
        public event EventHandler<InfoEventArgs> Info;

        public void SetAudioSource(AudioSource source) => audioSource = source;

        public void SetVideoSource(VideoSource source) => videoSource = source;

        public void SetOutputFormat(OutputFormat format) => outputFormat = format;

        public void SetAudioEncoder(AudioEncoder encoder) => audioEncoder = encoder;

        public void SetVideoEncoder(VideoEncoder encoder) => videoEncoder = encoder;

        public void SetAudioSamplingRate(int samplingRate) => this.samplingRate = samplingRate;

        public void SetAudioEncodingBitRate(int bitRate) => audioBitRate = bitRate;

        public void SetAudioChannels(int numChannels) => audioChannels = numChannels;

        public void SetVideoEncodingBitRate(int bitRate) => videoBitRate = bitRate;

        public void SetVideoSize(int width, int height)
        {
            videoWidth = width;
            videoHeight = height;
        }

        /// <summary>
        /// The surface is stored but nothing is ever drawn on it, whereas Android shows the camera
        /// preview there.
        /// </summary>
        public void SetPreviewDisplay(Surface sv) => preview = sv;

        public void SetMaxDuration(int maxDurationMs) => this.maxDurationMs = maxDurationMs;

        public void SetOutputFile(string path) => outputFile = path;

        public void Prepare()
        {
            // This is a plain Java.Lang.Exception whose message names IllegalStateException, not
            // an exception of that type.
            if (outputFile == null || outputFormat == null || (audioSource == null && videoSource == null))
                throw new Java.Lang.Exception("IllegalStateException: set the sources, the output format and the output file before Prepare");
            prepared = true;
        }

        /// <summary>Starts recording: the person is asked for the clip the microphone or camera records.</summary>
        public void Start()
        {
            if (!prepared || recording)
                throw new Java.Lang.Exception("IllegalStateException: Start needs a prepared recorder that is not recording");
            recording = true;
            clip = null;
            var current = ++session;
            var video = videoSource != null;
            // Nothing is captured or encoded. The encoder, size, rate and channel settings only
            // appear in this prompt, and the output becomes a byte copy of the file the person
            // names, whatever its format.
            dialog = Dialogs.Show(new Dialog
            {
                Kind = "file",
                Title = video ? "Cámara" : "Micrófono",
                Message = "Grabando " + Describe() + ": indique el fichero con la grabación",
                OnText = text => { if (current == session) clip = ClipFrom(text); },
                OnCancel = () => { if (current == session) clip = null; },
            });
            if (maxDurationMs > 0)
                MainLoop.PostDelayed(() =>
                {
                    if (current != session || !recording)
                        return;
                    Finish();
                    Info?.Invoke(this, new InfoEventArgs());
                }, TimeSpan.FromMilliseconds(maxDurationMs));
        }

        /// <summary>Ends the recording: the answered clip becomes the output file.</summary>
        public void Stop()
        {
            // Stop without recording is ignored, and a recording with no answered clip only logs,
            // whereas Android throws IllegalStateException before Start and a RuntimeException
            // when no data was recorded.
            if (recording)
                Finish();
        }

        public void Release()
        {
            recording = false;
            prepared = false;
            session++;
            dialog?.Close();
        }

        void Finish()
        {
            recording = false;
            session++;
            dialog?.Close();
            if (clip == null)
            {
                Screen.Log("[grabación] no se grabó nada");
                return;
            }
            var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(outputFile));
            Directory.CreateDirectory(folder);
            File.Copy(clip, outputFile, true);
            Screen.Log("[grabación] " + outputFile);
        }

        string Describe()
        {
            var parts = new List<string>();
            if (videoSource != null)
                parts.Add("vídeo " + videoEncoder + " " + videoWidth + "x" + videoHeight + " " + videoBitRate + " bps");
            if (audioSource != null)
                parts.Add("audio " + audioEncoder
                    + (samplingRate > 0 ? " " + samplingRate + " Hz" : "")
                    + (audioChannels > 0 ? " " + audioChannels + " canal(es)" : "")
                    + (audioBitRate > 0 ? " " + audioBitRate + " bps" : ""));
            var limit = maxDurationMs > 0 ? " (máx. " + maxDurationMs / 1000 + " s)" : "";
            return string.Join(" + ", parts) + " " + outputFormat + limit;
        }

        static string ClipFrom(string text)
        {
            text = (text ?? "").Trim();
            if (File.Exists(text))
                return text;
            var first = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (first.Length > 0 && File.Exists(first[0]))
                return first[0];
            Screen.Log("[archivo] no existe: " + text);
            return null;
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        readonly string path;
        int playing;

        MediaPlayer(string path)
        {
            this.path = path;
        }

        /// <summary>Raised on the main thread when the clip has played to its end.</summary>
        public event EventHandler Completion;

        /// <summary>Null when the URI names no playable file, as on Android.</summary>
        public static MediaPlayer Create(Context context, Android.Net.Uri uri)
        {
            var path = ContentResolver.FileOf(uri);
            return path != null && File.Exists(path) ? new MediaPlayer(path) : null;
        }

        /// <summary>Plays for the clip's duration (read from its MP4 header; one second if unknown).</summary>
        public void Start()
        {
            var durationMs = Mp4Info.Read(path)?.DurationMs ?? 0;
            if (durationMs <= 0)
                durationMs = 1000;
            var current = ++playing;
            Screen.Log("[reproduciendo] " + System.IO.Path.GetFileName(path) + " (" + durationMs / 1000.0 + " s)");
            MainLoop.PostDelayed(() =>
            {
                if (current == playing)
                    Completion?.Invoke(this, EventArgs.Empty);
            }, TimeSpan.FromMilliseconds(durationMs));
        }

        /// <summary>
        /// A later Start replays the clip without any Prepare, whereas Android rejects Start in the
        /// stopped state with IllegalStateException.
        /// </summary>
        public void Stop()
        {
            playing++;
            Screen.Log("[reproducción detenida] " + System.IO.Path.GetFileName(path));
        }

        /// <summary>Frees the player: a clip still playing stops and never completes.</summary>
        public void Release() => playing++;
    }

    public enum MetadataKey
    {
        Duration = 9
    }

    public class MediaMetadataRetriever : Java.Lang.Object
    {
        Mp4Info info;

        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new Java.Lang.IllegalArgumentException("No such file: " + path);
            info = Mp4Info.Read(path);
        }

        /// <summary>The value as text; null when the file does not carry it.</summary>
        public string ExtractMetadata(MetadataKey keyCode)
        {
            // Only MP4 movies yield a duration. Other formats Android reads, such as MP3 or WAV,
            // give null here, and so does every key but Duration.
            if (keyCode == MetadataKey.Duration && info != null && info.DurationMs >= 0)
                return info.DurationMs.ToString();
            return null;
        }

        public void Release() => info = null;
    }

    public enum ThumbnailKind
    {
        MiniKind = 1
    }

    public static class ThumbnailUtils
    {
        /// <summary>
        /// A blank (black) frame of the video's shape, at most 512 pixels wide or high; null when
        /// the file has no video track.
        /// </summary>
        public static Task<Bitmap> CreateVideoThumbnailAsync(string filePath, ThumbnailKind kind)
        {
            return Task.Run(() =>
            {
                var info = Mp4Info.Read(filePath);
                if (info == null || info.VideoMime == null)
                    return null;
                int width = info.VideoWidth > 0 ? info.VideoWidth : 512;
                int height = info.VideoHeight > 0 ? info.VideoHeight : 384;
                var scale = Math.Min(1.0, 512.0 / Math.Max(width, height));
                var pixels = new SKBitmap(Math.Max(1, (int)(width * scale)), Math.Max(1, (int)(height * scale)));
                pixels.Erase(SKColors.Black);
                return new Bitmap(pixels);
            });
        }
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationNormal = 1;

        readonly int? orientation;

        public ExifInterface(string filename)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("No such file: " + filename, filename);
            using (var codec = SKCodec.Create(filename))
                orientation = codec == null ? (int?)null : (int)codec.EncodedOrigin;
        }

        /// <summary>
        /// Only the orientation tag is read, from SkiaSharp's encoded origin, whose numbering
        /// follows EXIF. Any other tag returns defaultValue even when the file holds it, unlike
        /// Android.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue) =>
            tag == TagOrientation && orientation.HasValue ? orientation.Value : defaultValue;
    }

    public enum MediaCodecProfileType
    {
        Aacobjectlc = 2
    }

    public enum MediaCodecCapabilities
    {
        Formatsurface = 0x7F000789
    }

    /// <summary>The format of a media track: a map of keys to values.</summary>
    public sealed class MediaFormat : Java.Lang.Object
    {
        public const string KeySampleRate = "sample-rate";
        public const string KeyAacProfile = "aac-profile";
        public const string KeyBitRate = "bitrate";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyFrameRate = "frame-rate";
        public const string KeyIFrameInterval = "i-frame-interval";
        public const string KeyColorFormat = "color-format";
        internal const string KeyMime = "mime";
        internal const string KeyChannelCount = "channel-count";

        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        MediaFormat(string mime)
        {
            values[KeyMime] = mime;
        }

        public static MediaFormat CreateAudioFormat(string mime, int sampleRate, int channelCount)
        {
            var format = new MediaFormat(mime);
            format.SetInteger(KeySampleRate, sampleRate);
            format.SetInteger(KeyChannelCount, channelCount);
            return format;
        }

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var format = new MediaFormat(mime);
            format.SetInteger(KeyWidth, width);
            format.SetInteger(KeyHeight, height);
            return format;
        }

        public int GetInteger(string name)
        {
            // A present value that is not an int gets this same message, whereas Android throws
            // ClassCastException for a wrong type; both cases arrive as a plain
            // Java.Lang.Exception.
            if (!values.TryGetValue(name, out var value) || !(value is int number))
                throw new Java.Lang.Exception("NullPointerException: the format has no integer " + name);
            return number;
        }

        public void SetInteger(string name, int value) => values[name] = value;
    }

    /// <summary>
    /// What an MP4 (ISO base media) file's boxes say: the movie duration (mvhd) and the first
    /// video and audio tracks' sample entries (stsd). Null when the file is not an MP4 movie.
    /// </summary>
    internal sealed class Mp4Info
    {
        public long DurationMs { get; private set; } = -1;
        public string VideoMime { get; private set; }
        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }
        public string AudioMime { get; private set; }
        public int AudioSampleRate { get; private set; }
        public int AudioChannels { get; private set; }

        public static Mp4Info Read(string path)
        {
            if (path == null || !File.Exists(path))
                return null;
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    foreach (var box in Boxes(stream, 0, stream.Length))
                        if (box.Type == "moov")
                        {
                            var info = new Mp4Info();
                            info.ReadMovie(stream, box);
                            return info.DurationMs >= 0 ? info : null;
                        }
                }
            }
            catch (IOException)
            {
            }
            return null;
        }

        void ReadMovie(Stream s, Box moov)
        {
            foreach (var box in Boxes(s, moov.Start, moov.End))
            {
                if (box.Type == "mvhd")
                {
                    var data = Bytes(s, box.Start, (int)Math.Min(box.End - box.Start, 32));
                    bool v1 = data[0] == 1;
                    long timescale = v1 ? U32(data, 20) : U32(data, 12);
                    long duration = v1 ? (long)U64(data, 24) : U32(data, 16);
                    if (timescale > 0)
                        DurationMs = duration * 1000 / timescale;
                }
                else if (box.Type == "trak")
                {
                    ReadTrack(s, box);
                }
            }
        }

        void ReadTrack(Stream s, Box trak)
        {
            var mdia = Find(s, trak, "mdia");
            if (mdia == null)
                return;
            var hdlr = Find(s, mdia.Value, "hdlr");
            var stsd = Find(s, Find(s, Find(s, mdia.Value, "minf"), "stbl"), "stsd");
            if (hdlr == null || stsd == null)
                return;
            var handler = Encoding.ASCII.GetString(Bytes(s, hdlr.Value.Start + 8, 4));
            // stsd: version and flags, entry count, then the first sample entry (size, format).
            var entry = Bytes(s, stsd.Value.Start + 8, (int)Math.Min(stsd.Value.End - stsd.Value.Start - 8, 40));
            if (entry.Length < 36)
                return;
            var fourcc = Encoding.ASCII.GetString(entry, 4, 4);
            var fields = 8;
            if (handler == "vide" && VideoMime == null)
            {
                VideoMime = fourcc == "avc1" || fourcc == "avc3" ? "video/avc"
                    : fourcc == "hvc1" || fourcc == "hev1" ? "video/hevc" : "video/" + fourcc;
                VideoWidth = (entry[fields + 24] << 8) | entry[fields + 25];
                VideoHeight = (entry[fields + 26] << 8) | entry[fields + 27];
            }
            else if (handler == "soun" && AudioMime == null)
            {
                AudioMime = fourcc == "mp4a" ? "audio/mp4a-latm" : "audio/" + fourcc;
                AudioChannels = (entry[fields + 16] << 8) | entry[fields + 17];
                AudioSampleRate = (int)(U32(entry, fields + 24) >> 16);
            }
        }

        struct Box
        {
            public string Type;
            public long Start;
            public long End;
        }

        static Box? Find(Stream s, Box? parent, string type)
        {
            if (parent == null)
                return null;
            foreach (var box in Boxes(s, parent.Value.Start, parent.Value.End))
                if (box.Type == type)
                    return box;
            return null;
        }

        static IEnumerable<Box> Boxes(Stream s, long from, long to)
        {
            long position = from;
            while (position + 8 <= to)
            {
                var header = Bytes(s, position, 16);
                if (header.Length < 8)
                    yield break;
                long size = U32(header, 0);
                int headerSize = 8;
                if (size == 1 && header.Length == 16)
                {
                    size = (long)U64(header, 8);
                    headerSize = 16;
                }
                else if (size == 0)
                {
                    size = to - position;
                }
                if (size < headerSize || position + size > to)
                    yield break;
                yield return new Box
                {
                    Type = Encoding.ASCII.GetString(header, 4, 4),
                    Start = position + headerSize,
                    End = position + size,
                };
                position += size;
            }
        }

        static byte[] Bytes(Stream s, long at, int count)
        {
            s.Position = at;
            var buffer = new byte[Math.Max(0, Math.Min(count, s.Length - at))];
            int read = 0;
            while (read < buffer.Length)
            {
                int n = s.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    break;
                read += n;
            }
            return buffer;
        }

        static uint U32(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);

        static ulong U64(byte[] b, int i) => (ulong)U32(b, i) << 32 | U32(b, i + 4);
    }
}
