/*
 * Shows the live camera preview in one large tile, and in four half-size tiles for four-screen
 * capture, each fitted to 16:9 inside its panel. StartPreview sizes both layouts. In DeviceMode 0
 * with no device found, it shows a driver message and stops. Otherwise it restarts the SDK preview
 * on Pre, sets the main window's buttons and video state, sets a device register bit chosen by
 * DevType, and hides the loading page after 1.5 s. DoFreeze and DoUnFreeze step the main window's
 * CurClickNum, freezing tiles one by one and merging them into one saved picture on the fifth
 * call.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace IntraoralCamera.View
{
    /// <summary>
    /// PageCapPre.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class PageCapPre : Page
    {
        MainWindow mainWin;
        /// <summary>
        /// Set by each constructor and cleared by Page_Unloaded, so static code can reach the page
        /// that is currently loaded.
        /// </summary>
        public static PageCapPre pageCapPre=null;
        public PageCapPre(MainWindow mainWindow)
        {
            InitializeComponent();
            mainWin = mainWindow;
            pageCapPre = this;
        }

        /// <summary>
        /// Fits oneSrceenPre to 16:9 and sizes Pre in physical pixels, using curRate = physical
        /// desktop width / WPF screen width, e.g. 2880 / 1920 = 1.5. A 1600×800 panel gives ReWidth
        /// 900 &gt; 800, so it is too wide: its width becomes 16·800/9 ≈ 1422.2 and Pre becomes
        /// 2133×1200. A 1600×1000 panel gives ReWidth 900, which fits, so its height becomes 900.
        /// </summary>
        private void initOneScreen()
        {
            double curRate = PrimaryScreen.DESKTOP.Width / SystemParameters.PrimaryScreenWidth;
            double iHeight = oneSrceenPre.ActualHeight;
            double iWidth = oneSrceenPre.ActualWidth;
            double ReWidth = 9.0 * iWidth / 16.0;
            double ReHeight = 16.0 * iHeight / 9.0;
            if (ReWidth > iHeight)
            {
                this.oneSrceenPre.Width = ReHeight;
                this.Pre.Width = (int)(ReHeight * curRate);
                this.Pre.Height = (int)(this.oneSrceenPre.ActualHeight * curRate);
            }
            else
            {
                this.oneSrceenPre.Height = ReWidth;
                // In other modes Pre keeps its size when the panel is limited by width.
                if (MainWindow.DeviceMode == 0)
                {
                    this.Pre.Width = (int)(this.oneSrceenPre.ActualWidth * curRate);
                    this.Pre.Height = (int)(ReWidth * curRate);
                }
            }
        }
        /// <summary>
        /// Same 16:9 fit, without DPI scaling, with each of Pre1–Pre4 set to half. The cast binds
        /// before the division, so ReHeight ≈ 1422.2 becomes 1422 / 2 = 711.
        /// </summary>
        private void initFourScreen()
        {             
            double iHeight  = fourSrceenPre.ActualHeight;
            double iWidth = fourSrceenPre.ActualWidth;
            double ReWidth = 9.0 * iWidth / 16.0;
            double ReHeight = 16.0 * iHeight / 9.0;
            if (ReWidth > iHeight)
            {
                this.fourSrceenPre.Width = ReHeight;
                this.Pre1.Width = (int)ReHeight/2;
                this.Pre1.Height = (int)this.fourSrceenPre.ActualHeight/2;
                this.Pre2.Width = (int)ReHeight/2;
                this.Pre2.Height = (int)this.fourSrceenPre.ActualHeight/2;
                this.Pre3.Width = (int)ReHeight/2;
                this.Pre3.Height = (int)this.fourSrceenPre.ActualHeight/2;
                this.Pre4.Width = (int)ReHeight/2;
                this.Pre4.Height = (int)this.fourSrceenPre.ActualHeight/2;
            }
            else
            {
                this.fourSrceenPre.Height = ReWidth;
                this.Pre1.Width = (int)this.fourSrceenPre.ActualWidth/2;
                this.Pre1.Height = (int)ReWidth/2;
                this.Pre2.Width = (int)this.fourSrceenPre.ActualWidth/2;
                this.Pre2.Height = (int)ReWidth/2;
                this.Pre3.Width = (int)this.fourSrceenPre.ActualWidth/2;
                this.Pre3.Height = (int)ReWidth/2;
                this.Pre4.Width = (int)this.fourSrceenPre.ActualWidth/2;
                this.Pre4.Height = (int)ReWidth/2;
            }
        }          

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            StartPreview();
        }

        /// <summary>
        /// Order matters: the temp path comes first because the frozen tiles are read from it
        /// later, then layout, then the device check, then the preview restart. MainWindow.DoPre
        /// calls it directly when the page is already in the Frame, where Loaded does not fire.
        /// </summary>
        public void StartPreview()
        {
            CaptureSDK.SetTempRootPath(CommonFun.GetTempRootPath());
            initOneScreen();
            initFourScreen();
            // With no device in DeviceMode 0, it hides the capture controls, shows the driver
            // message and returns before any preview starts.
            if (MainWindow.DeviceMode == 0 && !MainWindow.bHasDev)
            {
                try
                {
                    // MessageBoxManager is registered again after its OK caption is set from
                    // BtnOK, so the message box below uses that caption.
                    MessageBoxManager.Unregister();
                    MessageBoxManager.OK = Application.Current.TryFindResource("BtnOK").ToString();
                    MessageBoxManager.Register();
                    mainWin.SnapshotBtn.Visibility = Visibility.Hidden;
                    mainWin.FocusMarkBtn.Visibility = Visibility.Visible;
                    mainWin.FlipHBtn.Visibility = Visibility.Hidden;
                    mainWin.CloseFlipHBtn.Visibility = Visibility.Hidden;
                    mainWin.FlipVBtn.Visibility = Visibility.Hidden;
                    mainWin.CloseFlipVBtn.Visibility = Visibility.Hidden;
                    mainWin.MergeSaveBtn.Visibility = System.Windows.Visibility.Hidden;
                    mainWin.BackspaceBtn.Visibility = Visibility.Hidden;
                    if (MainWindow.DeviceMode == 0)
                    {
                        mainWin.FullScreenBtn.Visibility = Visibility.Hidden;
                        mainWin.FourSrceenBtn.Visibility = Visibility.Hidden;
                        mainWin.RecordBtn.Visibility = Visibility.Hidden;
                    }
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgDriverVerify").ToString()));
                    return;
                }
                catch
                {
                    // If anything above throws, for example a missing resource whose null ToString
                    // fails, the error is only logged and the method goes on to start the preview.
                    Evlarix.Common.Log.Error("检测设备出现异常!");
                }
            }
            // Stopping first makes a repeated call a restart. The same DeviceMode split chooses
            // the old or new SDK calls here, below and in Page_Unloaded.
            if (MainWindow.DeviceMode == 0)
            {
                CaptureSDK.StopPre();
            }
            else
            {
                CaptureSDK.StopPreNew();
            }
            MainWindow.lastVideoState = MainWindow.videoState;
            MainWindow.videoState = MainWindow.VideoState.Preview;
            if (MainWindow.DeviceMode == 0)
            {
                // Mode 0 passes only Pre.Handle; other modes pass Pre with the size that
                // initOneScreen set.
                CaptureSDK.StartPre(Pre.Handle);
            }
            else
            {
                CaptureSDK.StartPreNew(Pre, Pre.Width, Pre.Height);
            }
            // The 1500 ms wait runs on a separate thread so the UI thread stays free while the
            // preview starts.
            System.Threading.Thread thread = new System.Threading.Thread(DelayFun);
            thread.Start(1500);
            mainWin.SnapshotBtn.Visibility = Visibility.Visible;
            mainWin.FocusMarkBtn.Visibility = Visibility.Visible;
            mainWin.RecordBtn.Visibility = Visibility.Visible;
            mainWin.FlipHBtn.Visibility = Visibility.Visible;
            mainWin.CloseFlipHBtn.Visibility = Visibility.Hidden;
            mainWin.FlipVBtn.Visibility = Visibility.Visible;
            mainWin.CloseFlipVBtn.Visibility = Visibility.Hidden;
            mainWin.MergeSaveBtn.Visibility = System.Windows.Visibility.Hidden;
            mainWin.BackspaceBtn.Visibility = Visibility.Hidden;
            // Mode 0 hides Record and shows the full-screen and four-screen buttons; other modes
            // leave those two as they were.
            if (MainWindow.DeviceMode == 0)
            {
                mainWin.RecordBtn.Visibility = Visibility.Hidden;
                mainWin.FullScreenBtn.Visibility = Visibility.Visible;
                mainWin.FourSrceenBtn.Visibility = Visibility.Visible;
            }
            // DevType 1 writes LedOnValue outright and returns. Types 2 and 3 read the register
            // and, only if bit 0x20 is clear, write it back with that bit set and the other bits
            // kept; type 4 does the same with bit 0x08. Other types write nothing.
            if (MainWindow.DevType == 1)
            {
                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, ButtonAction.LedOnValue, MainWindow.dspTimeOut);
                return;
            }
            if ((MainWindow.DevType == 2) || (MainWindow.DevType == 3))
            {
                int led = CaptureSDK.ReadDsp(ButtonAction.IOStateAddress3, MainWindow.dspTimeOut);
                if ((led & 0x00000020) != 32)
                {
                    CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, led ^ 32, MainWindow.dspTimeOut);
                }
            }
            else if (MainWindow.DevType == 4)
            {
                int led = CaptureSDK.ReadDsp(ButtonAction.IOStateAddress3, MainWindow.dspTimeOut);
                if ((led & 0x00000008) != 8)
                {
                    CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, led ^ 8, MainWindow.dspTimeOut);
                }
            }
        }
       
        //延时处理loading页面
        public void DelayFun(object obj)
        {
            System.Threading.Thread.Sleep((int)obj);
            // Controls may only be touched on their dispatcher thread, so the UI change is queued
            // here.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                mainWin.loadingPage.Visibility = Visibility.Collapsed;
                mainWin.Page.Visibility = Visibility.Visible;
                mainWin.Page.InvalidateArrange();
                mainWin.Page.UpdateLayout();
            }));
        }

        /// <summary>
        /// Calls 1–4 freeze tiles 1–4 in turn. The fifth call resets CurClickNum to 0, merges temp
        /// 1.jpg–4.jpg into a new 1280×960 JPEG in the user's picture folder, lists it first,
        /// switches to FourSrceen, and then unfreezes with 0.
        /// </summary>
        public void DoFreeze()
        {
            mainWin.CurClickNum++;
            if (mainWin.CurClickNum >= 5)
            {
                mainWin.CurClickNum = 0;
                // UI updates stay off until the merged picture is listed.
                mainWin.bIsEnabledUpdateUI = false;
                string dirPath = CommonFun.GetCurUserPicPath(mainWin.mainViewModel.Id, mainWin.mainViewModel.Name);
                Model.Picture picture = new Model.Picture();
                picture.PicName = CommonFun.CreatFileName(".jpg");
                picture.PicFullName = dirPath + picture.PicName;
                System.IO.Directory.CreateDirectory(dirPath);
                string tmpPath = CommonFun.GetTempRootPath();
                CommonFun.MergeImages(tmpPath+"1.jpg", tmpPath + "2.jpg", tmpPath + "3.jpg", tmpPath + "4.jpg",
                      picture.PicFullName, 1280, 960);
                Evlarix.Common.Log.Information("MergeImages ok. path:" + picture.PicFullName);
                System.Threading.Thread.Sleep(100);
                // Invoke waits until the image list is selected and the picture sits at index 0.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    mainWin.ImageListPage.IsSelected = true;
                    mainWin.mainViewModel.PicListBoxs.Insert(0, picture);
                }));
                mainWin.bIsEnabledUpdateUI = true;
                MainWindow.lastVideoState = MainWindow.videoState;
                MainWindow.videoState = MainWindow.VideoState.FourSrceen;
            }
            // After a merge the counter is 0, so this branch unfreezes instead of freezing a sixth
            // tile.
            if (mainWin.CurClickNum == 0)
            {
                CaptureSDK.SetUnFreeze(0);
            }
            else
            {
                CaptureSDK.SetFreeze(mainWin.CurClickNum);
            }
        }
        /// <summary>
        /// Undoes the latest freeze: a count of 3 unfreezes tile 3 and leaves 2. At 0 nothing
        /// happens, so the count never goes negative.
        /// </summary>
        public void DoUnFreeze()
        {
            if (mainWin.CurClickNum > 0)
            {
                CaptureSDK.SetUnFreeze(mainWin.CurClickNum);
                mainWin.CurClickNum--;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the preview the way StartPreview started it.
            if (MainWindow.DeviceMode == 0)
            {
                CaptureSDK.StopPre();
            }
            else
            {
                CaptureSDK.StopPreNew();
            }
            // Drops the static reference so it no longer points at this unloaded page.
            pageCapPre = null;
        }
    }
}
