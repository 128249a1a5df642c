/*
 * View with no recording logic of its own: Record and Stop only invoke the RecordAction and
 * StopAction delegates and do nothing while those are null. RaiseRecorded fires OnRecorded for
 * subscribers.
 */
using System;
using Xamarin.Forms;

namespace Dortatro.Controls
{

    public class VideoRecorder : View
    {
        public delegate void RecordedEventHandler(object sender, EventArgs e);
        public event RecordedEventHandler OnRecorded;

        public virtual void RaiseRecorded(EventArgs e)
        {
            OnRecorded?.Invoke(this, e);
        }

        /// <summary>
        /// Takes its property name from the FileName expression, with an empty-string default and
        /// OneWay binding.
        /// </summary>
        public static readonly BindableProperty FileSourceProperty = BindableProperty.Create<VideoRecorder, string>(p => p.FileName, string.Empty, BindingMode.OneWay);
        public string FileName
        {
            get { return (string)GetValue(FileSourceProperty); }
            set { SetValue(FileSourceProperty, value); }
        }

        public Action RecordAction;
        public Action StopAction;

        public void Record()
        {
            RecordAction?.Invoke();
        }

        public void Stop()
        {
            StopAction?.Invoke();
        }
    }
}
