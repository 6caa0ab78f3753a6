/*
 * Runs the main window of a camera capture program: a live preview in a frame page, picture and
 * video lists for the current patient, a patient form, language, resolution and flip settings,
 * recording and snapshots. Control state lives in static fields, above all videoState,
 * lastVideoState, bIsEnabledDo and DevType, which the UI thread, thread-pool timers and short
 * worker threads all read and write. Worker code reaches controls only through Dispatcher.Invoke.
 * The constructor builds the view model lists and the combo boxes. SourceInitialized hooks WndProc
 * for global hotkeys, and Window_Loaded starts the SDK, the device check timer, the list refresh
 * timer and the first preview through DoPre.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

using IntraoralCamera.BottonAction;
using IntraoralCamera.Model;
using IntraoralCamera.View;
using Evlarix.Common;
using System.Windows.Threading;

namespace IntraoralCamera
{
    /// <summary>
    /// MainWindow.xaml 
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Taken from DataContext in the constructor with an "as" cast, so the XAML must set a
        /// MainViewModel there; otherwise it is null and the very next lines throw.
        /// </summary>
        public MainViewModel mainViewModel;
        /// <summary>
        /// WndProc sets one value per global hotkey: Enter 1, F8 2, F9 4, F10 8, F11 16, F12 32,
        /// and 0 for Key.None. Nothing in this class reads it.
        /// </summary>
        public static int key_state = 0;
        //WifiDevie设备标识
        public static int DeviceMode = 0;

        /// <summary>
        /// The order matters: LanguageItemsInfo takes each Key from this list by index 0 to 14. A
        /// new language needs an entry here and a matching line there.
        /// </summary>
        List<String> langs = new List<String>() { "zh-CN", "en-US", "de-DE", "ar-SA" , "fa-IR", 
            "ru-RU", "fr-FR", "ko-KR", "pt-PT", "ja-JP", "th-TH", "tr-TR", "es-ES" , "it-IT" , "vi-VN"};

        /// <summary>
        /// The UI mode shared by every handler. Most actions first check it: DoPre, DoRecord,
        /// DoSnapshot, the four-screen and full-screen buttons, the thumbnail clicks and the
        /// hotkeys. The delete dialogs set DelConfirm and then put back the value they found.
        /// </summary>
        public enum VideoState
        {
            None = 0,
            Recording,
            Preview,
            ImageView,
            Playing,
            ImageList,
            VideoList,
            FourSrceen,
            FocusMark,
            DelConfirm,
            DelWatting,
            FullScreen
        }
        /// <summary>
        /// The numeric values go unchanged to CaptureSDK.SetIFlip. SetHFlip and SetVFlip combine
        /// into HVFlip, and the Close methods split it again.
        /// </summary>
        public enum FlipState
        {
            HVFlip = -1,
            VFlip = 0,
            HFlip = 1,
            None = 100
        }
        /// <summary>
        /// Cleared by the first CheckDevDo call that finds a device. Until then a lost device never
        /// closes the program.
        /// </summary>
        public static bool bFirstStart = true;
        /// <summary>
        /// Despite its name, this holds the DevType value from before the latest successful check.
        /// After two detections of the same camera in a row, it equals that camera's type.
        /// </summary>
        public static int lastDevindex = -1;
        /// <summary>
        /// F7 sets this to true and F6 to false. While it is false, losing a SELSARA_A9W device
        /// closes the program, and while it is true, finding one does not restart the preview.
        /// </summary>
        public static bool bHandleSleep = true;
        public static bool bHasDev = true;
        /// <summary>
        /// A guard for DoPre and DoRecord. DoRecord clears it while a recording starts, and every
        /// exit path from DoRecord, stopRecord or a missing device sets it back to true.
        /// </summary>
        public static bool bIsEnabledDo = true;
        /// <summary>
        /// System.Threading.Timer can start a new callback while the previous one is still running.
        /// This lock keeps CheckDevDo calls one at a time, so the device state fields are not
        /// changed by two callbacks at once.
        /// </summary>
        private static readonly object checkDevLock = new object();
        public static MainWindow.VideoState videoState = MainWindow.VideoState.None;
        public static MainWindow.VideoState lastVideoState = MainWindow.VideoState.None;
        /// <summary>
        /// Carries the arguments for DelPicFun and DelVideoFun through the single object parameter
        /// of ParameterizedThreadStart. Being a struct, it is boxed there. DoDeleteVideo leaves
        /// mainWin and picture unset.
        /// </summary>
        struct DelObj
        {
            public MainWindow mainWin;
            public MainViewModel mainViewModel;
            public Picture picture;
            public Video video;
        }
        /// <summary>
        /// Held in a static field so the delegate given to CaptureSDK.SetOnMousePressCallbackFunc
        /// stays reachable. A delegate passed only as an argument could be garbage collected while
        /// native code still calls it.
        /// </summary>
        private static CaptureSDK.OnMousePressCallBack onMousePressCallBack;

        /// <summary>
        /// Compared with the ev argument in onMousePressCallBackFunc. Any other event code is
        /// ignored there.
        /// </summary>
        private const int EVENT_LBUTTONUP = 0x0004;
        //热键消息类型
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Set back to 0 when DoPre leaves four-screen mode. Nothing else in this class touches it.
        /// </summary>
        public int CurClickNum = 0;
        /// <summary>
        /// ButtonCommandThreadState is set to true inside ButtonCommand and cleared by
        /// UnRegButtonCommand. RegButtonCommand starts a new thread only while it is false.
        /// </summary>
        public static Thread ButtonCommandThread = null;
        public static bool ButtonCommandThreadState = false;
        /// <summary>
        /// The time of the last DoRecord call that passed the debounce check. Window_Loaded sets
        /// it, so recording cannot start in the first second after loading.
        /// </summary>
        public static TimeSpan LastTimeSpan;
        public static TimeSpan Device_LastTimeSpan;
        /// <summary>
        /// Used in three ways: as the period of the device check, list refresh and record timers,
        /// and as the 1000 ms debounce in DoRecord.
        /// </summary>
        public const int SpanMilles = 1000;
        /// <summary>
        /// Holds devInfo.type from the latest successful CaptureSDK.CheckDev. It is set to
        /// EquipmentType.None when no device is found. ButtonCommand and the DSP register writes
        /// branch on it.
        /// </summary>
        public static int DevType = 0;
        public static FlipState flipState = FlipState.None;
        public static bool isPreBtnClicked = false;
        /// <summary>
        /// Loaded once with IgnoreImageCache and OnLoad, so the whole image is decoded at creation.
        /// The four pfmp_oldSource fields below all start out as this image.
        /// </summary>
        public static readonly BitmapFrame bfNoImage = BitmapFrame.Create(new Uri("pack://application:,,,/skin/image/noImage.jpg"), BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.OnLoad);
        public static ImageSource pfmp_oldSource1 = bfNoImage;
        public static ImageSource pfmp_oldSource2 = bfNoImage;
        public static ImageSource pfmp_oldSource3 = bfNoImage;
        public static ImageSource pfmp_oldSource4 = bfNoImage;

        /// <summary>
        /// Reset each time DoPre opens a new preview page.
        /// </summary>
        public static TimeSpan CameraOpenTimeSpan = new TimeSpan(DateTime.Now.Ticks);
        /// <summary>
        /// Set on every CheckDevDo call that finds no device. The next call that finds one, while
        /// videoState is None, clears it and restarts the preview.
        /// </summary>
        public static bool reloadFlag = false;
        public static DelConfirmView dfvPic = null;
        public static DelConfirmView dfvVideo = null;//删除确认对话框
        public static  int  buttonLongDownTime  = 1000;
        /// <summary>
        /// The timeout passed to every CaptureSDK.ReadDsp and WriteDsp call in this window.
        /// </summary>
        public static  int  dspTimeOut = 100;
        public static bool IsDoAction = false;

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so OnTimer may set recordTimeLable directly.
        /// The two System.Threading timers below call back on pool threads and have to go through
        /// Dispatcher.Invoke instead.
        /// </summary>
        private DispatcherTimer recordTime;
        private Thread CheckDevThread;
        private System.Threading.Timer CheckDevTimer;
        private System.Threading.Timer UpdateUITimer;

        /// <summary>
        /// The native window handle exists only from SourceInitialized onward, so the message hook
        /// and hotkey registration happen here and not in the constructor. hwnd is kept for
        /// Window_StateChanged, which registers the hotkeys again when the window is minimized or
        /// restored.
        /// </summary>
        public void win_SourceInitialized(object sender, EventArgs e)
        {
            hwnd = new WindowInteropHelper(this).Handle;
            HwndSource source = HwndSource.FromHwnd(hwnd);
            source.AddHook(new HwndSourceHook(WndProc));
            CommonFun.RegAllHotKey(hwnd);
        }

        /// <summary>
        /// The order matters. The database comes first. InitializeComponent must run before any
        /// named control is used. The view model lists must exist before anything fills them.
        /// LanguageItemsInfo must fill languageItems before LanguageInfo searches it.
        /// </summary>
        public MainWindow()
        {
            if (CommonFun.IsAdministrator())
            {
                Log.Information("管理员权限!");
            }
            else
            {
                Log.Information("非管理员权限!");
            }
            
            CommonFun.SystemDBInit();
            Log.Information("数据库文件初始化完成.");

            // The radio matching the loaded DeviceMode is checked. RadioButton_Checked does
            // nothing when the checked radio already matches DeviceMode, so nothing is saved here.
            InitializeComponent();
            (DeviceMode == 0 ? usbRadio : wifireRadio).IsChecked = true;

            WindowState = WindowState.Maximized;

            FullScreenManager.RepairWpfWindowFullScreenBehavior(this);

            mainViewModel = DataContext as MainViewModel;
            // Both collections are created empty here. PicListBoxsInit and VideoListBoxsInit call
            // Clear on them, so they must exist before Window_Loaded or SetCurPatient runs.
            mainViewModel.PicListBoxs = new ObservableCollection<Picture>();
            mainViewModel.VideoListBoxs = new ObservableCollection<Video>();

            CombSexDataInfo();

            LanguageItemsInfo();
            LanguageInfo();
            Log.Information("设置语言文件完成.");

            ResolutionItemsInfo();
            // Selects index 0, the 1280*720 entry added first by ResolutionItemsInfo.
            ResolutionInfo();

            //init
            SourceInitialized += new System.EventHandler(win_SourceInitialized);

            // In WiFi mode the full-screen and four-screen buttons stay hidden from the start.
            // FourSrceenBtn_Click and DoPre also show those buttons only when DeviceMode is 0.
            if (DeviceMode == 1)
            {
                this.FullScreenBtn.Visibility = Visibility.Hidden;
                this.FourSrceenBtn.Visibility = Visibility.Hidden;
            }
            mainViewModel.Version = "Ver " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Log.Information("显示版本.");

            
        }

        //注册全局atn按键事务
        public void RegButtonCommand()
        {
            // The flag is set inside ButtonCommand on the new thread, not here. A thread counts as
            // running only once ButtonCommand has reached its branch.
            if (!ButtonCommandThreadState)
            {
                ButtonCommandThread = new Thread(new ThreadStart(ButtonCommand));
                ButtonCommandThread.Start();
                Log.Verbose("command thread start.");
            }
            else
            {
                Log.Verbose("command thread is running.");
            }
        }

        /// <summary>
        /// Only clears the flag. The thread is neither joined nor aborted here, and a later
        /// RegButtonCommand may start another one.
        /// </summary>
        public void UnRegButtonCommand()
        {
            ButtonCommandThreadState = false;
            Log.Verbose("command thread exit.");
        }

        /// <summary>
        /// Keys 0 and 1 match the Sex values LabSexDataInfo reads, with 0 shown as male.
        /// LanguageChange calls this again, so the texts follow the new language. combSex is reset
        /// to male each time.
        /// </summary>
        private void CombSexDataInfo()
        {
            Dictionary<int, string> sexs = new Dictionary<int, string>();
            sexs.Add(0, Application.Current.TryFindResource("LabMale").ToString());
            sexs.Add(1, Application.Current.TryFindResource("LabFemale").ToString());
            mainViewModel.SexDic = sexs;
            combSex.SelectedIndex = 0;
        }


        /// <summary>
        /// Any Sex other than 0 shows the female label. Because the text is read from the current
        /// resources, LanguageChange calls this after a language switch.
        /// </summary>
        public void LabSexDataInfo()
        {
            object mVal = TryFindResource("LabMale");
            object fVal = TryFindResource("LabFemale");
            labSex.Content = mainViewModel.Sex == 0 ? mVal : fVal;
        }
        /// <summary>
        /// Only USB mode (DeviceMode 0) starts the SDK and the device check timer, whose due time
        /// of 0 runs the first check at once. The list refresh timer starts in both modes, first
        /// after 500 ms. The loading overlay stays up until DelayFun, started by DoPre, hides it.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)

        {
            if (DeviceMode == 0)
            {
                CaptureSDK.InitSdk();
                try
                {
                    //Open dev check timer.
                    CheckDevTimer = new System.Threading.Timer(new System.Threading.TimerCallback(CheckDevDo), this, 0, SpanMilles);
                }
                catch (Exception)
                {
                    Log.Information("CheckDevTimer || UpdateUITimer  Create Fail!");
                }
            }
            //Open update ui timer.
            UpdateUITimer = new System.Threading.Timer(new System.Threading.TimerCallback(UpdateUIDo), this, 500, SpanMilles);

            // The page frame stays hidden behind the loading overlay until DelayFun shows it
            // again, about 1.7 s after DoPre starts the preview.
            loadingPage.Visibility = Visibility.Visible;
            Page.Visibility = Visibility.Hidden;
            LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            PicListBoxsInit(CommonFun.GetCurUserPicPath(mainViewModel.Id, mainViewModel.Name));
            Log.Information("图像列表初始化完成.");

            VideoListBoxsInit(CommonFun.GetCurUserVideoPath(mainViewModel.Id, mainViewModel.Name));
            Log.Information("视频列表初始化完成.");

            // Registered before DoPre, so a click that ends full screen is never missed.
            onMousePressCallBack = new CaptureSDK.OnMousePressCallBack(onMousePressCallBackFunc);
            CaptureSDK.SetOnMousePressCallbackFunc(onMousePressCallBack);

            DoPre();

            //recordTime
            recordTime = new System.Windows.Threading.DispatcherTimer();
            recordTime.Interval = new TimeSpan(0, 0, 0, 1);//设定每隔1s执行
            recordTime.Tick += new EventHandler(OnTimer);
            recordTime.IsEnabled = true;//这里要加上，告诉计时器可以opreation变量中获取中设定事件方法
            recordTime.Start();//开始执行计时器
        }

        /// <summary>
        /// Acts only on a left-button release while in FullScreen. It shows this window again,
        /// passes the Pre control's handle to CaptureSDK.SetParentHwnd with 0, and makes Pre
        /// visible. This undoes FullScreenBtn_Click. Unlike the Escape hotkey, it sets
        /// lastVideoState to Preview rather than keeping FullScreen.
        /// </summary>
        private void onMousePressCallBackFunc(int ev,
                                                                    int x,
                                                                    int y,
                                                                    int flags,
                                                                    IntPtr param)
        {
            if (ev == EVENT_LBUTTONUP)
            {
                if (videoState == VideoState.FullScreen)
                {
                    this.Show();

                    IntraoralCamera.View.PageCapPre tmpPageCap = (IntraoralCamera.View.PageCapPre)Page.Content;
                    IntPtr preHandle = tmpPageCap.Pre.Handle;
                    CaptureSDK.SetParentHwnd(tmpPageCap.Pre.Handle, 0);
                    tmpPageCap.Pre.Visible = true;
                    
                    lastVideoState = VideoState.Preview;
                    videoState = VideoState.Preview;
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread each second. The folder paths are built there, and the rest runs
        /// on the UI thread through Invoke. Only the list on the selected tab is checked. It is
        /// rebuilt when the count of matching files on disk differs from the list count. For
        /// example, 5 .jpg files against 4 items rebuilds the list, while 4 files with a different
        /// name set does not.
        /// </summary>
        public static void UpdateUIDo(Object obj)
        {
            MainWindow mainWin = obj as MainWindow;
            string videoPath = CommonFun.GetCurUserVideoPath(mainWin.mainViewModel.Id, mainWin.mainViewModel.Name);
            string picPath = CommonFun.GetCurUserPicPath(mainWin.mainViewModel.Id, mainWin.mainViewModel.Name);

            mainWin.Dispatcher.Invoke(new Action(() =>
            {
                if (mainWin.VideoListPage.IsSelected)
                {
                    int fileNum = 0;
                    try
                    {
                        fileNum = CommonFun.GetFileCount(videoPath, ".mp4");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                    }
                    // The bIsEnabledUpdateUI condition skips the rebuild while Snapshot is adding
                    // its own entry. Otherwise the rebuild could clear the list at the same
                    // moment.
                    if ((mainWin.mainViewModel.VideoListBoxs.Count != fileNum) && true == mainWin.bIsEnabledUpdateUI)
                    {
                        mainWin.VideoListBoxsInit(CommonFun.GetCurUserVideoPath(mainWin.mainViewModel.Id, mainWin.mainViewModel.Name));
                    }
                }
                else if (mainWin.ImageListPage.IsSelected)
                {

                    int fileNum = 0;
                    try
                    {
                        // Only the picture folder is created here. A missing video folder just
                        // leaves the count at 0.
                        if (!Directory.Exists(picPath))
                        {
                            Directory.CreateDirectory(picPath);
                        }
                        fileNum = CommonFun.GetFileCount(picPath, ".jpg");
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                    }

                    if ((mainWin.mainViewModel.PicListBoxs.Count != fileNum) && true == mainWin.bIsEnabledUpdateUI)
                    {
                        mainWin.PicListBoxsInit(CommonFun.GetCurUserPicPath(mainWin.mainViewModel.Id, mainWin.mainViewModel.Name));
                    }
                }
            }));

            Log.Verbose("update list thread exit.");
        }

        /// <summary>
        /// A missing device stops recording, hides the capture buttons, stops the preview and the
        /// button thread, and sets reloadFlag. A found device records its type and, if reloadFlag
        /// is set and the state is None, restarts the preview. Each call runs under checkDevLock.
        /// </summary>
        public static void CheckDevDo(Object obj)
        {
            lock (checkDevLock)
            {
                MainWindow mainWin = obj as MainWindow;
                CaptureSDK.tagDevInfo devInfo = new CaptureSDK.tagDevInfo();
                CaptureSDK.CheckDev(ref devInfo);
                //未检测到视频设备
                if (0 > devInfo.index)
                {
                    // Recording is stopped before the buttons are hidden. The return inside this
                    // lambda ends only the lambda, not CheckDevDo.
                    mainWin.Dispatcher.Invoke(new Action(() =>
                    {
                        if (videoState == VideoState.Recording)
                        {
                            mainWin.DoRecord();
                        }
                        //隐藏按钮
                        mainWin.RecordBtn.Visibility = Visibility.Collapsed;
                        mainWin.SnapshotBtn.Visibility = Visibility.Collapsed;
                        mainWin.FocusMarkBtn.Visibility = Visibility.Visible;
                        mainWin.FourSrceenBtn.Visibility = Visibility.Collapsed;
                        mainWin.BackspaceBtn.Visibility = Visibility.Collapsed;

                        mainWin.FlipHBtn.Visibility = Visibility.Collapsed;
                        mainWin.CloseFlipHBtn.Visibility = Visibility.Collapsed;
                        mainWin.FlipVBtn.Visibility = Visibility.Collapsed;
                        mainWin.CloseFlipVBtn.Visibility = Visibility.Collapsed;
                        mainWin.MergeSaveBtn.Visibility = Visibility.Collapsed;
                        mainWin.FullScreenBtn.Visibility = Visibility.Collapsed;

                        return;
                    }));

                    // Picture view, video playing and focus marking keep their state, since they
                    // show stored files. Every other state is saved in lastVideoState and set to
                    // None. The found-device branch waits for that None before it restarts the
                    // preview.
                    if (videoState != VideoState.FocusMark && videoState != VideoState.ImageView && videoState != VideoState.Playing)
                    {
                        lastVideoState = videoState;
                        videoState = VideoState.None;
                    }

                    DevType = (int)EquipmentType.None;
                    bIsEnabledDo = true;
                    bHasDev = false;
                     // The program closes only when four things hold: a device has been found
                     // before, F6 was the last of F6 and F7, and the type before the last
                     // detection was SELSARA_A9W. StartKiller gets 3000 and this window, and the
                     // message comes before Close.
                     mainWin.Dispatcher.Invoke(new System.Action(() =>
                    {
                        CaptureSDK.StopPre();
                        mainWin.UnRegButtonCommand();
                        if (!bFirstStart && !bHandleSleep && lastDevindex == (int)EquipmentType.SELSARA_A9W)
                        {
                            CommonFun.StartKiller(3000, mainWin);
                            MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgHandleBreak").ToString()));
                            mainWin.Close();
                        }
                    }));
                    Log.Verbose("no dev.StopPre");
                    reloadFlag = true;
                }
                else
                {
                    // lastDevindex takes the old DevType before DevType is overwritten. After a
                    // second detection of the same camera, both hold its type.
                    bFirstStart = false;    
                    lastDevindex = DevType;
                    DevType = devInfo.type;
                    bHasDev = true;
                    Log.Verbose("检测到设备类型DevType=" + DevType.ToString());
                    // A restart happens only after a loss (reloadFlag) and only in None, so a
                    // camera that returns during picture view or focus marking leaves that page
                    // alone. isPreBtnClicked stays true until DelayFun clears it.
                    if (reloadFlag && videoState == VideoState.None)
                    {
                        reloadFlag = false;
                        isPreBtnClicked = true;


                        mainWin.Dispatcher.Invoke(new System.Action(() =>
                        {
                            CaptureSDK.StopPre();
                            // Any type other than SELSARA_A9W restarts the preview. A SELSARA_A9W
                            // restarts it only while bHandleSleep is false, that is, after F6.
                            if (DevType != (int)EquipmentType.SELSARA_A9W || (DevType == (int)EquipmentType.SELSARA_A9W && !bHandleSleep))
                            {
                                mainWin.DoPre();
                            }
                        }));


                    }
                }
            }
            Log.Verbose("check dev thread exit.");
        }

        /// <summary>
        /// The order matters. The button thread flag is cleared, then the device timer is disposed.
        /// Timer.Dispose() does not wait for a callback already running, and the 100 ms pause comes
        /// before StopPre. The UI timers stop, and the states are reset before Close ends in
        /// Window_Closed.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {

            UnRegButtonCommand();

            if (DeviceMode == 0)
            {
               
                if(CheckDevTimer !=null)
                {
                    CheckDevTimer.Dispose();
                    Thread.Sleep(100);
                    CaptureSDK.StopPre();
                }

            }
            recordTime.Tick -= new EventHandler(OnTimer);
            recordTime.Stop();

            UpdateUITimer.Dispose();

            lastVideoState = VideoState.None;
            videoState = VideoState.None;
            Close();
        }
        /// <summary>
        /// Toggles between Normal and Maximized. A Minimized window counts as not Normal, so this
        /// sets it to Normal.
        /// </summary>
        private void maxButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState.Normal == (System.Windows.WindowState)WindowState)
            {
                WindowState = System.Windows.WindowState.Maximized;
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
            }
        }

        private void mniButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The flag is set even when the preview is already open. DelayFun clears it after a new
        /// preview page has been shown.
        /// </summary>
        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            isPreBtnClicked = true;
            if (videoState != VideoState.Preview)
            {
                DoPre();
            }
        }

        private void RecordBtn_Click(object sender, RoutedEventArgs e)
        {
            DoRecord();
        }

        private void SnapshotBtn_Click(object sender, RoutedEventArgs e)
        {
            DoSnapshot();
        }

        /// <summary>
        /// The first press in Preview swaps to the four-pane layout and gives the four pane handles
        /// to CaptureSDK.SetFourScreen. Presses while already in FourSrceen call the page's
        /// DoFreeze, and BackspaceBtn_Click calls DoUnFreeze. DoPre goes back to one pane.
        /// </summary>
        private void FourSrceenBtn_Click(object sender, RoutedEventArgs e)
        {
            if (videoState == VideoState.Preview)
            {
                IntraoralCamera.View.PageCapPre tmpPageCap = (IntraoralCamera.View.PageCapPre)Page.Content;

                tmpPageCap.oneSrceenPre.Visibility = Visibility.Hidden;
                tmpPageCap.fourSrceenPre.Visibility = Visibility.Visible;
                CaptureSDK.SetFourScreen(tmpPageCap.Pre1.Handle, tmpPageCap.Pre2.Handle, tmpPageCap.Pre3.Handle, tmpPageCap.Pre4.Handle);
                videoState = VideoState.FourSrceen;
                lastVideoState = VideoState.FourSrceen;

                RecordBtn.Visibility = Visibility.Collapsed;
                SnapshotBtn.Visibility = Visibility.Collapsed;
                FocusMarkBtn.Visibility = Visibility.Visible;

                MergeSaveBtn.Visibility = Visibility.Collapsed;
                BackspaceBtn.Visibility = Visibility.Visible;
                if (DeviceMode == 0)
                {
                    FourSrceenBtn.Visibility = Visibility.Visible;
                    FullScreenBtn.Visibility = Visibility.Collapsed;
                }
            }
            else if (videoState == VideoState.FourSrceen)
            {
                IntraoralCamera.View.PageCapPre tmpPageCap = (IntraoralCamera.View.PageCapPre)Page.Content;
                tmpPageCap.DoFreeze();
            }
        }

        private void BackspaceBtn_Click(object sender, RoutedEventArgs e)
        {
            if (videoState == VideoState.FourSrceen)
            {
                IntraoralCamera.View.PageCapPre tmpPageCap = (IntraoralCamera.View.PageCapPre)Page.Content;

                tmpPageCap.DoUnFreeze();
            }
        }

        /// <summary>
        /// Before leaving the live view, an active recording is stopped. The device register at
        /// IOStateAddress3 is then written, depending on DevType. For ARI_Z1 it gets LedOffValue.
        /// For IOCA_Key3 or IOCA_Key5, bit 0x20 is cleared by XOR only if it is set: a read of 45
        /// writes 45^32 = 13, and a read of 13 writes nothing. For ATS_Key3 the same is done with
        /// bit 0x8.
        /// </summary>
        private void FocusMarkBtn_Click(object sender, RoutedEventArgs e)
        {
            if (videoState == VideoState.Recording)
            {
                DoRecord();
            }
            if (videoState == VideoState.Preview || videoState == VideoState.FourSrceen)
            {
                try
                {
                    if ((int)EquipmentType.ARI_Z1 == DevType)
                    {
                        CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, ButtonAction.LedOffValue, dspTimeOut);
                    }
                    else if ((int)EquipmentType.IOCA_Key3 == DevType
                        || (int)EquipmentType.IOCA_Key5 == DevType)
                    {
                        int v = CaptureSDK.ReadDsp((int)ButtonAction.IOStateAddress3, dspTimeOut);
                        if ((v & 32) == 32)
                        {
                            CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, v ^ 32, dspTimeOut);
                        }
                    }
                    else if ((int)EquipmentType.ATS_Key3 == DevType)
                    {
                        int v = CaptureSDK.ReadDsp((int)ButtonAction.IOStateAddress3, dspTimeOut);
                        if ((v & 0x8) == 0x8)
                        {
                            CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, v ^ 8, dspTimeOut);
                        }
                    }


                }
                catch (Exception e1)
                {
                    Log.Error(e1.Message);
                }

            }

            // Drops the newest journal entry, so the frame's back stack does not keep the page
            // being replaced.
            if (Page.NavigationService.CanGoBack)
            {
                Page.NavigationService.RemoveBackEntry();
            }


            Page.Content = new PageFocusMarkPre(this);
            lastVideoState = VideoState.FocusMark;
            videoState = VideoState.FocusMark;
        }

        /// <summary>
        /// In picture view, the item under CurPicSelectIndex is deleted, after a range check so
        /// that -1 or a stale index deletes nothing. Anywhere else the item is the Picture bound to
        /// the clicked Image.
        /// </summary>
        private void DeletePicItem_Click(object sender, RoutedEventArgs e)
        {
            if (videoState == VideoState.ImageView)
            {
                if (mainViewModel.CurPicSelectIndex >= 0 && mainViewModel.CurPicSelectIndex < mainViewModel.PicListBoxs.Count)
                {
                    DoDeletePic(mainViewModel.PicListBoxs[mainViewModel.CurPicSelectIndex]);
                }
            }
            else
            {
                Picture picture = ((Image)sender).DataContext as Picture;
                DoDeletePic(picture);
            }
        }

        private void DeleteVideoItem_Click(object sender, RoutedEventArgs e)
        {
            Video video = ((Image)sender).DataContext as Video;
            DoDeleteVideo(video);
        }

        private void ManagerPatientBtn_Click(object sender, RoutedEventArgs e)
        {

            PatientManagerView patientManagerView = new PatientManagerView(this);
            patientManagerView.ShowDialog();
        }

        /// <summary>
        /// Switches the patient panel from labels to inputs. The new ID comes from
        /// CommonFun.GetMaxID and is shown in labNewID, which SavePatientBtn_Click parses. The old
        /// description is kept for CancelAddBtn_Click. While SavePatientBtn is visible,
        /// RtbDescription_LostFocus does not save.
        /// </summary>
        private void AddPatientBtn_Click(object sender, RoutedEventArgs e)
        {
            AddPatientBtn.Visibility = Visibility.Hidden;
            SavePatientBtn.Visibility = Visibility.Visible;
            CancelAddBtn.Visibility = Visibility.Visible;
            labName.Visibility = Visibility.Hidden;
            labSex.Visibility = Visibility.Hidden;
            labAge.Visibility = Visibility.Hidden;
            labPhone.Visibility = Visibility.Hidden;
            labAdress.Visibility = Visibility.Hidden;
            txtName.Visibility = Visibility.Visible;
            combSex.Visibility = Visibility.Visible;
            txtAge.Visibility = Visibility.Visible;
            txtPhone.Visibility = Visibility.Visible;
            txtAdress.Visibility = Visibility.Visible;

            labNewID.Content = CommonFun.GetMaxID();
            txtName.Text = "";
            txtAge.Text = "";
            txtPhone.Text = "";
            txtAdress.Text = "";
            oldRtbDescription = rtbDescription.Text;
            rtbDescription.Text = "";
        }

        /// <summary>
        /// The checks run in order: name, then age, then phone. The first one that fails shows its
        /// message and returns, so the form stays open with its text. For the phone, "1-2" passes
        /// while "12" (too short) and "-12" (starts with a dash) fail. For the age, "030" passes
        /// and is stored as 30.
        /// </summary>
        private void SavePatientBtn_Click(object sender, RoutedEventArgs e)
        {
            string name = txtName.Text;
            if (txtName.Text == "")
            {
                try
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgNameVerify").ToString()));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
                return;
            }

            // Age must be one or more digits with nothing else in the field, and fit an int.
            Regex ageReg = new Regex(@"^[\d]+$");
            // TryParse catches what the regex allows but an int cannot hold. "99999999999" matches
            // the regex yet fails here.
            if (!ageReg.IsMatch(txtAge.Text) || !int.TryParse(txtAge.Text, out int age))
            {
                try
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgAgeVerify").ToString()));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
                return;
            }

            // Phone must be at least three characters of digits and dashes, with the first and last
            // being digits.
            Regex phoneReg = new Regex(@"^[\d]+[\d-]+[\d]+$");
            string phone = txtPhone.Text;
            if (!phoneReg.IsMatch(phone))
            {
                try
                {
                    MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgPhoneVerify").ToString()));
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message);
                }
                return;
            }

            // The ID is the one shown by AddPatientBtn_Click, not read again from the database.
            int id = int.Parse(labNewID.Content.ToString());
            int sex = combSex.SelectedIndex;

            Patient patient = new Patient();
            patient.Id = id;
            patient.Name = name;
            patient.Age = age;
            patient.Sex = sex;
            patient.Phone = phone;
            patient.Adress = txtAdress.Text;
            patient.Description = rtbDescription.Text;

            // The form returns to label mode whether or not the add succeeds. On failure the
            // current patient stays unchanged.
            if (CommonFun.AddPatient(patient))
            {
                SetCurPatient(patient);
                Log.Information("Add Patient ok");
            }
            else
            {
                Log.Error("Add Patient Error");
            }

            LabSexDataInfo();

            AddPatientBtn.Visibility = Visibility.Visible;
            SavePatientBtn.Visibility = Visibility.Hidden;
            CancelAddBtn.Visibility = Visibility.Hidden;
            labName.Visibility = Visibility.Visible;
            labSex.Visibility = Visibility.Visible;
            labAge.Visibility = Visibility.Visible;
            labPhone.Visibility = Visibility.Visible;
            labAdress.Visibility = Visibility.Visible;

            txtName.Visibility = Visibility.Hidden;
            combSex.Visibility = Visibility.Hidden;
            txtAge.Visibility = Visibility.Hidden;
            txtPhone.Visibility = Visibility.Hidden;
            txtAdress.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Makes the patient the current one: the patient fields and the picture and video lists
        /// follow it.
        /// </summary>
        public void SetCurPatient(Patient patient)
        {
            mainViewModel.Id = patient.Id;
            mainViewModel.Name = patient.Name;
            mainViewModel.Age = patient.Age;
            mainViewModel.Sex = patient.Sex;
            mainViewModel.Description = patient.Description;
            mainViewModel.Phone = patient.Phone;
            mainViewModel.Adress = patient.Adress;
            // The folders come from Id and Name together, so the same person under another ID or
            // name gets separate lists.
            PicListBoxsInit(CommonFun.GetCurUserPicPath(mainViewModel.Id, mainViewModel.Name));
            VideoListBoxsInit(CommonFun.GetCurUserVideoPath(mainViewModel.Id, mainViewModel.Name));
        }

        /// <summary>
        /// Only the description is restored. The input fields keep their text until the next
        /// AddPatientBtn_Click clears them.
        /// </summary>
        private void CancelAddBtn_Click(object sender, RoutedEventArgs e)
        {
            AddPatientBtn.Visibility = Visibility.Visible;
            SavePatientBtn.Visibility = Visibility.Hidden;
            CancelAddBtn.Visibility = Visibility.Hidden;
            labName.Visibility = Visibility.Visible;
            labSex.Visibility = Visibility.Visible;
            labAge.Visibility = Visibility.Visible;
            labPhone.Visibility = Visibility.Visible;
            labAdress.Visibility = Visibility.Visible;

            txtName.Visibility = Visibility.Hidden;
            combSex.Visibility = Visibility.Hidden;
            txtAge.Visibility = Visibility.Hidden;
            txtPhone.Visibility = Visibility.Hidden;
            txtAdress.Visibility = Visibility.Hidden;

            rtbDescription.Text = oldRtbDescription;
        }
        /// <summary>
        /// Set by AddPatientBtn_Click and read only by CancelAddBtn_Click.
        /// </summary>
        string oldRtbDescription;
        private void RtbDescription_LostFocus(object sender, RoutedEventArgs e)
        {
            // Nothing is saved while no patient ID is shown, nor while the add form is open: the
            // text then belongs to the new patient, and SavePatientBtn_Click stores it.
            if (labID.Content.ToString() == "" || SavePatientBtn.Visibility == Visibility.Visible)
            {
                return;
            }
            try
            {
                // int.Parse throws if labID holds no number. The catch below logs that, and
                // nothing is saved.
                if (CommonFun.UpdatePatient(int.Parse(labID.Content.ToString()), rtbDescription.Text))
                {
                    Log.Information("Update Patient ok");
                }
                else
                {
                    Log.Error("Update Patient Error");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }


        /// <summary>
        /// A double click always opens the picture. A single click opens it everywhere but focus
        /// marking, where single clicks only select. Live capture is left first: recording is
        /// stopped and the same register bits are cleared as in FocusMarkBtn_Click, before
        /// PagePicPre replaces the frame content.
        /// </summary>
        private void ThrumbImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 || (e.ClickCount == 1 && videoState != VideoState.FocusMark))
            {

                if (videoState == VideoState.Recording)
                {
                    DoRecord();
                }

                if (videoState == VideoState.Preview || videoState == VideoState.FourSrceen)
                {
                    try
                    {
                        if ((int)EquipmentType.ARI_Z1 == DevType)
                        {
                            CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, ButtonAction.LedOffValue, dspTimeOut);
                        }
                        else if ((int)EquipmentType.IOCA_Key3 == DevType
                            || (int)EquipmentType.IOCA_Key5 == DevType)
                        {
                            int v = CaptureSDK.ReadDsp((int)ButtonAction.IOStateAddress3, dspTimeOut);
                            if ((v & 32) == 32)
                            {
                                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, v ^ 32, dspTimeOut);
                            }
                        }
                        else if ((int)EquipmentType.ATS_Key3 == DevType)
                        {
                            int v = CaptureSDK.ReadDsp((int)ButtonAction.IOStateAddress3, dspTimeOut);
                            if ((v & 0x8) == 0x8)
                            {
                                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, v ^ 8, dspTimeOut);
                            }
                        }


                    }
                    catch (Exception e1)
                    {
                        Log.Error(e1.Message);
                    }
                }

                Picture picture = ((ThrumbImage)sender).DataContext as Picture;
                Page.Content = new PagePicPre(this, picture);
            }
        }
        /// <summary>
        /// Always records the selected index. In focus marking with a slot chosen, the file is
        /// loaded with OnLoad, which reads it fully at creation so the file is not held open. The
        /// image then goes into the chosen slot.
        /// </summary>
        private void PicListBoxs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListView tmpListBox = (ListView)sender;
            if (tmpListBox.SelectedIndex == -1)
            {
                return;
            }
            mainViewModel.CurPicSelectIndex = tmpListBox.SelectedIndex;

            if (tmpListBox.SelectedValue == null)
            {
                return;
            }
            if (videoState == VideoState.FocusMark && mainViewModel.CurPicSelectIndex != -1 && PageFocusMarkPre.CurSelFocusMarkIndex != -1)
            {
                BitmapFrame bi3 = BitmapFrame.Create(new Uri(((Picture)tmpListBox.SelectedValue).PicFullName),
                  BitmapCreateOptions.IgnoreImageCache,
                  BitmapCacheOption.OnLoad);

                PageFocusMarkPre tmpPageFocud = (PageFocusMarkPre)Page.Content;
                if (Page.NavigationService.CanGoBack)
                {
                    Page.NavigationService.RemoveBackEntry();
                }

                UpdateSelImage(tmpPageFocud, bi3);

                bi3 = null;
            }
        }
        /// <summary>
        /// SelectionChanged does not fire when an already selected item is clicked again, so this
        /// handler repeats the slot update on mouse-up. Picking the same picture for a second slot
        /// still works.
        /// </summary>
        private void PicListBoxs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (((ListView)sender).SelectedIndex == -1)
            {
                return;
            }
            mainViewModel.CurPicSelectIndex = ((ListView)sender).SelectedIndex;
            if (videoState == VideoState.FocusMark && ((ListView)sender).SelectedIndex != -1 && PageFocusMarkPre.CurSelFocusMarkIndex != -1)
            {
                try
                {
                    BitmapFrame bi3 = BitmapFrame.Create(new Uri(((Picture)((ListView)sender).SelectedValue).PicFullName),
                      BitmapCreateOptions.IgnoreImageCache,
                      BitmapCacheOption.OnLoad);

                    PageFocusMarkPre tmpPageFocud = Page.Content as PageFocusMarkPre;

                    UpdateSelImage(tmpPageFocud, bi3);

                    bi3 = null;
                }
                catch (System.Exception)
                {

                    throw;
                }
            }
        }

        /// <summary>
        /// Slots 1 to 4 each get both the list index and the image. For example, slot 3 with
        /// picture index 7 sets FocusSelectIndex3 to 7 and focus3 to the bitmap. Any other slot
        /// number changes nothing.
        /// </summary>
        private void UpdateSelImage(PageFocusMarkPre pageFocusMarkPre, BitmapFrame bfram)
        {
            switch (PageFocusMarkPre.CurSelFocusMarkIndex)
            {
                case 1:
                    mainViewModel.FocusSelectIndex1 = mainViewModel.CurPicSelectIndex;
                    pageFocusMarkPre.focus1.Source = bfram;

                    break;
                case 2:
                    mainViewModel.FocusSelectIndex2 = mainViewModel.CurPicSelectIndex;
                    pageFocusMarkPre.focus2.Source = bfram;
                    break;
                case 3:
                    mainViewModel.FocusSelectIndex3 = mainViewModel.CurPicSelectIndex;
                    pageFocusMarkPre.focus3.Source = bfram;
                    break;
                case 4:
                    mainViewModel.FocusSelectIndex4 = mainViewModel.CurPicSelectIndex;
                    pageFocusMarkPre.focus4.Source = bfram;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A double click hands the file to Process.Start, which opens it outside this program. A
        /// single click outside focus marking stops recording, clears the device register bits, and
        /// shows PageVideoPlay. A page creation error is shown in a message box instead of being
        /// thrown.
        /// </summary>
        private void ThrumbVideo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Video video = ((ThrumbImage)sender).DataContext as Video;
            if (e.ClickCount == 2)
            {
                System.Diagnostics.Process extarnalProcess = System.Diagnostics.Process.Start(video.VideoFullName);
            }
            else if (e.ClickCount == 1 && videoState != VideoState.FocusMark)
            {
                if (videoState == VideoState.Recording)
                {
                    DoRecord();
                }

                if (videoState == VideoState.Preview || videoState == VideoState.FourSrceen)
                {
                    try
                    {
                        if ((int)EquipmentType.ARI_Z1 == DevType)
                        {
                            CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, ButtonAction.LedOffValue, dspTimeOut);
                        }
                        else if ((int)EquipmentType.IOCA_Key3 == DevType
                            || (int)EquipmentType.IOCA_Key5 == DevType)
                        {
                            int v = CaptureSDK.ReadDsp((int)ButtonAction.IOStateAddress3, dspTimeOut);
                            if ((v & 32) == 32)
                            {
                                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, v ^ 32, dspTimeOut);
                            }
                        }
                        if ((int)EquipmentType.ATS_Key3 == DevType)
                        {
                            int v = CaptureSDK.ReadDsp((int)ButtonAction.IOStateAddress3, dspTimeOut);
                            if ((v & 0x8) == 0x8)
                            {
                                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, v ^ 8, dspTimeOut);
                            }
                        }


                    }
                    catch (Exception e1)
                    {
                        Log.Error(e1.Message);
                    }

                }

                try
                {
                    Page.Content = new PageVideoPlay(this, video);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Stores -1 as well when the selection is cleared.
        /// </summary>
        private void VideoListBoxs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mainViewModel.CurVideoSelectIndex = ((ListView)sender).SelectedIndex;
        }

        /// <summary>
        /// Runs on its own thread with the delay in ms as a boxed int (DoPre passes 1700). After
        /// the wait it starts the button thread, which reads DevType at that time. It then hides
        /// the loading overlay, clears every back entry and clears isPreBtnClicked.
        /// </summary>
        public void DelayFun(Object obj)
        {
            Thread.Sleep((int)obj);
            RegButtonCommand();
            this.Dispatcher.Invoke(new System.Action(() =>
            {
                loadingPage.Visibility = Visibility.Hidden;
                Page.Visibility = Visibility.Visible;
                while (Page.NavigationService.CanGoBack)
                {
                    Page.NavigationService.RemoveBackEntry();
                }
            }));
            isPreBtnClicked = false;
        }

        /// <summary>
        /// Recording ends with stopRecord, which leaves the state in Preview and the page as it is.
        /// Preview returns at once. Four-screen goes back to one pane and shows the buttons again.
        /// Any other state opens the preview page behind the loading overlay and starts DelayFun.
        /// </summary>
        public void DoPre()
        {
            if (!bIsEnabledDo)
            {
                Log.Information("bIsEnabledDo is false ------------   return");
                return;
            }
            if (videoState == VideoState.Recording)
            {
                stopRecord();
            }
            else if (videoState == VideoState.Preview)
            {
                return;
            }
            else if (videoState == VideoState.FourSrceen)
            {
                lastVideoState = VideoState.Preview;
                videoState = VideoState.Preview;
                CurClickNum = 0;

                IntraoralCamera.View.PageCapPre tmpPageCap = (IntraoralCamera.View.PageCapPre)Page.Content;
                tmpPageCap.fourSrceenPre.Visibility = Visibility.Hidden;
                tmpPageCap.oneSrceenPre.Visibility = Visibility.Visible;
                CaptureSDK.SetFourToOne();
                RecordBtn.Visibility = Visibility.Visible;
                SnapshotBtn.Visibility = Visibility.Visible;
                FocusMarkBtn.Visibility = Visibility.Visible;
                BackspaceBtn.Visibility = Visibility.Visible;

                FlipHBtn.Visibility = Visibility.Visible;
                CloseFlipHBtn.Visibility = Visibility.Collapsed;
                FlipVBtn.Visibility = Visibility.Visible;
                CloseFlipVBtn.Visibility = Visibility.Collapsed;
                MergeSaveBtn.Visibility = Visibility.Collapsed;
                if (DeviceMode == 0)
                {
                    FullScreenBtn.Visibility = Visibility.Visible;
                }
            }
            else
            {

                loadingPage.Visibility = Visibility.Visible;
                Page.Visibility = Visibility.Hidden;

                if (videPanel == null)
                {
                    videPanel = new PageCapPre(this);
                }
                // A Frame does not navigate to the content it already holds, so Loaded would not
                // fire again; the page's preview start is called directly then.
                if (Page.Content == videPanel)
                {
                    videPanel.StartPreview();
                }
                Page.Content = videPanel;
                // CameraOpenTimeSpan marks when this preview page was shown. DelayFun's 1700 ms
                // wait starts from about the same moment.
                CameraOpenTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                Thread thread = new Thread(new ParameterizedThreadStart(DelayFun));
                thread.Start(1700);
            }
        }

        /// <summary>
        /// Created once and reused for every later preview, so its controls and handles stay the
        /// same across DoPre calls.
        /// </summary>
        private PageCapPre videPanel;

        /// <summary>
        /// Runs on a pool thread every second while recording. Once 1800 s (30 minutes) have passed
        /// since RecordTimeSpan, it calls DoRecord on the UI thread. In Recording state that stops
        /// the recording and disposes this timer.
        /// </summary>
        private void RecordTimeEvent(Object obj)
        {
            MainWindow mainWin = obj as MainWindow;
            TimeSpan nowTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            TimeSpan detalTime = nowTimeSpan.Subtract(RecordTimeSpan);
            if (detalTime.TotalSeconds >= 1800)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    mainWin.DoRecord();
                }));
            }

        }
        TimeSpan RecordTimeSpan;
        System.Threading.Timer RecordTimer;
        /// <summary>
        /// Toggles recording. Calls within 1000 ms of the last accepted one are ignored without
        /// updating LastTimeSpan. For example, calls at 0 s, 0.6 s and 1.2 s: the first and third
        /// run. In any state other than Preview or Recording, it does nothing but restore
        /// bIsEnabledDo.
        /// </summary>
        public void DoRecord()
        {
            TimeSpan nowTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            TimeSpan detalTime = nowTimeSpan.Subtract(LastTimeSpan);
            if (detalTime.TotalMilliseconds < 1 * SpanMilles)
            {
                Log.Information("按钮点击间隔太小!");
                return;
            }
            LastTimeSpan = nowTimeSpan;
            if (!bIsEnabledDo)
            {
                return;
            }
            bIsEnabledDo = false;
            if (videoState == VideoState.Preview)
            {
                string videoPath = CommonFun.GetCurUserVideoPath(mainViewModel.Id, mainViewModel.Name);
                string videoThumbPath = CommonFun.GetCurUserVideoThumbPath(videoPath);
                // The thumbnail folder is created and marked Hidden and System, so it does not
                // show up among the videos.
                Directory.CreateDirectory(videoPath);
                Directory.CreateDirectory(videoThumbPath);
                FileAttributes att = File.GetAttributes(videoThumbPath);
                File.SetAttributes(videoThumbPath, att | FileAttributes.Hidden | FileAttributes.System);
                Video videoForSave = new Video();
                videoForSave.VideoName = CommonFun.CreatFileName(".mp4");
                videoForSave.VideoFullName = videoPath + videoForSave.VideoName;
                // The thumbnail name is the video name without its last four characters plus
                // ".jpg": "a.mp4" gives "a.jpg". VideoListBoxsInit looks for the same name.
                videoForSave.VideoThumbName = videoForSave.VideoName.Substring(0, videoForSave.VideoName.Length - 4) + ".jpg";
                videoForSave.VideoThumbFullName = videoThumbPath + videoForSave.VideoThumbName;
                // A negative result means the start failed. The state stays Preview and the guard
                // is released.
                int rtVal = CaptureSDK.StartRecord(videoForSave);
                if (0 > rtVal)
                {
                    Log.Error("start record err");
                    bIsEnabledDo = true;
                    return;
                }
                Log.Information("start record");
                recordCanvas.Visibility = Visibility.Visible;
                //控制录制时间
                _state = State.Start;

                RecordBtn.SetResourceReference(Button.StyleProperty, "Buttonlist");
                // The start time is set before the timer, whose first check runs at once.
                RecordTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                // The first check of the 30-minute limit runs right away and every second after
                // that.
                try
                {
                    RecordTimer = new System.Threading.Timer(new System.Threading.TimerCallback(RecordTimeEvent), this, 0, SpanMilles);
                }
                catch (Exception)
                {
                    Log.Error("RecordTimer Create Fail!");
                }
                VideoListPage.IsSelected = true;

                object sVal = TryFindResource("BtnStopRecord");
                RecordBtn.Content = sVal.ToString();
                // Both state fields move to Recording. The capture-only buttons are hidden, and
                // only RecordBtn stays to stop the recording.
                lastVideoState = VideoState.Recording;
                videoState = VideoState.Recording;
                RecordBtn.Visibility = Visibility.Visible;
                SnapshotBtn.Visibility = Visibility.Collapsed;
                FocusMarkBtn.Visibility = Visibility.Collapsed;
                FourSrceenBtn.Visibility = Visibility.Collapsed;
                BackspaceBtn.Visibility = Visibility.Collapsed;

                MergeSaveBtn.Visibility = Visibility.Collapsed;
                bIsEnabledDo = true;
            }
            else if (videoState == VideoState.Recording)
            {
                stopRecord();

            }
            else
            {
                bIsEnabledDo = true;
            }
        }

        /// <summary>
        /// Setting _state to End makes OnTimer reset the label to 00:00:00 on its next tick. The
        /// state returns to Preview and bIsEnabledDo is released, whether the stop came from
        /// DoRecord, DoPre or Snapshot.
        /// </summary>
        private void stopRecord()
        {
            CaptureSDK.StopRecord();

            recordCanvas.Visibility = Visibility.Collapsed;
            //控制录制时间
            _state = State.End;
            if (RecordTimer != null)
                RecordTimer.Dispose();

            videoState = VideoState.Preview;
            lastVideoState = VideoState.Preview;
            RecordBtn.SetResourceReference(Button.StyleProperty, "Buttonlist");
            VideoListPage.IsSelected = true;

            object sVal = TryFindResource("BtnRecord");
            RecordBtn.Content = sVal.ToString();

            RecordBtn.Visibility = Visibility.Visible;
            SnapshotBtn.Visibility = Visibility.Visible;
            FocusMarkBtn.Visibility = Visibility.Visible;
            BackspaceBtn.Visibility = Visibility.Collapsed;
            MergeSaveBtn.Visibility = Visibility.Collapsed;



            Log.Information("stop record");
            bIsEnabledDo = true;
        }

        /// <summary>
        /// Works in Preview, Recording (Snapshot stops the recording first) and FullScreen. Only a
        /// result of zero or more switches to the picture tab.
        /// </summary>
        public void DoSnapshot()
        {
            if (videoState == VideoState.Preview || videoState == VideoState.Recording || videoState == VideoState.FullScreen)
            {
                int rtVal = Snapshot();
                if (0 > rtVal)
                {
                    return;
                }
                ImageListPage.IsSelected = true;
            }
        }

        /// <summary>
        /// The worker thread only calls Invoke back onto the UI thread, where DelPicFun asks for
        /// confirmation. This method returns before the dialog closes.
        /// </summary>
        public void DoDeletePic(Picture picture)
        {
            DelObj delObj = new DelObj();
            delObj.mainViewModel = mainViewModel;
            delObj.picture = picture;
            delObj.mainWin = this;
            try
            {

                Thread tmp = new Thread(new ParameterizedThreadStart(DelPicFun));
                tmp.Start(delObj);

            }
            catch (Exception e)
            {

                Log.Error(e.Message);
            }
        }

        private void DoDeleteVideo(Video video)
        {
            DelObj delObj = new DelObj();
            delObj.mainViewModel = mainViewModel;
            delObj.video = video;
            try
            {
                Thread tmp = new Thread(new ParameterizedThreadStart(DelVideoFun));
                tmp.Start(delObj);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Static, so it reaches the window only through delObj.mainWin. The confirmation dialog is
        /// modal on the UI thread, and the state reads DelConfirm while it is open. The old state
        /// is put back afterward in both outcomes.
        /// </summary>
        static private void DelPicFun(Object obj)
        {
            object msgObj = Application.Current.TryFindResource("MsgDelImage");
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                VideoState oldVideoState = videoState;

                videoState = VideoState.DelWatting;
                videoState = VideoState.DelConfirm;
                lastVideoState = VideoState.DelConfirm;
                DelObj delObj = (DelObj)obj;
                dfvPic = new DelConfirmView(msgObj.ToString());
                bool? result = dfvPic.ShowDialog();
                if (result == true)
                {
                    // The item leaves the list before the file goes to the recycle bin.
                    // OnlyErrorDialogs shows a dialog only if the delete fails, and an exception
                    // is logged. If picture view was open, its page refreshes.
                    delObj.mainViewModel.PicListBoxs.Remove(delObj.picture);
                    try
                    {
                        FileSystem.DeleteFile(delObj.picture.PicFullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                    }
                    if (delObj.mainWin != null && oldVideoState == VideoState.ImageView)
                    {
                        ((PagePicPre)(delObj.mainWin.Page.Content)).PicRefresh();
                    }
                }
                videoState = oldVideoState;
                lastVideoState = oldVideoState;
            }));
        }

        /// <summary>
        /// Works like DelPicFun, with one extra rule. The video whose full name equals
        /// CurPlayVideoFullName is not deleted: a message is shown, and the old state is restored
        /// before the early return.
        /// </summary>
        static private void DelVideoFun(Object obj)
        {
            object msgObj = Application.Current.TryFindResource("MsgDelVideo");
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                VideoState oldVideoState = videoState;

                DelObj delObj = (DelObj)obj;
                dfvVideo = new DelConfirmView(msgObj.ToString());
                videoState = VideoState.DelConfirm;
                lastVideoState = VideoState.DelConfirm;
                bool? result = dfvVideo.ShowDialog();
                if (result == true)
                {
                    if (delObj.video.VideoFullName == delObj.mainViewModel.CurPlayVideoFullName)
                    {
                        MessageBox.Show(String.Format(CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgDelVideo2").ToString()));
                        videoState = oldVideoState;
                        lastVideoState = oldVideoState;
                        return;
                    }
                    delObj.mainViewModel.VideoListBoxs.Remove(delObj.video);
                    try
                    {
                        FileSystem.DeleteFile(delObj.video.VideoFullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        // The shared placeholder set by VideoListBoxsInit for videos without a
                        // thumbnail is never sent to the recycle bin.
                        if (!delObj.video.VideoThumbFullName.Contains(@"PluginsData\video.png"))
                        {
                            FileSystem.DeleteFile(delObj.video.VideoThumbFullName, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                    }
                }
                videoState = oldVideoState;
                lastVideoState = oldVideoState;
            }));
        }

        /// <summary>
        /// The list is cleared first, so a missing folder leaves it empty. A trailing backslash is
        /// added so that Replace strips the folder and leaves a bare file name. Only names ending
        /// in ".jpg", in any letter case, are taken. Inserting at 0 reverses the order GetFiles
        /// returns: a.jpg then b.jpg gives the list b, a.
        /// </summary>
        public void PicListBoxsInit(string picPath)
        {
            mainViewModel.PicListBoxs.Clear();
            if (!Directory.Exists(picPath))
            {
                return;
            }
            if (picPath.Substring(picPath.Length - 1, 1) != "\\")
            {
                picPath = picPath + "\\";
            }
            try
            {
                string[] files = Directory.GetFiles(picPath);
                foreach (var file in files)
                {
                    if (file.Substring(file.Length - 4).ToLower() != ".jpg")
                    {
                        continue;
                    }
                    Picture picture = new Picture();
                    picture.PicFullName = file;
                    picture.PicName = file.Replace(picPath, "");
                    mainViewModel.PicListBoxs.Insert(0, picture);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// The same rules as PicListBoxsInit, for ".mp4". Each video expects its thumbnail as the
        /// same name with ".jpg" in the hidden thumbnail folder, which is created if missing.
        /// Without that file, the PluginsData\video.png placeholder under the program folder is
        /// used.
        /// </summary>
        public void VideoListBoxsInit(string videoPath)
        {
            mainViewModel.VideoListBoxs.Clear();
            if (!Directory.Exists(videoPath))
            {
                return;
            }
            if (videoPath.Substring(videoPath.Length - 1, 1) != "\\")
            {
                videoPath = videoPath + "\\";
            }
            string videoThumbPath = CommonFun.GetCurUserVideoThumbPath(videoPath);
            try
            {
                if (!Directory.Exists(videoThumbPath))
                {
                    Directory.CreateDirectory(videoThumbPath);
                }
                string[] files = Directory.GetFiles(videoPath);
                foreach (var file in files)
                {
                    if (file.Substring(file.Length - 4).ToLower() != ".mp4")
                    {
                        continue;
                    }
                    Video video = new Video();
                    video.VideoFullName = file;
                    video.VideoName = file.Replace(videoPath, "");
                    string picName = video.VideoName.Replace(".mp4", "");
                    video.VideoThumbName = picName + ".jpg";
                    video.VideoThumbFullName = videoThumbPath + video.VideoThumbName;
                    if (!File.Exists(video.VideoThumbFullName))
                    {
                        video.VideoThumbFullName = AppDomain.CurrentDomain.BaseDirectory + @"PluginsData\video.png";
                    }
                    mainViewModel.VideoListBoxs.Insert(0, video);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        /// <summary>
        /// Returns the capture result, and a negative value means failure. A running recording is
        /// stopped first, and any other state, full screen included, is kept. List refreshes pause
        /// from before the capture until the new item is inserted at the top, or until the capture
        /// fails.
        /// </summary>
        public int Snapshot()
        {

            int rtVal = -1;

            //停止录制; any other state, full screen included, is kept.
            if (videoState == VideoState.Recording)
            {
                this.stopRecord();
            }

            string picPath = CommonFun.GetCurUserPicPath(mainViewModel.Id, mainViewModel.Name);
            try
            {
                Directory.CreateDirectory(picPath);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            //暂停UI定时更新
            bIsEnabledUpdateUI = false;
            string diyPicName = CommonFun.CreatFileName(".jpg");
            string diyPicFullName = picPath + diyPicName;
            // PhotoFileName is cleared before the capture, so the WiFi wait below can only see a
            // name set for this shot.
            CaptureSDK.PhotoFileName = "";
            if (DeviceMode == 0)
            {
                rtVal = CaptureSDK.Snapshot(diyPicFullName);
            }
            else
            {
                rtVal = CaptureSDK.SnapshotNew(diyPicFullName);
            }

            if (0 > rtVal)
            {
                bIsEnabledUpdateUI = true;
                Log.Error("拍照失败.");
                return rtVal;
            }
            Picture picture = new Picture();
            picture.PicFullName = diyPicFullName;
            picture.PicName = diyPicName;

            // In WiFi mode the frame loop writes the photo on its next frame and only then sets
            // PhotoFileName, so this waits in 10 ms steps until it has. CaptureSDK.Snapshot (USB)
            // sets no name, so nothing is waited for there.
            while (DeviceMode == 1 && CaptureSDK.PhotoFileName.Length <= 0)
            {
                Thread.Sleep(10);
            }
            try
            {
                mainViewModel.PicListBoxs.Insert(0, picture);
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            bIsEnabledUpdateUI = true;


            Log.Information("拍照成功. path=" + diyPicFullName);
            return rtVal;


        }

        /// <summary>
        /// Runs on ButtonCommandThread. WiFi mode always uses WiFiDeviceButtonAction. In USB mode,
        /// DevType picks the handler: ARI_Z1 gets UC_Key5_ButtonAction and ATS_Key3 gets
        /// SELSARA_Key3_ButtonAction. An unknown type falls back to SELSARA_A9W_ButtonAction. Each
        /// branch sets the running flag before init, and its log line comes only after
        /// ButtonCommand(this) returns.
        /// </summary>
        public void ButtonCommand()
        {
            if (DeviceMode == 1)
            {
                ButtonCommandThreadState = true;
                ButtonAction bAction = new WiFiDeviceButtonAction();
                bAction.init();
                bAction.ButtonCommand(this);
                return;
            }
            if (DevType == (int)EquipmentType.ARI_Z1)
            {
                ButtonCommandThreadState = true;
                UC_Key5_ButtonAction ac = new UC_Key5_ButtonAction();
                ac.init();
                ac.ButtonCommand(this);
                Log.Information("UC_Key5 ButtonAction start!");
            }
            else if (DevType == (int)EquipmentType.IOCA_Key3)
            {
                ButtonCommandThreadState = true;
                IOCA_Key3_ButtonAction ac = new IOCA_Key3_ButtonAction();
                ac.init();
                ac.ButtonCommand(this);
                Log.Information("IOCA_Key3 ButtonAction start!");
            }
            else if (DevType == (int)EquipmentType.IOCA_Key5)
            {
                ButtonCommandThreadState = true;
                IOCA_Key5_ButtonAction ac = new IOCA_Key5_ButtonAction();
                ac.init();
                ac.ButtonCommand(this);
                Log.Information("IOCA_Key5 ButtonAction start!");
            }
            else if (DevType == (int)EquipmentType.ATS_Key3)
            {
                ButtonCommandThreadState = true;
                SELSARA_Key3_ButtonAction ac = new SELSARA_Key3_ButtonAction();
                ac.init();
                ac.ButtonCommand(this);
                Log.Information("SELSARA_Key3 ButtonAction start!");
            }
            else if (DevType == (int)EquipmentType.SELSARA_A9W)
            {
                ButtonCommandThreadState = true;
                SELSARA_A9W_ButtonAction ac = new SELSARA_A9W_ButtonAction();
                ac.init();
                ac.ButtonCommand(this);
                Log.Information("SELSARA_A9W ButtonAction start!");
            }
            else
            {
                ButtonCommandThreadState = true;
                SELSARA_A9W_ButtonAction ac = new SELSARA_A9W_ButtonAction();
                ac.init();
                ac.ButtonCommand(this);
                Log.Information("未知设备类型 DevType=" + DevType.ToString());
            }
        }
        /// <summary>
        /// Kills every process whose name is "intraoralcamera" in any letter case. That covers this
        /// program and any other instance running at the time. A failed kill is logged and the loop
        /// goes on.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Log.Information("app exit!");
            Process[] myProcess = Process.GetProcesses();
            for (int i = 0; i < myProcess.Length; i++)
            {
                if (myProcess[i].ProcessName.ToString().ToLower() == "intraoralcamera")
                {
                    try
                    {
                        myProcess[i].Kill();
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.Message);
                    }
                }
            }

        }

        /// <summary>
        /// Reads the record button text from the current resources, so after a language switch it
        /// fits both the recording state and the language.
        /// </summary>
        private void ButtonInfo()
        {
            if (videoState == VideoState.Recording)
            {
                object sVal = TryFindResource("BtnStopRecord");
                RecordBtn.Content = sVal.ToString();
            }
            else
            {
                object sVal = TryFindResource("BtnRecord");
                RecordBtn.Content = sVal.ToString();
            }
        }

        /// <summary>
        /// Each entry gets its Key from langs by index. Dec holds a description in Chinese, Name
        /// the language's own name, and Image a flag picture path.
        /// </summary>
        private void LanguageItemsInfo()
        {
            languageItems.Add(new Language { Key = langs[0], Dec = "中文", Image = @"skin/gq/cn.png", Name = "中文" });
            languageItems.Add(new Language { Key = langs[1], Dec = "英语", Image = @"skin/gq/us.png", Name = "English" });
            languageItems.Add(new Language { Key = langs[2], Dec = "德语", Image = @"skin/gq/de.png", Name = "Deutsch" });
            languageItems.Add(new Language { Key = langs[3], Dec = "阿拉伯语", Image = @"skin/gq/sa.png", Name = "العربية" });
            languageItems.Add(new Language { Key = langs[4], Dec = "波斯语", Image = @"skin/gq/ir.png", Name = "فارسی" });
            languageItems.Add(new Language { Key = langs[5], Dec = "俄语", Image = @"skin/gq/ru.png", Name = "русский" });
            languageItems.Add(new Language { Key = langs[6], Dec = "法语", Image = @"skin/gq/fr.png", Name = "Le français" });
            languageItems.Add(new Language { Key = langs[7], Dec = "韩语", Image = @"skin/gq/kr.png", Name = "한국어" });
            languageItems.Add(new Language { Key = langs[8], Dec = "葡萄牙语", Image = @"skin/gq/pt.png", Name = "Português" });
            languageItems.Add(new Language { Key = langs[9], Dec = "日语", Image = @"skin/gq/jp.png", Name = "日本語" });
            languageItems.Add(new Language { Key = langs[10], Dec = "泰语", Image = @"skin/gq/th.png", Name = "ไทย" });
            languageItems.Add(new Language { Key = langs[11], Dec = "土耳其", Image = @"skin/gq/tr.png", Name = "Türkiye" });
            languageItems.Add(new Language { Key = langs[12], Dec = "西班牙语", Image = @"skin/gq/es.png", Name = "Español" });
            languageItems.Add(new Language { Key = langs[13], Dec = "意大利", Image = @"skin/gq/it.png", Name = "Italia" });
            languageItems.Add(new Language { Key = langs[14], Dec = "越南语", Image = @"skin/gq/vn.png", Name = "Tiếng việt" });
            LanguageComBox.ItemsSource = languageItems;
        }

        public IList<Language> languageItems = new List<Language>();

        /// <summary>
        /// Only Dpi is set here. ResolutionComBox_SelectionChanged reads Id, Width and Height from
        /// the selected item.
        /// </summary>
        private void ResolutionItemsInfo()
        {
            resolutionItems.Add(new Resolution { Dpi = @"1280*720" });
            resolutionItems.Add(new Resolution { Dpi = @"640*480" });
            ResolutionComBox.ItemsSource = resolutionItems;
        }

        public IList<Resolution> resolutionItems = new List<Resolution>();

        private void ResolutionInfo()
        {
            ResolutionComBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Selects the entry whose Key equals App.DefaultLanguage. With no match, the selection
        /// stays as it was. The culture is applied either way. When this is reached from
        /// LanguageComBox_SelectionChanged, the matching item is already selected, so setting it
        /// again changes nothing.
        /// </summary>
        private void LanguageInfo()
        {
            foreach (Language l in languageItems)
            {
                if (l.Key == App.DefaultLanguage)
                {
                    LanguageComBox.SelectedValue = l;
                }
            }
            App.UpdateCulture();
        }

        /// <summary>
        /// Applies and saves the language, then rebuilds every text this class sets in code: the
        /// sex list, the sex label and the record button.
        /// </summary>
        private void LanguageChange()
        {
            LanguageInfo();
            App.saveLang();
            CombSexDataInfo();
            LabSexDataInfo();
            ButtonInfo();
        }

        /// <summary>
        /// App.DefaultLanguage must be set before LanguageChange, since LanguageInfo matches
        /// against it. Focus then goes back to the page.
        /// </summary>
        private void LanguageComBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbBox = (ComboBox)sender;
            Language a = (Language)cmbBox.SelectedItem;
            if (a != null)
            {
                App.DefaultLanguage = ((Language)cmbBox.SelectedItem).Key;
                LanguageChange();
            }
            Page.Focus();
        }

        /// <summary>
        /// Sends the selected item's Id, Width and Height to the SDK. A null selection sends
        /// nothing.
        /// </summary>
        private void ResolutionComBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbBox = (ComboBox)sender;
            Resolution a = (Resolution)cmbBox.SelectedItem;
            if (a != null)
            {
                int num = a.Id;
                int width = a.Width;
                int height = a.Height;
                CaptureSDK.SetResolution(num,width, height);
            }
            Page.Focus();
        }

        private void FlipVBtn_Click(object sender, RoutedEventArgs e)
        {
            SetVFlip();
        }

        private void CloseFlipVBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseVFlip();
        }

        private void CloseFlipHBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseHFlip();
        }

        private void FlipHBtn_Click(object sender, RoutedEventArgs e)
        {
            SetHFlip();
        }

        /// <summary>
        /// Turns off the horizontal part only. HFlip becomes None and HVFlip becomes VFlip, and
        /// each new value goes to SetIFlip. With None or VFlip, only the buttons change.
        /// </summary>
        public void CloseHFlip()
        {
            CloseFlipHBtn.Visibility = Visibility.Collapsed;
            FlipHBtn.Visibility = Visibility.Visible;

            if (flipState != FlipState.None && flipState != FlipState.VFlip)
            {
                if (flipState == FlipState.HFlip)
                {
                    flipState = FlipState.None;

                    CaptureSDK.SetIFlip((int)flipState);
                }
                else if (flipState == FlipState.HVFlip)
                {
                    flipState = FlipState.VFlip;

                    CaptureSDK.SetIFlip((int)flipState);
                }
            }
        }

        /// <summary>
        /// Adds horizontal flipping. None becomes HFlip and VFlip becomes HVFlip. With HFlip or
        /// HVFlip, only the buttons change.
        /// </summary>
        public void SetHFlip()
        {
            CloseFlipHBtn.Visibility = Visibility.Visible;
            FlipHBtn.Visibility = Visibility.Collapsed;

            if (flipState == FlipState.None)
            {
                flipState = FlipState.HFlip;

                CaptureSDK.SetIFlip((int)flipState);
            }
            else if (flipState == FlipState.VFlip)
            {
                flipState = FlipState.HVFlip;
                CaptureSDK.SetIFlip((int)flipState);
            }
        }

        /// <summary>
        /// The vertical counterpart of CloseHFlip. VFlip becomes None and HVFlip becomes HFlip. For
        /// example, SetVFlip and SetHFlip give HVFlip, and this then leaves HFlip.
        /// </summary>
        public void CloseVFlip()
        {
            CloseFlipVBtn.Visibility = Visibility.Collapsed;
            FlipVBtn.Visibility = Visibility.Visible;

            if (flipState != FlipState.None && flipState != FlipState.HFlip)
            {
                if (flipState == FlipState.VFlip)
                {
                    flipState = FlipState.None;
                    CaptureSDK.SetIFlip((int)flipState);
                }
                else if (flipState == FlipState.HVFlip)
                {
                    flipState = FlipState.HFlip;

                    CaptureSDK.SetIFlip((int)flipState);
                }
            }
        }

        /// <summary>
        /// Adds vertical flipping. None becomes VFlip and HFlip becomes HVFlip. With VFlip or
        /// HVFlip already set, only the buttons change.
        /// </summary>
        public void SetVFlip()
        {
            CloseFlipVBtn.Visibility = Visibility.Visible;
            FlipVBtn.Visibility = Visibility.Collapsed;

            if (flipState == FlipState.None)
            {
                flipState = FlipState.VFlip;

                CaptureSDK.SetIFlip((int)flipState);
            }
            else if (flipState == FlipState.HFlip)
            {
                flipState = FlipState.HVFlip;
                CaptureSDK.SetIFlip((int)flipState);
            }
        }

        /// <summary>
        /// DoRecord sets Start and stopRecord sets End. Nothing in this class sets Pause, under
        /// which OnTimer keeps the time as it is.
        /// </summary>
        private enum State
        {
            Start,
            Pause,
            End
        }
        private State _state = State.End;
        private TimeSpan _timeSpan = new TimeSpan(0, 0, 0, 0, 0);
        /// <summary>
        /// Runs each second on the UI thread. In Start it adds one second, in End it resets to
        /// zero, and the label is rewritten every tick. After 75 ticks it reads 00:01:15. Only the
        /// Hours component is shown, which is enough since recording stops at 30 minutes.
        /// </summary>
        private void OnTimer(object sender, EventArgs e)
        {
            //如果是开始状态，则增加时间，否则不增加
            switch (_state)
            {
                case State.Start:
                    _timeSpan += new TimeSpan(0, 0, 0, 1);//每隔1秒执行代码
                    break;
                case State.End:
                    _timeSpan = new TimeSpan(0, 0, 0, 0, 0);
                    break;
                default:
                    break;
            }

            string strTime = String.Format("{0:D2}:{1:D2}:{2:D2}", _timeSpan.Hours, _timeSpan.Minutes, _timeSpan.Seconds);
            recordTimeLable.Content = strTime;
        }


        /// <summary>
        /// Cleared by Snapshot while it adds its picture. UpdateUIDo rebuilds no list while it is
        /// false.
        /// </summary>
        public bool bIsEnabledUpdateUI = true;
        IntPtr hwnd = IntPtr.Zero;

        /// <summary>
        /// A minimized window swaps the full hotkey set for the smaller one from RegPartionHotKey2.
        /// A maximized or normal window gets the full set again. Each change unregisters everything
        /// first.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                CommonFun.UnRegAllHotKey(hwnd);
                CommonFun.RegPartionHotKey2(hwnd);
            }
            if (WindowState == WindowState.Maximized || WindowState == WindowState.Normal)
            {
                CommonFun.UnRegAllHotKey(hwnd);

                CommonFun.RegAllHotKey(hwnd);
            }

        }

        /// <summary>
        /// Only in focus marking, where the frame holds a PageFocusMarkPre. The merge itself is
        /// done by that page.
        /// </summary>
        private void MergeSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            if (videoState == VideoState.FocusMark)
            {
                PageFocusMarkPre tmpCurPageFocus = (PageFocusMarkPre)Page.Content;
                tmpCurPageFocus.MergeSave();
            }
        }


        /// <summary>
        /// 响应回车全局热键
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // For WM_HOTKEY the high word of lParam holds the virtual-key code, so shifting right
            // by 16 keeps only the key. The method always returns zero and never sets handled, so
            // messages still reach the window's normal handling.
            switch (msg)
            {
                case WM_HOTKEY:
                    int vkey = (lParam.ToInt32() >> 16);
                    if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.Return))
                    {
                        key_state = 1;
                        Log.Information("receive WM_HOTKEY value  ========= : Key.Enter");
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F6))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F6");

                        // F6 releases sleep handling. If the last state was a preview kind, the
                        // capture and flip buttons come back and the flip buttons are reset to
                        // "off". The four-screen and full-screen buttons are not touched.
                        bHandleSleep = false;
                        if (lastVideoState == VideoState.FullScreen || lastVideoState == VideoState.FourSrceen || lastVideoState == VideoState.Preview)
                        {
                            RecordBtn.Visibility = Visibility.Visible;
                            SnapshotBtn.Visibility = Visibility.Visible;
                            FocusMarkBtn.Visibility = Visibility.Visible;
                            BackspaceBtn.Visibility = Visibility.Collapsed;

                            FlipHBtn.Visibility = Visibility.Visible;
                            CloseFlipHBtn.Visibility = Visibility.Collapsed;
                            FlipVBtn.Visibility = Visibility.Visible;
                            CloseFlipVBtn.Visibility = Visibility.Collapsed;
                            MergeSaveBtn.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F7))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F7");

                        // F7 stops a running recording and turns flipping off in the SDK. It
                        // stores the current state in lastVideoState and leaves only focus marking
                        // and merge-save visible. bHandleSleep true also stops CheckDevDo from
                        // restarting a SELSARA_A9W preview.
                        bHandleSleep = true;

                        if (videoState == VideoState.Recording)
                        {
                            DoRecord();
                        }
                        if (flipState != MainWindow.FlipState.None)
                        {
                            flipState = MainWindow.FlipState.None;
                            CaptureSDK.SetIFlip((int)flipState);
                        }

                        lastVideoState = videoState;
                        RecordBtn.Visibility = Visibility.Collapsed;
                        SnapshotBtn.Visibility = Visibility.Collapsed;
                        FocusMarkBtn.Visibility = Visibility.Visible;
                        FourSrceenBtn.Visibility = Visibility.Collapsed;
                        BackspaceBtn.Visibility = Visibility.Collapsed;

                        FlipHBtn.Visibility = Visibility.Collapsed;
                        CloseFlipHBtn.Visibility = Visibility.Collapsed;
                        FlipVBtn.Visibility = Visibility.Collapsed;
                        CloseFlipVBtn.Visibility = Visibility.Collapsed;
                        MergeSaveBtn.Visibility = Visibility.Visible;
                        FullScreenBtn.Visibility = Visibility.Collapsed;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F8))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F8");
                        key_state = 2;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F9))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F9");
                        key_state = 4;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F10))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F10");
                        key_state = 8;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F11))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F11");
                        key_state = 16;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.F12))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.F12");
                        key_state = 32;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.None))
                    {
                        // VirtualKeyFromKey(Key.None) is 0, so a hotkey message with key 0 resets
                        // key_state.
                        key_state = 0;
                    }
                    else if (vkey == (int)KeyInterop.VirtualKeyFromKey(Key.Escape))
                    {
                        Log.Information("receive WM_HOTKEY value  ========= : Key.Escape");
                        // Leaves full screen like onMousePressCallBackFunc, except that
                        // lastVideoState keeps FullScreen here and does not become Preview.
                        if (videoState == VideoState.FullScreen)
                        {
                            this.Show();
                            IntraoralCamera.View.PageCapPre tmpPageCap = (IntraoralCamera.View.PageCapPre)Page.Content;
                            IntPtr preHandle = tmpPageCap.Pre.Handle;
                            CaptureSDK.SetParentHwnd(tmpPageCap.Pre.Handle, 0);
                            tmpPageCap.Pre.Visible = true;
                            lastVideoState = videoState;
                            videoState = VideoState.Preview;
                        }
                    }
                    break;
            }
            return IntPtr.Zero;
        }


        /// <summary>
        /// Works only from Preview. USB mode calls SetParentHwnd and WiFi mode SetParentHwndNew,
        /// each with a zero handle and 1, and then this window is hidden. The Escape hotkey or a
        /// left mouse release in the SDK window brings it back.
        /// </summary>
        private void FullScreenBtn_Click(object sender, RoutedEventArgs e)
        {
            if (videoState == VideoState.Preview)
            {
                if (DeviceMode == 0)
                {
                   CaptureSDK.SetParentHwnd(IntPtr.Zero, 1);

                }
                else
                {
                    CaptureSDK.SetParentHwndNew(IntPtr.Zero, 1);
                }

                videoState = VideoState.FullScreen;
                lastVideoState = VideoState.FullScreen;
                this.Hide();
            }
        }

        private void PopButton_Click(object sender, RoutedEventArgs e)
        {
            Pop.IsOpen = true;
        }

        /// <summary>
        /// Acts only when the chosen mode differs from DeviceMode: it stores it, saves it, and asks
        /// for a restart. Checking the radio that already matches does nothing.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton rdBtn = (RadioButton)sender;
            if (rdBtn.Name == "usbRadio")
            {
                if (DeviceMode != 0)
                {
                    DeviceMode = 0;
                    saveDeviceModel();
                    MessageBox.Show("Please  restart the software system!");
                }

            }
            else if (rdBtn.Name == "wifireRadio")
            {
                if (DeviceMode != 1)
                {
                    DeviceMode = 1;
                    saveDeviceModel();
                    MessageBox.Show("Please restart the software system");
                }
            }
        }

        /// <summary>
        /// MessageBoxManager.Unregister is called whether or not the save succeeded.
        /// </summary>
        public static void saveDeviceModel()
        {
            try
            {
                System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                // Writes the mode under the DeviceType key in the exe config file. A failure is
                // logged and shown, and the new mode takes effect only after a restart.
                config.AppSettings.Settings["DeviceType"].Value = DeviceMode.ToString();
                config.Save();
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                MessageBox.Show(ex.Message);
            }
            MessageBoxManager.Unregister();
        }
        /// <summary>
        /// The Chinese help file opens only for zh-CN. Every other language gets the en-US file
        /// from the HelpDoc folder under the program directory.
        /// </summary>
        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            String val = "zh-CN";
            if (App.DefaultLanguage != "zh-CN")
            {
                val = "en-US";
            }

            System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "HelpDoc\\help-" + val + ".pdf");
        }
    }
}
