/*
 * Shows one stored picture in the main window's image-view mode, lets the user step back and
 * forward through the main view model's picture list, and rotates and wheel-zooms the displayed
 * image. Loading switches the shared video state to ImageView, sets which main-window buttons are
 * visible, and clears the navigation back stack. Back and next move the main window's picture list
 * selection first and then load the file at the new index. At either end they show a short message
 * that a background thread hides after 1300 ms. Rotation and zoom share the static TransformGroup
 * tg, which holds the accumulated RotateTransforms and the single ScaleTransform and is assigned
 * to picShow.
 */
using System;
using System.Globalization;
using System.Threading;
 using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Expression.Interactivity.Input;
using Microsoft.VisualBasic;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PagePicPre.xaml 的交互逻辑
    /// </summary>
    public partial class PagePicPre : Page
    {
        /// <summary>
        /// Shared wheel-zoom transform; each wheel step mutates this one instance, which is added to
        /// tg only once.
        /// </summary>
        private ScaleTransform totalScale = new ScaleTransform();
        /// <summary>
        /// Static, so every instance of this page shares one group; rotation clicks append to it
        /// and the wheel handler adds totalScale to it, so removing or replacing it drops both
        /// rotation and zoom.
        /// </summary>
        public static TransformGroup tg = null;
        /// <summary>
        /// Cumulative zoom factor, starting at 1 and multiplied or divided by 1.001 on each wheel
        /// event.
        /// </summary>
        private double scaleLevel = 1;
        public MainWindow mainWin;
        public Model.Picture picture;
        /// <summary>
        /// Taken from the page's DataContext on Loaded, so it is null until then.
        /// </summary>
        private PagePicPreModel pppModel;

        /// <summary>
        /// Saves the previous video state before switching to ImageView; pic may be null, in which
        /// case Loaded shows the placeholder image.
        /// </summary>
        public PagePicPre(MainWindow mainWindow, Model.Picture pic)
        {
            InitializeComponent();
            mainWin = mainWindow;
            picture = pic;
            MainWindow.lastVideoState = MainWindow.videoState;
            MainWindow.videoState = MainWindow.VideoState.ImageView;
        }

        /// <summary>
        /// Runs each time the page enters the visual tree, so it reapplies the ImageView state and
        /// the button layout even when the page is shown again.
        /// </summary>
        private void PicPrePage_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.lastVideoState = MainWindow.videoState;
            MainWindow.videoState = MainWindow.VideoState.ImageView;
            mainWin.ImageListPage.IsSelected = true;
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

            if (picture == null)
            {
                PicPre.Source = MainWindow.bfNoImage;
            }
            else
            {
                // OnLoad reads the whole file while the frame is created, so the file is not held
                // open afterwards. IgnoreImageCache makes it read again even if the same path was
                // loaded before, so a changed file on disk shows its new content. PicFullName must
                // be an absolute path, because new Uri(string) throws on a relative one.
                PicPre.Source = BitmapFrame.Create(new Uri(picture.PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
            }
            // Drops the static reference left by an earlier instance, so the next rotate or wheel
            // event takes the group from this page's picShow or creates a new one.
            tg = null;

            // Empties the back stack so the navigation host cannot return to the page shown before
            // this one.
            while (mainWin.Page.NavigationService.CanGoBack)
            {
                mainWin.Page.NavigationService.RemoveBackEntry();
            }

            // Requires the DataContext to be a PagePicPreModel, because the next line writes
            // through pppModel.
            pppModel = DataContext as PagePicPreModel;
            // string.Format with no arguments only returns the resource text, with any doubled
            // braces turned into single ones.
            pppModel.MsgTooltips = string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgTooltips2").ToString());
        }

        /// <summary>
        /// 设置左右两侧按钮状态
        /// </summary>
        private void PicOperateSet()
        {
            // Checks run in order, so a one-item list disables both buttons before the index
            // checks. For example, with 5 pictures and index 4, 4 + 1 >= 5 enables back and
            // disables next.
            if (mainWin.mainViewModel.PicListBoxs.Count == 1)
            {
                picBack.IsEnabled = false;
                picNext.IsEnabled = false;
            }
            else if (mainWin.mainViewModel.CurPicSelectIndex - 1 < 0) //当前如果为第一个，disable back button
            {
                picBack.IsEnabled = false;
                picNext.IsEnabled = true;
            }
            else if (mainWin.mainViewModel.CurPicSelectIndex + 1 >= mainWin.mainViewModel.PicListBoxs.Count)
            {
                picBack.IsEnabled = true;
                picNext.IsEnabled = false;
            }
            else
            {
                picBack.IsEnabled = true;
                picNext.IsEnabled = true;
            }
        }

        /// <summary>
        /// 鼠标进
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Recomputes the enabled state on every enter, because the list or the current index
            // may have changed since the buttons were last shown.
            PicOperateSet();
            PicOperateBack.Visibility = Visibility.Visible;
            PicOperateNext.Visibility = Visibility.Visible;
            picTurnLR.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 鼠标离开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            PicOperateBack.Visibility = Visibility.Hidden;
            PicOperateNext.Visibility = Visibility.Hidden;

            picTurnLR.Visibility = Visibility.Hidden;
        }    

        /// <summary>
        /// 图片浏览向前
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PicBack_Click(object sender, RoutedEventArgs e)
        {
            // Clearing tg only drops the static reference. picShow keeps its current
            // RenderTransform, and the next rotate or wheel event picks that group up again.
            tg = null;  //refresh tg
            DoPicBack();
        }

        /// <summary>
        /// 图片浏览向后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PicNext_Click(object sender, RoutedEventArgs e)
        {
            tg = null;  //refresh tg
            DoPicNext();
        }

        /// <summary>
        /// Runs on a worker thread started by DoPicBack or DoPicNext with a millisecond count. The
        /// hide is posted through the Dispatcher because WPF elements may only be changed on the
        /// thread that owns them.
        /// </summary>
        public void DelayFun(object obj)
        {
            //thread timer
            Thread.Sleep((int)obj);
            Dispatcher.BeginInvoke(new Action(delegate
            {
                PicOperateMsg.Visibility = Visibility.Hidden;
            }));

        }

        /// <summary>
        /// 刷新图片
        /// </summary>
        public void PicRefresh()
        {
            // Shows the first picture and selects index 0, or the placeholder when the list is
            // empty.
            BitmapFrame bitmap = null;
            if (mainWin.mainViewModel.PicListBoxs.Count > 0)
            {
                bitmap = BitmapFrame.Create(new Uri(mainWin.mainViewModel.PicListBoxs[0].PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                PicPre.Source = bitmap;
                mainWin.picListBoxs.SelectedIndex = 0;

                mainWin.mainViewModel.CurPicSelectIndex = 0;
                
            }
            else
            {
                PicPre.Source = MainWindow.bfNoImage;
            }
        }


        /// <summary>
        /// 刷新图片
        /// </summary>
        public void DoPicRefresh(bool showMsg = true)
        {
            // Picks a neighbour of the current index; showMsg is not read here.
            BitmapFrame bitmap = null;
            // With a single item the placeholder is shown and the selection is left as it is.
            if (mainWin.mainViewModel.PicListBoxs.Count == 1)
            {
                PicPre.Source = MainWindow.bfNoImage;
            }
            else if (mainWin.mainViewModel.CurPicSelectIndex + 1 == mainWin.mainViewModel.PicListBoxs.Count)    //refresh to last
            {
                // Current index is the last one, so the item before it is shown and selected. For
                // example, with count 3 and index 2, item 1 is loaded and both the list selection
                // and CurPicSelectIndex become 1.
                bitmap = BitmapFrame.Create(new Uri(mainWin.mainViewModel.PicListBoxs[mainWin.mainViewModel.CurPicSelectIndex - 1].PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                PicPre.Source = bitmap;
                mainWin.picListBoxs.SelectedIndex = mainWin.mainViewModel.CurPicSelectIndex-1;
                mainWin.mainViewModel.CurPicSelectIndex = mainWin.picListBoxs.SelectedIndex;
            }
            else if (mainWin.mainViewModel.PicListBoxs.Count > 1 && mainWin.mainViewModel.CurPicSelectIndex + 1 < mainWin.mainViewModel.PicListBoxs.Count)
            {
                // Current index is not the last, so the image of the next item is shown while the
                // selection stays at the current index. For example, with count 3 and index 0,
                // item 1's file is loaded and the selection stays 0.
                bitmap = BitmapFrame.Create(new Uri(mainWin.mainViewModel.PicListBoxs[mainWin.mainViewModel.CurPicSelectIndex+1].PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                PicPre.Source = bitmap;
                mainWin.picListBoxs.SelectedIndex = mainWin.mainViewModel.CurPicSelectIndex;
                mainWin.mainViewModel.CurPicSelectIndex = mainWin.picListBoxs.SelectedIndex;
            }
        }

        /// <summary>
        /// Ignored unless the page is in ImageView. This method sets the main window's list
        /// selection but does not write CurPicSelectIndex itself.
        /// </summary>
        public void DoPicBack(bool showMsg = true)
        {
            if (MainWindow.videoState != MainWindow.VideoState.ImageView)
                return;

            // Already at the first item, so the selection stays where it is and the end message is
            // shown.
            if (mainWin.mainViewModel.CurPicSelectIndex - 1 < 0)
            {
                if (showMsg)
                {
                    // Tells the placeholder apart from a real picture by the file name in the
                    // source's string form, so an empty view reports no picture instead of first
                    // picture.
                    if (PicPre.Source.ToString().Contains("noImage.jpg"))
                    {
                        object item = TryFindResource("MsgNoPic");
                        textBlockMsg.Text = item.ToString();
                    }

                    else
                    {
                        object item = TryFindResource("MsgPicFirst");
                        textBlockMsg.Text = item.ToString();
                    }
                    PicOperateMsg.Visibility = Visibility.Visible;
                }
                // The hide thread starts even when showMsg is false; each call starts its own
                // thread, which sleeps 1300 ms and then hides the message.
                try
                {
                    Thread thread = new Thread(DelayFun);
                    thread.Start(1300);
                }
                catch (Exception exp)
                {
                    Evlarix.Common.Log.Error(exp.Message);
                }
                mainWin.picListBoxs.SelectedIndex = mainWin.mainViewModel.CurPicSelectIndex;
            }
            else
            {
                // Moves the selection one item back; the image is loaded below from that new
                // selection.
                mainWin.picListBoxs.SelectedIndex = mainWin.mainViewModel.CurPicSelectIndex - 1;
            }
            BitmapFrame bitmap = null;
            // SelectedIndex is -1 when nothing is selected, for example when the list is empty,
            // and then the placeholder is shown instead of indexing the list.
            if (mainWin.picListBoxs.SelectedIndex >= 0)
            {
                bitmap = BitmapFrame.Create(new Uri(mainWin.mainViewModel.PicListBoxs[mainWin.picListBoxs.SelectedIndex].PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                PicPre.Source = bitmap;
            }
            else
            {
                PicPre.Source = MainWindow.bfNoImage;
            }
        }

        /// <summary>
        /// Mirrors DoPicBack at the other end of the list, with the last-picture message and a
        /// selection one item forward.
        /// </summary>
        public void DoPicNext(bool showMsg = true)
        {
            if (MainWindow.videoState != MainWindow.VideoState.ImageView)
                return;

            // Compares against the count, so index count - 1 is treated as the last item. An empty
            // list also lands here, because 0 >= 0.
            if (mainWin.mainViewModel.CurPicSelectIndex + 1 >= mainWin.mainViewModel.PicListBoxs.Count)
            {
                if (showMsg)
                {
                    if (PicPre.Source.ToString().Contains("noImage.jpg"))
                    {
                        object item = TryFindResource("MsgNoPic");
                        textBlockMsg.Text = item.ToString();
                    }

                    else
                    {
                        object item = TryFindResource("MsgPicLast");
                        textBlockMsg.Text = item.ToString();
                    }
                    PicOperateMsg.Visibility = Visibility.Visible;
                }
                try
                {
                    Thread thread = new Thread(DelayFun);
                    thread.Start(1300);
                }
                catch (Exception exp)
                {
                    Evlarix.Common.Log.Error(exp.Message);
                }
                mainWin.picListBoxs.SelectedIndex = mainWin.mainViewModel.CurPicSelectIndex;
            }
            else
            {
                mainWin.picListBoxs.SelectedIndex = mainWin.mainViewModel.CurPicSelectIndex + 1;
            }

            BitmapFrame bitmap = null;
            if (mainWin.picListBoxs.SelectedIndex >= 0)
            {
                bitmap = BitmapFrame.Create(new Uri(mainWin.mainViewModel.PicListBoxs[mainWin.picListBoxs.SelectedIndex].PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
                PicPre.Source = bitmap;
            }
            else
            {
                PicPre.Source = MainWindow.bfNoImage;
            }
        }



        /// <summary>
        /// Shows a picture in image-view mode without navigating; a null picture shows the
        /// placeholder. Unlike Loaded, it also hides FocusMarkBtn.
        /// </summary>
        public void DoImagePre(Model.Picture picture)
        {
            MainWindow.lastVideoState = MainWindow.videoState;
            MainWindow.videoState = MainWindow.VideoState.ImageView;
            mainWin.RecordBtn.Visibility = Visibility.Hidden;
            mainWin.SnapshotBtn.Visibility = Visibility.Hidden;
            mainWin.FocusMarkBtn.Visibility = Visibility.Hidden;
            mainWin.FourSrceenBtn.Visibility = Visibility.Hidden;
            mainWin.BackspaceBtn.Visibility = Visibility.Hidden;
            mainWin.MergeSaveBtn.Visibility = Visibility.Hidden;

            PicPrePage.Visibility = Visibility.Visible;
            // Sizes the page to 4:3; a width of 800 gives 800 * 960 / 1280 = 600. RenderSize holds
            // the last laid-out size, so before the first layout it is 0 and so is the height.
            PicPrePage.Height = PicPrePage.RenderSize.Width * 960 / 1280;

            if (picture != null)
            {
                PicPre.Source = BitmapFrame.Create(new Uri(picture.PicFullName), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
            }
            else
            {
                PicPre.Source = MainWindow.bfNoImage;
            }
        }

        private void PicTurnLeft_Click(object sender, RoutedEventArgs e)
        {
            // Reuses whatever group picShow already has, so rotations add to earlier ones and to
            // the zoom.
            tg = picShow.RenderTransform as TransformGroup;
            if (tg == null)
                tg = new TransformGroup();
            try
            {
                // Each click appends another -45 degree step around picShow's centre; two clicks
                // give -90. Children apply in order, so a rotation added after totalScale acts on
                // the already scaled image.
                tg.Children.Add(new RotateTransform(-45, picShow.Width / 2, picShow.Height / 2));
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }

            // Reassigned in case a new group was created above.
            picShow.RenderTransform = tg;
        }

        /// <summary>
        /// Same as PicTurnLeft_Click, with +45 degree steps.
        /// </summary>
        private void PicTurnRight_Click(object sender, RoutedEventArgs e)
        {
            tg = picShow.RenderTransform as TransformGroup;
            if (tg == null)
                tg = new TransformGroup();
            try
            {
                tg.Children.Add(new RotateTransform(45, picShow.Width / 2, picShow.Height / 2));
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }

            picShow.RenderTransform = tg;
        }

        /// <summary>
        /// Zoom follows the mouse: the scale centre is the pointer position within the sender
        /// Canvas.
        /// </summary>
        private void picShow_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var tt = e.GetPosition((sender as Canvas));

            if (e.Delta > 0)
            {
                // Each wheel event changes the scale by the same 0.1 percent, whatever the size of
                // Delta. For example, 100 forward events give 1.001^100, about 1.105.
                scaleLevel = scaleLevel * 1.001;
            }
            else
            {
                scaleLevel = scaleLevel / 1.001;
            }

            totalScale.ScaleX = scaleLevel;
            totalScale.ScaleY = scaleLevel;
            totalScale.CenterX = tt.X;
            totalScale.CenterY = tt.Y;

            // tg is null after loading or a back/next click, so the group is taken from picShow or
            // created before adjustGraph adds the scale to it.
            if (tg == null)
            {
                tg = picShow.RenderTransform as TransformGroup;
                if (tg == null)
                    tg = new TransformGroup();
            }

            adjustGraph();
        }

        private void adjustGraph()
        {
            try
            {
                // The ScaleTransform is added once, so the scale set above is applied once.
                if (!tg.Children.Contains(totalScale))
                {
                    tg.Children.Add(totalScale);
                }
                // Assigning the group makes a newly created tg take effect; for a group already on
                // picShow, changing totalScale alone updates the view.
                picShow.RenderTransform = tg;
            }
            catch (Exception exp)
            {
                Evlarix.Common.Log.Error(exp.Message);
            }

        }

        /// <summary>
        /// Only a double click acts; single clicks pass through unhandled.
        /// </summary>
        private void OnImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                // Replaces the main frame's content with the focus-mark view for the current
                // source and passes this page to it. Marking the event handled stops it from
                // routing to parent elements.
                FocusMarkView focusMarkView = new FocusMarkView(PicPre.Source.ToString(), this);
                mainWin.Page.Content = focusMarkView;
                focusMarkView = null;
                e.Handled = true;
            }
        }

        private void PicPrePage_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Reloads the tooltip text from the application resources each time it opens, so it
            // matches the resources in effect at that moment.
            pppModel.MsgTooltips = string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgTooltips2").ToString());
        }
    }
}
