/*
 * Plays one video file from the main window's list in a MediaElement and keeps a position slider
 * in step with it. Loading switches the shared video state to Playing, sizes the page to 16:9,
 * starts playback and clears the navigation back stack. Each MediaOpened sets the slider range to
 * the clip's length and starts a one-second DispatcherTimer that copies the player position into
 * the slider. The user moving the slider seeks the player. Play/pause, stop, previous and next
 * share the static isPlaying flag, and unloading stops the timer and closes the media.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Globalization;
using System.Windows.Media.Imaging;
using System.Threading;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PageVideoPlay.xaml 的交互逻辑
    /// </summary>
    public partial class PageVideoPlay : Page
    {
        /// <summary>
        /// The main window whose buttons, video list and view model this page reads and changes.
        /// </summary>
        private MainWindow mainWin;

        /// <summary>
        /// Creates a timer with a Normal priority
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Static, so play/pause state is shared across page instances. True means the next
        /// click plays; it is set to false whenever playback starts, so the first click pauses.
        /// </summary>
        public static bool isPlaying = false;

        /// <summary>
        /// VideoFullName must be an absolute path, because new Uri(string) throws on a relative
        /// one. The name is also stored as the view model's currently playing video, which
        /// Page_Unloaded clears.
        /// </summary>
        public PageVideoPlay(MainWindow mainWindow, Model.Video video)
        {
            InitializeComponent();
            mainWin = mainWindow;
            VideoPlay.Source = new Uri(video.VideoFullName);
            mainWin.mainViewModel.CurPlayVideoFullName = video.VideoFullName;
        }

        /// <summary>
        /// Both the current and the last video state are set to Playing.
        /// </summary>
        private void VideoPlay_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.videoState = MainWindow.VideoState.Playing;

            MainWindow.lastVideoState = MainWindow.VideoState.Playing;

            mainWin.RecordBtn.Visibility = Visibility.Hidden;
            mainWin.SnapshotBtn.Visibility = Visibility.Hidden;
            mainWin.FocusMarkBtn.Visibility = Visibility.Visible;
            mainWin.FourSrceenBtn.Visibility = Visibility.Hidden;
            mainWin.BackspaceBtn.Visibility = Visibility.Hidden;
            mainWin.FlipHBtn.Visibility = Visibility.Hidden;
            mainWin.CloseFlipHBtn.Visibility = Visibility.Hidden;
            mainWin.FlipVBtn.Visibility = Visibility.Hidden;
            mainWin.CloseFlipVBtn.Visibility = Visibility.Hidden;
            mainWin.MergeSaveBtn.Visibility = Visibility.Hidden;
            mainWin.FullScreenBtn.Visibility = Visibility.Hidden;

            VideoPlay.Visibility = Visibility.Visible;
            // Sizes the page to 16:9; a width of 1280 gives 720. Before the first layout
            // RenderSize is 0, so the height is 0 too.
            VideoPlayPage.Height = VideoPlayPage.RenderSize.Width * 9 / 16;

            try
            {
                VideoPlay.Play();
                isPlaying = false;
                // MediaOpened should come within 3 seconds; DelayFun then tells the user if it
                // never did.
                Thread thread = new Thread(DelayFun);
                thread.Start(3000);
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }

            while (mainWin.Page.NavigationService.CanGoBack)
            {
                mainWin.Page.NavigationService.RemoveBackEntry();
            }

        }

        /// <summary>
        /// Runs on a worker thread. timer is only created in MediaOpened, so if it is still null
        /// after the wait, the file is reported as unplayable. Only the first MediaOpened matters,
        /// because a timer left by an earlier clip stays set.
        /// </summary>
        public void DelayFun(object obj)
        {
            //thread timer
            Thread.Sleep((int)obj);
            if (timer == null)
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture,Application.Current.TryFindResource("MsgVideoFileVerify").ToString()));
            }
        }

        private void VideoPlay_MediaOpened(object sender, RoutedEventArgs e)
        {
            double s = 0f;
            try
            {
                // Duration.TimeSpan throws when the duration has no fixed length, so such media
                // leaves the slider maximum at 0.
                s = VideoPlay.NaturalDuration.TimeSpan.TotalSeconds;
            }
            catch (Exception exp)
            {
                s = 0f;
                Evlarix.Common.Log.Error(exp.Message);
            }
            
            sliderPosition.Maximum = s;

            // A new timer is created on every MediaOpened, including after previous/next; the
            // earlier one is stopped first.
            timer?.Stop();
            timer = new DispatcherTimer();
            //interval used to update the slider position
            try
            {
                // The slider therefore moves in steps of about one second.
                timer.Interval = TimeSpan.FromMilliseconds(1000);
            }
            catch(Exception exp)
            {
                MessageBox.Show(exp.ToString());
                Evlarix.Common.Log.Error(exp.Message);
            }
            
            // DispatcherTimer raises Tick on the UI thread, so timer_tick can touch the slider
            // directly.
            timer.Tick += timer_tick;
            timer.Start();
        }

        /// <summary>
        /// Updates the position when timer elapses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_tick(object sender, EventArgs e)
        {
            try
            {
                // ValueChanged seeks the player, so it is not called while the timer follows
                // playback.
                double position = VideoPlay.Position.TotalSeconds;
                sliderPosition.ValueChanged -= sliderPosition_ValueChanged;
                // Position is in seconds, the same unit as Maximum; 12.4 s of playback puts the
                // slider at 12.4.
                sliderPosition.Value = position;
                sliderPosition.ValueChanged += sliderPosition_ValueChanged;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.ToString());
                // The handler is attached again at this point, so resetting to 0 also seeks the
                // player to the start.
                sliderPosition.Value = 0;
                Evlarix.Common.Log.Error(exp.Message);
            }
        }

        private void sliderPosition_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // A change to the slider by the user seeks the player.
                VideoPlay.Position = TimeSpan.FromSeconds(sliderPosition.Value);
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }
        }

        private void BtnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            ImageBrush imgBr = new ImageBrush();
            // true means paused or stopped: the Pause icon is shown and playback resumes.
            // Otherwise the Play icon is shown and playback pauses. The flag flips afterwards.
            if (isPlaying == true)
            {
                imgBr.ImageSource = new BitmapImage(new Uri("pack://application:,,,/skin/image/Pause.png", UriKind.RelativeOrAbsolute));
                imgBr.Stretch = Stretch.Uniform;
                btnPlayPause.Background = imgBr;
                try
                {
                    VideoPlay.Play();
                }
                catch (Exception exp)
                {
                    Evlarix.Common.Log.Error(exp.Message);
                }
            }
            else
            {
                imgBr.ImageSource = new BitmapImage(new Uri("pack://application:,,,/skin/image/Play.png", UriKind.RelativeOrAbsolute));
                imgBr.Stretch = Stretch.Uniform;
                btnPlayPause.Background = imgBr;
                try
                {
                    VideoPlay.Pause();
                }
                catch (Exception exp)
                {
                    Evlarix.Common.Log.Error(exp.Message);
                }
            }

            isPlaying = !isPlaying;
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            ImageBrush imgBr = new ImageBrush();
            try
            {
                imgBr.ImageSource = new BitmapImage(new Uri("pack://application:,,,/skin/image/Play.png", UriKind.RelativeOrAbsolute));
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }

            imgBr.Stretch = Stretch.Uniform;
            btnPlayPause.Background = imgBr;
            // true makes the next play/pause click start playback again from the stopped position.
            isPlaying = true;

            try
            {
                // MediaElement.Stop also returns the position to the beginning.
                VideoPlay.Stop();
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }
        }

        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing at the first video. The list selection moves one back, and the file
            // name is read from the view model list at that same index, so both lists must hold
            // the same order.
            if (mainWin.mainViewModel.CurVideoSelectIndex - 1 < 0)
                return;
            else
            {
                mainWin.videoListBoxs.SelectedIndex = mainWin.mainViewModel.CurVideoSelectIndex - 1;
                string selVideoFullName = mainWin.mainViewModel.VideoListBoxs[mainWin.videoListBoxs.SelectedIndex].VideoFullName;
                try
                {
                    mainWin.mainViewModel.CurPlayVideoFullName = selVideoFullName;
                    VideoPlay.Stop();
                    // Setting a new Source raises MediaOpened again, which resets the slider
                    // maximum and replaces the timer.
                    VideoPlay.Source = new Uri(selVideoFullName);
                    VideoPlay.Play();
                    isPlaying = false;
                }
                catch (Exception exp)
                {
                    Evlarix.Common.Log.Error(exp.Message);
                }
            }

        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing at the last video; otherwise it works like BtnPrevious_Click one step
            // forward.
            if (mainWin.mainViewModel.CurVideoSelectIndex + 1 >= mainWin.mainViewModel.VideoListBoxs.Count)
                return;
            else
            {
                mainWin.videoListBoxs.SelectedIndex = mainWin.mainViewModel.CurVideoSelectIndex + 1;
                string selVideoFullName = mainWin.mainViewModel.VideoListBoxs[mainWin.videoListBoxs.SelectedIndex].VideoFullName;
                try
                {
                    mainWin.mainViewModel.CurPlayVideoFullName = selVideoFullName;
                    VideoPlay.Stop();
                    VideoPlay.Source = new Uri(selVideoFullName);
                    VideoPlay.Play();
                    isPlaying = false;
                }
                catch (Exception exp)
                {
                    Evlarix.Common.Log.Error(exp.Message);
                }
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Close releases the media and the slider timer stops. Clearing the name marks that no
            // video is currently playing.
            timer?.Stop();
            VideoPlay.Close();
            mainWin.mainViewModel.CurPlayVideoFullName = "";
        }

    }
}
