/*
 * Supplies the output formats the transcoder asks for when converting a video: H.264 video at a
 * fixed small frame size and the chosen bitrate, and AAC audio at the chosen bitrate and channel
 * count. Both formats are built from the input track's format; audio keeps the input sample rate,
 * and video width and height follow whether the input is landscape or portrait.
 */
using System;
using Android.Media;
using Java.Interop;
using Net.Ypresto.Androidtranscoder.Format;

namespace Dortatro.Droid
{
	internal class VideoMediaFormat: Java.Lang.Object, IMediaFormatStrategy
	{

        /// <summary>
        /// A value of -1 for either audio setting makes CreateAudioOutputFormat return null, which
        /// keeps the audio as it is.
        /// </summary>
        public static int AUDIO_BITRATE_AS_IS = -1;
        public static int AUDIO_CHANNELS_AS_IS = -1;
        private static String TAG = "640x360FormatStrategy";

        // User can specify target(max) video bitrate and audio bitrate

        private static int DEFAULT_VIDEO_BITRATE = 800 * 1000;
        private int mVideoBitrate;
        private int mAudioBitrate;
        private int mAudioChannels;

        public VideoMediaFormat()
        {
            mVideoBitrate = DEFAULT_VIDEO_BITRATE;
            mAudioBitrate = AUDIO_BITRATE_AS_IS;
            mAudioChannels = AUDIO_CHANNELS_AS_IS;
        }

        public VideoMediaFormat(int videoBitrate)
        {
            mVideoBitrate = videoBitrate;
            mAudioBitrate = AUDIO_BITRATE_AS_IS;
            mAudioChannels = AUDIO_CHANNELS_AS_IS;
        }

        public VideoMediaFormat(int videoBitrate, int audioBitrate, int audioChannels)
        {
            mVideoBitrate = videoBitrate;
            mAudioBitrate = audioBitrate;
            mAudioChannels = audioChannels;
        }

        public MediaFormat CreateAudioOutputFormat(MediaFormat inputFormat)
        {
            if (mAudioBitrate == AUDIO_BITRATE_AS_IS || mAudioChannels == AUDIO_CHANNELS_AS_IS) return null;

            // The input sample rate is reused; only codec, channels, profile and bitrate change.
            MediaFormat format = MediaFormat.CreateAudioFormat("audio/mp4a-latm", inputFormat.GetInteger(MediaFormat.KeySampleRate), mAudioChannels);
            format.SetInteger(MediaFormat.KeyAacProfile, (int)MediaCodecProfileType.Aacobjectlc);
            format.SetInteger(MediaFormat.KeyBitRate, mAudioBitrate);

            return format;
        }

        // Dimensions are inverted for both portrait video capture and portrait video playback(because MP4 does not really have rotation flags).
        public MediaFormat CreateVideoOutputFormat(MediaFormat inputFormat)
        {
            int width = inputFormat.GetInteger(MediaFormat.KeyWidth);
            int height = inputFormat.GetInteger(MediaFormat.KeyHeight);
            int shortLength, longLength;
            // For example, a 1920x1080 input becomes 532x300 and a 1080x1920 input becomes
            // 300x532; a square input counts as landscape.
            if (width >= height)
            {
                longLength = 532;
                shortLength = 300;
            }
            else
            {
                longLength = 300;
                shortLength = 532;
            }

            MediaFormat format = MediaFormat.CreateVideoFormat("video/avc", longLength, shortLength);
            format.SetInteger(MediaFormat.KeyBitRate, mVideoBitrate);
            format.SetInteger(MediaFormat.KeyFrameRate, 30);
            // One key frame per second of video.
            format.SetInteger(MediaFormat.KeyIFrameInterval, 1);
            // MediaSettings.VIDEO_LENGHT is multiplied by one million to give microseconds for the
            // durationUs key, so the setting is read as seconds.
            format.SetInteger("durationUs", Media.MediaSettings.VIDEO_LENGHT* 1000000);
            format.SetInteger(MediaFormat.KeyColorFormat, (int)MediaCodecCapabilities.Formatsurface);
            
            
            return format;
        }
    }
}
