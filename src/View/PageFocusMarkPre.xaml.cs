/*
 * Holds up to four images in a 2×2 grid, where the user can select a tile, open its image in
 * FocusMarkView for marking, clear tiles, and merge all four into one saved picture. On load, the
 * tiles show the static MainWindow.pfmp_oldSource1–4, so the images are still there after
 * FocusMarkView has taken over the main frame. A double click is flagged on button-down in a
 * static FocusClickCount field and acted on at button-up. CurSelFocusMarkIndex keeps the selected
 * tile.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PageFocusMarkPre.xaml 的交互逻辑
    /// </summary>
    public partial class PageFocusMarkPre : Page
    {
        /// <summary>
        /// Only the value 2 matters: a double-click press sets it and the release resets it to 0
        /// after acting, so a lone release does nothing.
        /// </summary>
        public static int FocusClickCount1 = 1;
        public static int FocusClickCount2 = 0;
        public static int FocusClickCount3 = 0;
        public static int FocusClickCount4 = 0;
        /// <summary>
        /// Selected tile, 1 to 4; the constructor resets it to 1 and each single click sets it.
        /// </summary>
        public static int CurSelFocusMarkIndex = 1;

        public MainWindow mainWin;

        PageFocusMarkPreModel pfmpModel;
        public PageFocusMarkPre(MainWindow mainWindow)
        {
            InitializeComponent();
            mainWin = mainWindow;
            CurSelFocusMarkIndex = 1;
            // A new page starts empty. The shared saved images are not reset on unload, because
            // opening the marking view unloads this page and Page_Loaded shows them on return.
            MainWindow.pfmp_oldSource1 = MainWindow.bfNoImage;
            MainWindow.pfmp_oldSource2 = MainWindow.bfNoImage;
            MainWindow.pfmp_oldSource3 = MainWindow.bfNoImage;
            MainWindow.pfmp_oldSource4 = MainWindow.bfNoImage;
            // Of the buttons set here, only FocusMark and MergeSave stay visible.
            mainWin.RecordBtn.Visibility = Visibility.Hidden;
            mainWin.SnapshotBtn.Visibility = Visibility.Hidden;
            mainWin.FocusMarkBtn.Visibility = System.Windows.Visibility.Visible;
            mainWin.FourSrceenBtn.Visibility = System.Windows.Visibility.Hidden;
            mainWin.BackspaceBtn.Visibility = Visibility.Hidden;
            mainWin.FlipHBtn.Visibility = Visibility.Hidden;
            mainWin.CloseFlipHBtn.Visibility = Visibility.Hidden;
            mainWin.FlipVBtn.Visibility = Visibility.Hidden;
            mainWin.CloseFlipVBtn.Visibility = Visibility.Hidden;
            mainWin.MergeSaveBtn.Visibility = System.Windows.Visibility.Visible;
            mainWin.FullScreenBtn.Visibility = Visibility.Hidden;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Height follows 16:9 from the rendered width less 100, e.g. a width of 1700 gives
            // 1600 × 9 / 16 = 900.
            focusMarkPre.Height = (focusMarkPre.RenderSize.Width - 100) * 9 / 16;
            focus1.Source = MainWindow.pfmp_oldSource1;
            focus2.Source = MainWindow.pfmp_oldSource2;
            focus3.Source = MainWindow.pfmp_oldSource3;
            focus4.Source = MainWindow.pfmp_oldSource4;
            // as yields null when DataContext is of another type.
            pfmpModel = DataContext as PageFocusMarkPreModel;
        }

        /// <summary>
        /// Clears only what tile 1 shows and leaves MainWindow.pfmp_oldSource1 as it was, so the
        /// next Page_Loaded shows that image again. Tiles 2–4 work the same way.
        /// </summary>
        private void fGrid1_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            focus1.Source = MainWindow.bfNoImage;
        }
        private void fGrid2_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            focus2.Source = MainWindow.bfNoImage;
        }
        private void fGrid3_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            focus3.Source = MainWindow.bfNoImage;
        }
        private void fGrid4_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            focus4.Source = MainWindow.bfNoImage;
        }
        /// <summary>
        /// ClickCount is 1 on the first press and 2 on a quick second press. The first press
        /// selects tile 1 and shows its border bf1 alone; the second only sets the flag, so marking
        /// waits for the release.
        /// </summary>
        private void fGrid1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                FocusClickCount1 = 2;
            }
            else if (e.ClickCount == 1)
            {
                bf1.Visibility = Visibility.Visible;
                bf2.Visibility = Visibility.Hidden;
                bf3.Visibility = Visibility.Hidden;
                bf4.Visibility = Visibility.Hidden;
                CurSelFocusMarkIndex = 1;
            }
        }
        private void fGrid2_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                FocusClickCount2 = 2;
            }
            else if (e.ClickCount == 1)
            {
                bf1.Visibility = Visibility.Hidden;
                bf2.Visibility = Visibility.Visible;
                bf3.Visibility = Visibility.Hidden;
                bf4.Visibility = Visibility.Hidden;
                CurSelFocusMarkIndex = 2;
            }
        }
        private void fGrid3_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                FocusClickCount3 = 2;
            }
            else if (e.ClickCount == 1)
            {
                bf1.Visibility = Visibility.Hidden;
                bf2.Visibility = Visibility.Hidden;
                bf3.Visibility = Visibility.Visible;
                bf4.Visibility = Visibility.Hidden;
                CurSelFocusMarkIndex = 3;
            }
        }
        private void fGrid4_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                FocusClickCount4 = 2;
            }
            else if (e.ClickCount == 1)
            {
                bf1.Visibility = Visibility.Hidden;
                bf2.Visibility = Visibility.Hidden;
                bf3.Visibility = Visibility.Hidden;
                bf4.Visibility = Visibility.Visible;
                CurSelFocusMarkIndex = 4;
            }
        }

        private void fGrid1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is cleared first so that one double click opens the view only once. A URI
            // string containing noImage.jpg marks a placeholder tile, which has nothing to mark,
            // so it is skipped. Tiles 2–4 use the same logic.
            if (FocusClickCount1 == 2)
            {
                FocusClickCount1 = 0;
                Thread.Sleep(100);
                string imagePath = focus1.Source.ToString();
                if (imagePath.Contains("noImage.jpg"))
                {
                }
                else
                {
                    FocusMark(imagePath, 1);
                }
            }
        }

        private void fGrid2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (FocusClickCount2 == 2)
            {
                FocusClickCount2 = 0;
                Thread.Sleep(100);
                string imagePath = focus2.Source.ToString();
                if (imagePath.Contains("noImage.jpg"))
                {
                }
                else
                {
                    FocusMark(imagePath, 2);
                }
            }
        }

        private void fGrid3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (FocusClickCount3 == 2)
            {
                FocusClickCount3 = 0;
                Thread.Sleep(100);
                string imagePath = focus3.Source.ToString();
                if (imagePath.Contains("noImage.jpg"))
                {
                }
                else
                {
                    FocusMark(imagePath, 3);
                }
            }
        }

        private void fGrid4_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (FocusClickCount4 == 2)
            {
                FocusClickCount4 = 0;
                Thread.Sleep(100);
                string imagePath = focus4.Source.ToString();
                if (imagePath.Contains("noImage.jpg"))
                {
                }
                else
                {
                    FocusMark(imagePath, 4);
                }
            }
        }
       // 焦点标记
        public void FocusMark(string imagePath, int iControlId)
        {
            FocusMarkView pfmp = new FocusMarkView(imagePath, iControlId, this);
            mainWin.Page.Content = pfmp;
        }
        /// <summary>
        /// Returns when all four tiles still hold MainWindow.bfNoImage, compared by reference.
        /// Otherwise it writes a 1280×960 JPEG under a generated name in the current user's picture
        /// folder and lists it first.
        /// </summary>
        public void MergeSave()
        {
            if ((focus1.Source == MainWindow.bfNoImage) && (focus2.Source == MainWindow.bfNoImage) 
                && (focus3.Source == MainWindow.bfNoImage) && (focus4.Source == MainWindow.bfNoImage))
            {
                return;
            }
            string dirPath = CommonFun.GetCurUserPicPath(mainWin.mainViewModel.Id, mainWin.mainViewModel.Name);
            Model.Picture picture = new Model.Picture();
            picture.PicName = CommonFun.CreatFileName(".jpg");
            picture.PicFullName = dirPath + picture.PicName;

            // Each source is sent to MergeImages as its local file path, unescaped, so names with
            // spaces or Chinese letters still name the file. Empty tiles send the placeholder's
            // pack address, which names no file, so their quarter stays blank.
            CommonFun.MergeImages(new Uri(focus1.Source.ToString()).LocalPath, new Uri(focus2.Source.ToString()).LocalPath,
                 new Uri(focus3.Source.ToString()).LocalPath, new Uri(focus4.Source.ToString()).LocalPath,
                  picture.PicFullName, 1280, 960);
            System.Threading.Thread.Sleep(100);
            // Invoke runs on the UI thread and waits while the image list is selected and the new
            // picture is put at index 0.
            this.Dispatcher.Invoke(new Action(() =>
            {
                mainWin.ImageListPage.IsSelected = true;
                mainWin.mainViewModel.PicListBoxs.Insert(0, picture);
            }));
            mainWin.bIsEnabledUpdateUI = true;
        }

        private void fGrid1_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The text is read from the MsgTooltips2 resource each time the tooltip opens, so a
            // changed resource shows up the next time.
            pfmpModel.MsgTooltips = string.Format(System.Globalization.CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgTooltips2").ToString());
        }
    }
}
