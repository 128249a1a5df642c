/*
 * Runs a video recording page. The record and stop commands flip IsRecording and refresh each
 * other's enabled state around calls to the video control. The control's OnRecorded event then
 * marks a clip as available, which enables the play and send commands. Sending passes the file and
 * the static OnVideoRecorded handler to the shared Media helper, then leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dortatro.Controls;
using Dortatro.Media;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortatro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoRecorderPage : ContentPage
    {
        private IImageResizer imagetool;
        /// <summary>
        /// Static, so the handler must be set before SendVideo runs; it is passed straight into
        /// CompressSendVideoAndClean.
        /// </summary>
        public static EventHandler<List<string>> OnVideoRecorded;

        public ICommand RecordVideoCommand { get; protected set; }
        public ICommand StopRecordingVideoCommand { get; protected set; }

        bool hasrecorder;
        public bool HasRecorder
        {
            get { return hasrecorder; }
            set
            {
                // The equality guard skips PropertyChanged when the value is unchanged.
                if (hasrecorder == value) { return; }

                hasrecorder = value;
                OnPropertyChanged("HasRecorder");
            }
        }

        bool isrecording;
        public bool IsRecording
        {
            get { return isrecording; }
            set
            {
                if (isrecording == value) { return; }

                isrecording = value;
                OnPropertyChanged("IsRecording");
            }
        }

        Command playVideoCommand;
        public Command PlayVideoCommand
        {
            get
            {
                // Created on first access. It can only run once HasRecorder is true, which happens
                // after OnRecorded fires.
                return playVideoCommand ?? (playVideoCommand = new Command(() => { imagetool.OpenFile(video.FileName); }, () => HasRecorder));
            }
        }

        Command sendVideoCommand;
        public Command SendVideoCommand
        {
            get
            {
                return sendVideoCommand ?? (sendVideoCommand = new Command(() => { SendVideo(); }, () => HasRecorder));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DeviceDisplay.KeepScreenOn = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops a recording still in progress so it does not keep running after the page is
            // left.
            if (IsRecording)
                video.Stop();

            imagetool.ResetOrientation();
            DeviceDisplay.KeepScreenOn = false;
        }

        public VideoRecorderPage()
        {
            imagetool = DependencyService.Get<IImageResizer>();

            InitializeComponent();

            RecordVideoCommand = new Command(() =>
            {
                // IsRecording is set before ChangeCanExecute so the refreshed predicates see the
                // new state: record turns off and stop turns on.
                IsRecording = true;
                ((Command)RecordVideoCommand).ChangeCanExecute();
                ((Command)StopRecordingVideoCommand).ChangeCanExecute();
                video.Record();
            }, () => !IsRecording);

            StopRecordingVideoCommand = new Command(() =>
            {
                IsRecording = false;
                ((Command)RecordVideoCommand).ChangeCanExecute();
                ((Command)StopRecordingVideoCommand).ChangeCanExecute();
                video.Stop();
            }, () => IsRecording);

            RecordBtn.Command = RecordVideoCommand;
            StopBtn.Command = StopRecordingVideoCommand;
            ViewBtn.Command = PlayVideoCommand;
            SendBtn.Command = SendVideoCommand;

            // Play and send stay disabled until this event sets HasRecorder.
            video.OnRecorded += Video_OnRecorded;
        }

        void Video_OnRecorded(object sender, EventArgs e)
        {
            HasRecorder = true;
            // Returns record and stop to their idle states however the recording ended.
            IsRecording = false;
            ((Command)RecordVideoCommand).ChangeCanExecute();
            ((Command)StopRecordingVideoCommand).ChangeCanExecute();
            PlayVideoCommand.ChangeCanExecute();
            SendVideoCommand.ChangeCanExecute();
        }

        async void SendVideo()
        {
            // Awaited, so the page stays open until compression and sending finish.
            await Media.Media.CompressSendVideoAndClean(video.FileName, OnVideoRecorded);

            // Passing false pops the page without animation.
            await Navigation.PopAsync(false);
        }
    }
}
