/*
 * Runs the playback controls of a media element: Play and Pause swap the two buttons, and a 10 ms
 * dispatcher timer moves the timeline slider and position text along with playback. Dragging the
 * slider seeks the media. The timer starts in PlayMedia only if it is not already running, and
 * stops in HandleMediaStop, which is reached through StopMedia or the media's end. The
 * updatingSlider flag is shared by the timer tick and the slider handler. Unloading stops the
 * media and drops the timer, and MediaPlayerView_OnLoaded builds a new one if needed.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using BrasaRio.Client.Core.Annotations;


namespace BrasaRio.Client.Components.MediaViewer
{
    [UsedImplicitly]
    public partial class MediaViewerView
    {
        /// <summary>
        /// True only while PlaybackTimer_Tick writes the slider; any other change to the slider
        /// value counts as a seek.
        /// </summary>
        private bool updatingSlider;
        private DispatcherTimer playbackTimer;

        public MediaViewerView()
        {
            InitializeComponent();

            // The timer ticks on the UI thread, so its handler can set controls directly, about
            // 100 times a second.
            playbackTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
            playbackTimer.Tick += PlaybackTimer_Tick;

            Unloaded += MediaViewerView_Unloaded;
        }

        private void MediaViewerView_Unloaded(object sender, RoutedEventArgs e)
        {
            StopMedia();
            MediaPlayerView.Source = null;

            playbackTimer.Tick -= PlaybackTimer_Tick;
            // Set to null so that a later MediaPlayerView_OnLoaded creates and wires a new timer.
            playbackTimer = null;
        }

        private void PlayMedia_OnClick(object sender, RoutedEventArgs e)
        {
            PlayMedia();
        }

        private void Pause_OnClick(object sender, RoutedEventArgs e)
        {
            MediaPlayerView.Pause();
            PlayMediaButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Hidden;
        }

        private void TimelineSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Do not change the media position when the slider updates on play timer
            if (!updatingSlider && MediaPlayerView != null)
                MediaPlayerView.Position = TimeSpan.FromMilliseconds(TimelineSlider.Value);
        }

        private void MediaPlayerView_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            if (MediaPlayerView.NaturalDuration.HasTimeSpan)
            {
                // The slider's range is in milliseconds, the same unit the timer writes and the
                // seek handler reads. If the duration has no TimeSpan, the maximum and total text
                // keep their old values.
                TimelineSlider.Maximum = MediaPlayerView.NaturalDuration.TimeSpan.TotalMilliseconds;
                TotalTimeText.Text = FormatTimeSpan(MediaPlayerView.NaturalDuration.TimeSpan);
            }


            NoVideoIcon.Visibility = MediaPlayerView.HasVideo ? Visibility.Collapsed : Visibility.Visible;
        }

        private void MediaPlayerView_OnMediaEnded(object sender, RoutedEventArgs e)
        {
            HandleMediaStop();
        }

        private void MediaPlayerView_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (playbackTimer == null)
            {
                playbackTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
                playbackTimer.Tick += PlaybackTimer_Tick;
            }

            // After Play and then Stop, the media sits at its start, the timer is stopped and the
            // Play button is shown.
            PlayMedia();
            StopMedia();
        }

        private void PlaybackTimer_Tick(object sender, EventArgs e)
        {
            var position = MediaPlayerView.Position;

            // Ensure the slider doesn't raise the ValueChanged event (otherwise it would update the position again and create a loop)
            updatingSlider = true;
            TimelineSlider.Value = position.TotalMilliseconds;
            updatingSlider = false;

            CurrentPositionText.Text = FormatTimeSpan(position);
        }

        private void PlayMedia()
        {
            MediaPlayerView.Play();
            
            // Pause does not stop the timer, so resuming skips this reset. This slider write is
            // not guarded by updatingSlider, so if the slider was not at 0 it also seeks the media
            // to 0.
            if (!playbackTimer.IsEnabled)
            {
                CurrentPositionText.Text = FormatTimeSpan(new TimeSpan());
                TimelineSlider.Value = 0;
                playbackTimer.Start();
            }

            PlayMediaButton.Visibility = Visibility.Hidden;
            PauseButton.Visibility = Visibility.Visible;
        }

        private void StopMedia()
        {
            MediaPlayerView.Stop();
            HandleMediaStop();
        }

        /// <summary>
        /// Shared by MediaEnded and StopMedia. It swaps the buttons back to Play and stops the timer.
        /// </summary>
        private void HandleMediaStop()
        {
            // The null check covers the case where the view has already unloaded and dropped the
            // timer.
            playbackTimer?.Stop();
            PlayMediaButton.Visibility = Visibility.Visible;
            PauseButton.Visibility = Visibility.Hidden;
        }

        private static string FormatTimeSpan(TimeSpan ts)
        {
            // Hours are shown only when nonzero. For example, 75 s gives "01:15" and 1 h 2 min 5 s
            // gives "1:02:05".
            return (ts.Hours == 0 ? "" : $"{ts.Hours}:") + $"{ts.Minutes:00}:{ts.Seconds:00}";
        }
    }
}
