/*
 * Drives audio recording and playback through an IAudioService from DependencyService, switching
 * the Record, Play and Stop buttons between active, idle and locked states as each phase starts
 * and ends. Record and Play each start a one-second timer that shows elapsed time in lblSeconds.
 * The isRecording and isPlaying flags decide what Stop does. The service's Recorded and
 * FinishedPlaying events return the page to idle. Once a recording has completed, the send command
 * becomes executable, and sending raises the static OnAudioRecorded event with the file name and
 * then pops the page.
 */
using System;
using System.Collections.Generic;
using Dortatro.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dortatro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AudioRecorderPage : ContentPage
    {
        /// <summary>
        /// Static, so subscribers receive the list from whichever page instance raises it;
        /// SendAudio passes a null sender and a one-element list.
        /// </summary>
        public static EventHandler<List<string>> OnAudioRecorded;

        private Command sendAudioCommand;
        /// <summary>
        /// Created on first access; CanExecute reads hasRecorded, so the send button stays disabled
        /// until Audioservice_OnRecorded sets it and calls ChangeCanExecute.
        /// </summary>
        public Command SendAudioCommand => sendAudioCommand ?? (sendAudioCommand = new Command(() => { SendAudio(); }, () => { return hasRecorded; }));

        private IAudioService audioservice;
        private bool hasRecorded = false;
        private bool isRecording = false;
        private bool isPlaying = false;
        private bool isTimerRunning = false;
        /// <summary>
        /// Generation counter: each timer start increments it and captures the new value, so a tick
        /// belonging to an older timer sees a mismatch and stops.
        /// </summary>
        private int timerRun = 0;
        private TimeSpan AudioTime;

        public AudioRecorderPage()
        {
            InitializeComponent();

            audioservice = DependencyService.Get<IAudioService>();
            // These handlers stay attached for the page's lifetime until OnDisappearing removes
            // them.
            audioservice.Recorded += Audioservice_OnRecorded;
            audioservice.FinishedPlaying += Audioservice_FinishedPlaying;

            // Set radius
            if (Device.RuntimePlatform == "iOS")
                circle.CornerRadius = 55;
            else
                circle.CornerRadius = 550;

            // Set command
            SendBtn.Command = SendAudioCommand;
        }

        /// <summary>The service is shared by every recorder page, so a closed page stops listening to it.</summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            audioservice.Recorded -= Audioservice_OnRecorded;
            audioservice.FinishedPlaying -= Audioservice_FinishedPlaying;
        }

        private void Audioservice_FinishedPlaying(object sender, EventArgs e)
        {
            // Ending playback returns to the idle state, with Record and Play enabled and Stop
            // disabled.
            StopRecording();
        }

        private void Audioservice_OnRecorded(object sender, EventArgs e)
        {
            // Sending is only allowed after the service reports a finished recording.
            hasRecorded = true;
            SendAudioCommand.ChangeCanExecute();
            // DisableAll runs first and StopRecording then re-enables Record and Play, so the page
            // ends idle rather than locked.
            DisableAll();
            StopRecording();
        }

        private void Finish_Playing(object sender, EventArgs e)
        {
            bntRecord.IsEnabled = true;
            bntRecord.BackgroundColor = Color.FromHex("#7cbb45");
            bntPlay.IsEnabled = true;
            bntPlay.BackgroundColor = Color.FromHex("#7cbb45");
            bntStop.IsEnabled = false;
            bntStop.BackgroundColor = Color.Silver;
            lblSeconds.Text = "00:00";
        }

        private void Record_Clicked(object sender, EventArgs e)
        {
            // Restarts the displayed count at 00:00 for each new recording.
            AudioTime = TimeSpan.FromSeconds(0);
            lblSeconds.Text = AudioTime.ToString(@"mm\:ss");
            recordTime.IsVisible = true;
            isTimerRunning = true;

            // The tick keeps firing while it returns true; clearing isTimerRunning from any stop
            // path, or starting a newer timer, ends it on the next tick without counting.
            var run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (isTimerRunning && run == timerRun)
                {
                    AudioTime = AudioTime.Add(new TimeSpan(0, 0, 1));
                    lblSeconds.Text = AudioTime.ToString(@"mm\:ss");

                    // For example, with AUDIO_LENGTH set to 30, the thirtieth tick shows 00:30,
                    // locks every button and ends this timer. The service was given the same limit
                    // in RecordAudio.
                    if (AudioTime.TotalSeconds >= MediaSettings.AUDIO_LENGTH)
                    {
                        DisableAll();
                        return false;
                    }
                    else
                    {
                        // Animate circle
                        circle.Opacity = .5;
                        circle.FadeTo(1, 1000);
                    }

                }

                return isTimerRunning && run == timerRun;
            });

            isRecording = true;
            audioservice.RecordAudio(MediaSettings.AUDIO_LENGTH);
            EnableStop();
        }

        private void Stop_Clicked(object sender, EventArgs e)
        {
            if (isRecording)
            {
                // Stopping a recording locks all buttons; they stay locked until StopRecording
                // runs, as it does from the Recorded handler.
                audioservice.StopRecording();
                DisableAll();
            }
            else if (isPlaying)
            {
                // Playback is stopped manually here, so the page resets itself directly instead of
                // waiting for FinishedPlaying.
                audioservice.StopPlaying();
                StopRecording();
            }
        }

        private void DisableAll()
        {
            // Clearing isTimerRunning ends any running timer on its next tick.
            isTimerRunning = false;
            bntRecord.IsEnabled = false;
            bntRecord.BackgroundColor = AppColors.ReceivedMessage;
            bntRecord.TextColor = Color.Gray;
            bntPlay.IsEnabled = false;
            bntPlay.BackgroundColor = AppColors.ReceivedMessage;
            bntPlay.TextColor = Color.Gray;
            bntStop.IsEnabled = false;
            bntStop.BackgroundColor = AppColors.ReceivedMessage;
            bntStop.TextColor = Color.Gray;
            lblSeconds.Text = "00:00";
            circle.Opacity = 1;
        }

        private void EnableStop()
        {
            bntRecord.IsEnabled = false;
            bntRecord.BackgroundColor = AppColors.ReceivedMessage;
            bntRecord.TextColor = Color.Gray;
            bntPlay.IsEnabled = false;
            bntPlay.BackgroundColor = AppColors.ReceivedMessage;
            bntPlay.TextColor = Color.Gray;
            bntStop.IsEnabled = true;
            bntStop.BackgroundColor = AppColors.Secondary;
            bntStop.TextColor = Color.White;
        }

        private void StopRecording()
        {
            // Clears both flags, so a later Stop press does nothing until Record or Play sets one
            // again.
            isPlaying = false;
            isRecording = false;
            isTimerRunning = false;
            bntRecord.IsEnabled = true;
            bntRecord.BackgroundColor = AppColors.Secondary;
            bntRecord.TextColor = Color.White;
            bntPlay.IsEnabled = true;
            bntPlay.BackgroundColor = AppColors.Secondary;
            bntPlay.TextColor = Color.White;
            bntStop.IsEnabled = false;
            bntStop.BackgroundColor = AppColors.ReceivedMessage;
            bntStop.TextColor = Color.Gray;
            lblSeconds.Text = "00:00";
            circle.Opacity = 1;
        }

        private void Play_Clicked(object sender, EventArgs e)
        {
            try
            {
                var file = audioservice.Filename();
                // A null file name leaves the page unchanged, so pressing Play before anything has
                // been recorded has no effect.
                if (file != null)
                {
                    EnableStop();
                    isPlaying = true;
                    AudioTime = TimeSpan.FromSeconds(0);
                    lblSeconds.Text = AudioTime.ToString(@"mm\:ss");
                    recordTime.IsVisible = true;
                    isTimerRunning = true;

                    var run = ++timerRun;
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (isTimerRunning && run == timerRun)
                        {
                            AudioTime = AudioTime.Add(new TimeSpan(0, 0, 1));
                            lblSeconds.Text = AudioTime.ToString(@"mm\:ss");
                        }

                        return isTimerRunning && run == timerRun;
                    });
                    // The timer starts before PlayAudio, so if PlayAudio throws, the catch resets
                    // isTimerRunning and the timer stops on its next tick.
                    audioservice.PlayAudio(file);
                }
            }
            catch (Exception)
            {
                // Any exception while starting playback returns the page to idle instead of
                // leaving Stop as the only enabled button.
                StopRecording();
            }
        }

        private async void SendAudio()
        {
            var file = audioservice.Filename();
            var Filenames = new List<string>()
            {
                file
            };
            // Listeners receive the file name before the page is removed from the navigation
            // stack.
            OnAudioRecorded(null, Filenames);
            await Navigation.PopAsync(false);
        }
    }
}
