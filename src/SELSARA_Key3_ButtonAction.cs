/*
 * Polls a three-key camera head through a DSP register, turns each key's press and release into a
 * click or a long-press command, and carries that command out on the main window according to the
 * current video state. ButtonCommand loops every 100 ms while MainWindow.ButtonCommandThreadState
 * stays true and records key states, timestamps and the pending command in static ButtonAction
 * fields. When a command is pending it calls ButtonCommandDo, which rate-limits commands, performs
 * UI work through the window's Dispatcher, and finally resets buttonCommandType to None and
 * IsDoAction to false. The loop blocks its calling thread until the flag is cleared.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Navigation;
using Evlarix.Common;
using WinForms = System.Windows.Forms;

namespace IntraoralCamera
{
    /// <summary>
    /// Key handler for the three-key device: bit 0x04 of register 0x8200 is key0, 0x02 is key1 and
    /// 0x01 is key2, and a cleared bit means the key is held down.
    /// </summary>
    class SELSARA_Key3_ButtonAction : ButtonAction
    {
        /// <summary>
        /// Blocks in a polling loop; mainWindow is stored in mainWin so that ButtonCommandDo can
        /// reach the UI later.
        /// </summary>
        public override void ButtonCommand(MainWindow mainWindow)
        {
            // The input register is read on every poll; the second address is the control register
            // whose bit 0x08 is changed by key2 commands.
            ButtonAction.IOStateAddress2 = 0x8200;
            ButtonAction.IOStateAddress3 = 0x8201;
            mainWin = mainWindow;

            // Clears any command left over from an earlier run so that nothing fires before a new
            // key edge is seen.
            ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;

            // 上一按键的时间
            ButtonAction.LastBtnClickTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                
            // Each pass reads the keys once and then sleeps 100 ms, so a press shorter than one
            // poll may never be seen.
            while (MainWindow.ButtonCommandThreadState)
            {
                // Keys are active low: a reading of 0x07 means no key is held, and 0x03 means only
                // key0 (bit 0x04 cleared) is held.
                int ioStateNum = CaptureSDK.ReadDsp(ButtonAction.IOStateAddress2, ButtonAction.dspTimeOut);
                Log.Verbose("new 3key Dsp 0x8200: 0x" + ioStateNum.ToString("X"));
                // True when any two keys are held at once; for example 0x01 clears both 0x04 and
                // 0x02. The whole pass is then skipped, so no key state changes and no pending
                // command runs until the chord is released.
                if ((ioStateNum & 0x04) == 0x00 && (ioStateNum & 0x02) == 0x00 || (ioStateNum & 0x04) == 0x00 && (ioStateNum & 0x01) == 0x00 || (ioStateNum & 0x02) == 0x00 && (ioStateNum & 0x01) == 0x00)
                {
                    // 多个按键同时按下，忽略
                    System.Threading.Thread.Sleep(100);
                }
                else
                {
                    // key0 当按下拍摄键时，将执行拍照功能
                    if ((ioStateNum & 0x04) == 0x00  && ButtonAction.key0StateType == ButtonAction.ButtonStateType.Key_Up)
                    {
                        // Up to Down edge: this starts the hold timer. Device_LastTimeSpan is
                        // shared by all three keys, so a press of one key also restarts the timing
                        // that the others measure against.
                        ButtonAction.key0StateType = ButtonAction.ButtonStateType.Key_Down;
                        ButtonAction.Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                        Log.Information("key0 按下");
                    }
                    else
                    {
                        // 获取当前时间
                        TimeSpan currentTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                        // Time since the last recorded press or release of any key; both the click
                        // test and the long-press test use it.
                        TimeSpan TimeSpanD = currentTimeSpan.Subtract(ButtonAction.Device_LastTimeSpan);
                        // 抬起
                        if ((ioStateNum & 0x04) == 0x04)
                        {
                            // A release counts when the key was Down or when it was None, which
                            // means a long press already fired. Releasing a key that is already Up
                            // does nothing.
                            if (ButtonAction.key0StateType == ButtonAction.ButtonStateType.Key_Down || ButtonAction.key0StateType == ButtonAction.ButtonStateType.None)
                            {
                                Log.Information("key0 抬起");
                                ButtonAction.Device_LastTimeSpan = currentTimeSpan;
                                // A short click is reported only from Down and only when the hold
                                // lasted no longer than buttonLongDownTime. A release after a long
                                // press (None) just returns the key to Up and emits no click.
                                if (TimeSpanD.TotalMilliseconds <= ButtonAction.buttonLongDownTime && ButtonAction.key0StateType == ButtonAction.ButtonStateType.Key_Down)
                                {
                                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.Key0_Click;
                                    ButtonAction.IsDoAction = true;
                                    Log.Information("key0 click");
                                }
                                // Up re-arms the Up to Down edge test above for the next press.
                                ButtonAction.key0StateType = ButtonAction.ButtonStateType.Key_Up;
                            }
                        }
                        if ((ioStateNum & 0x04) == 0x00)
                        {                            
                            // Still held past the threshold: the long press fires once, and moving
                            // the key to None stops it from firing again on later polls until the
                            // key is released.
                            if (ButtonAction.key0StateType == ButtonAction.ButtonStateType.Key_Down && TimeSpanD.TotalMilliseconds > ButtonAction.buttonLongDownTime)
                            {
                                ButtonAction.key0StateType = ButtonAction.ButtonStateType.None;
                                ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.Key0_LClick;
                                ButtonAction.IsDoAction = true;
                                Log.Information("key0 长按");
                            }
                        }
                    }
                    

                    // key1 如果在实时预览状态下按下，就会执行进入4分格状态
                    if ((ioStateNum & 0x02) == 0x00 && ButtonAction.key1StateType == ButtonAction.ButtonStateType.Key_Up)
                    {
                        // Same edge detection as key0, using bit 0x02 and the shared timestamp.
                        ButtonAction.key1StateType = ButtonAction.ButtonStateType.Key_Down;
                        ButtonAction.Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                        Log.Information("key1 按下");
                    }
                    else
                    {
                        // 获取当前时间
                        TimeSpan currentTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                        TimeSpan TimeSpanD = currentTimeSpan.Subtract(ButtonAction.Device_LastTimeSpan);
                        // 抬起
                        if ((ioStateNum & 0x02) == 0x02)
                        {
                            // Key1 release follows the key0 rule: a short click only comes from
                            // Down, and a release from None merely resets the key.
                            if (ButtonAction.key1StateType == ButtonAction.ButtonStateType.Key_Down || ButtonAction.key1StateType == ButtonAction.ButtonStateType.None)
                            {
                                Log.Information("key1 抬起");
                                ButtonAction.Device_LastTimeSpan = currentTimeSpan;
                                if (TimeSpanD.TotalMilliseconds <= ButtonAction.buttonLongDownTime && ButtonAction.key1StateType == ButtonAction.ButtonStateType.Key_Down)
                                {
                                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.Key1_Click;
                                    ButtonAction.IsDoAction = true;
                                    Log.Information("key1 click");
                                }
                                ButtonAction.key1StateType = ButtonAction.ButtonStateType.Key_Up;
                            }
                        }
                        if ((ioStateNum & 0x02) == 0x00)
                        {
                            // Key1 long press, reported once per hold through the None state.
                            if (ButtonAction.key1StateType == ButtonAction.ButtonStateType.Key_Down && TimeSpanD.TotalMilliseconds > ButtonAction.buttonLongDownTime)
                            {
                                ButtonAction.key1StateType = ButtonAction.ButtonStateType.None;
                                ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.Key1_LClick;
                                ButtonAction.IsDoAction = true;
                                Log.Information("key1 长按");
                            }
                        }
                    }

                    // key2 如果在实时预览状态下按下，就会执行抽头模式切换并进入预览图片界面；如果在预览图片状态下按下，就会切换到下一张图片
                    if ((ioStateNum & 0x01) == 0x00 && ButtonAction.key2StateType == ButtonAction.ButtonStateType.Key_Up)
                    {
                        // Key2 press edge, using bit 0x01.
                        ButtonAction.key2StateType = ButtonAction.ButtonStateType.Key_Down;
                        ButtonAction.Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                        Log.Information("key2 按下");
                    }
                    else
                    {
                        // 获取当前时间
                        TimeSpan currentTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                        TimeSpan TimeSpanD = currentTimeSpan.Subtract(ButtonAction.Device_LastTimeSpan);
                        // 抬起
                        if ((ioStateNum & 0x01) == 0x01)
                        {
                            // Key2 release follows the same click and reset rule as the other
                            // keys.
                            if (ButtonAction.key2StateType == ButtonAction.ButtonStateType.Key_Down || ButtonAction.key2StateType == ButtonAction.ButtonStateType.None)
                            {
                                Log.Information("key2 抬起");
                                ButtonAction.Device_LastTimeSpan = currentTimeSpan;
                                if (TimeSpanD.TotalMilliseconds <= ButtonAction.buttonLongDownTime && ButtonAction.key2StateType == ButtonAction.ButtonStateType.Key_Down)
                                {
                                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.Key2_Click;
                                    ButtonAction.IsDoAction = true;
                                    Log.Information("key2 click");
                                }
                                ButtonAction.key2StateType = ButtonAction.ButtonStateType.Key_Up;
                            }
                        }
                        if ((ioStateNum & 0x01) == 0x00)
                        {
                            // Key2 long press, reported once per hold.
                            if (ButtonAction.key2StateType == ButtonAction.ButtonStateType.Key_Down && TimeSpanD.TotalMilliseconds > ButtonAction.buttonLongDownTime)
                            {
                                ButtonAction.key2StateType = ButtonAction.ButtonStateType.None;
                                ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.Key2_LClick;
                                ButtonAction.IsDoAction = true;
                                Log.Information("key2 长按");
                            }
                        }
                    }

                    // 处理命令
                    if (ButtonAction.IsDoAction)
                    {
                        // Only one command is stored per pass, so if two keys produce events in
                        // the same poll, the later key in this order overwrites the earlier one.
                        ButtonCommandDo();
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Carries out the pending buttonCommandType and always ends with the command reset to None
        /// and IsDoAction false, whether it acted, dropped the command or found nothing to do.
        /// </summary>
        public override void ButtonCommandDo()
        {
            TimeSpan currentTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            // Interval since the previous command that reached this method. The timestamp is
            // updated even when the command is rejected, so a burst of commands spaced closer than
            // BtnClickTimeSpan keeps being dropped.
            TimeSpan subTime = currentTimeSpan.Subtract(ButtonAction.LastBtnClickTimeSpan);
            ButtonAction.LastBtnClickTimeSpan = currentTimeSpan;
            if (subTime.TotalMilliseconds < ButtonAction.BtnClickTimeSpan)
            {
                Log.Information("间隔小于500ms,忽略本次按键！");
                ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                ButtonAction.IsDoAction = false;
                return;
            }
            if (ButtonAction.buttonCommandType == ButtonAction.ButtonCommandType.Key0_Click)
            {
                // Invoke runs the lambda synchronously on the UI thread, so the polling loop waits
                // until the UI action finishes before it sleeps and polls again.
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    // Key0 click depends on the state: a snapshot in preview or full screen, stop
                    // in recording, freeze in four-screen view, and a return to the previous view
                    // from image, playback or focus-mark views.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview || MainWindow.videoState == MainWindow.VideoState.FullScreen)
                    {
                        // 预览界面，执行拍照功能
                        mainWin.DoSnapshot();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.Recording)
                    {
                        // 录像界面执行停止录像功能
                        mainWin.DoRecord();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        // 4屏冻结
                        ((View.PageCapPre)mainWin.Page.Content).DoFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView || MainWindow.videoState == MainWindow.VideoState.Playing || MainWindow.videoState == MainWindow.VideoState.FocusMark)
                    {
                        // 预览界面，执行返回上一级操作
                        mainWin.DoPre();
                    }
                    // 等待删除状态时
                    if(MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        // In the waiting-to-delete state key0 backs out: it returns to image view,
                        // reports false through the dialog's DialogResult and drops the reference.
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = false;
                            MainWindow.dfvPic = null;
                        }
                    }
                    ButtonAction.IsDoAction = false;
                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                }));
            }
            else if (ButtonAction.buttonCommandType == ButtonAction.ButtonCommandType.Key1_Click)
            {
                // 进入4分屏模式
                mainWin.Dispatcher.Invoke(new Action(() => 
                {
                    // From live preview, key1 click switches to four-screen view by swapping the
                    // visible panels and passing the four preview window handles to the capture
                    // SDK.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        View.PageCapPre dp = (View.PageCapPre)mainWin.Page.Content;
                        dp.oneSrceenPre.Visibility = System.Windows.Visibility.Hidden;
                        dp.fourSrceenPre.Visibility = System.Windows.Visibility.Visible;
                        CaptureSDK.SetFourScreen(dp.Pre1.Handle, dp.Pre2.Handle, dp.Pre3.Handle, dp.Pre4.Handle);
                        // Both the current and the last state are set, so the four-screen state is
                        // kept as the state to return to.
                        MainWindow.videoState = MainWindow.VideoState.FourSrceen;
                        MainWindow.lastVideoState = MainWindow.VideoState.FourSrceen;
                        // 设置按钮界面
                        mainWin.RecordBtn.Visibility = System.Windows.Visibility.Collapsed;
                        mainWin.SnapshotBtn.Visibility = System.Windows.Visibility.Collapsed;
                        mainWin.FocusMarkBtn.Visibility = System.Windows.Visibility.Visible;
                        mainWin.BackspaceBtn.Visibility = System.Windows.Visibility.Visible;
                        mainWin.MergeSaveBtn.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        // 返回预览状态
                        mainWin.DoPre();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // 切换成小图
                        (mainWin.Page.Content as View.PagePicPre)?.DoPicBack(true);
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                    {
                        // 用户在确认删除状态下，按下按键
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        // In the delete-confirm state key1 accepts: DialogResult true is sent to
                        // the dialog, and the picture page is refreshed after the deletion.
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = true;
                            MainWindow.dfvPic = null;
                            ((View.PagePicPre)mainWin.Page.Content).DoPicRefresh(true);
                        }
                    }
                    else if(MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        // Key1 in the waiting state only moves to DelConfirm; a second key1 click
                        // then confirms through the branch above.
                        MainWindow.videoState = MainWindow.VideoState.DelConfirm;
                        MainWindow.lastVideoState = MainWindow.VideoState.DelConfirm;
                    }
                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                    ButtonAction.IsDoAction = false;
                }));
            }
            else if (ButtonAction.buttonCommandType == ButtonAction.ButtonCommandType.Key2_Click)
            {
                // 抽头模式改变按钮行为
                mainWin.Dispatcher.Invoke(new Action(() => 
                {
                    // Key2 click in preview clears bit 0x08 of the control register when it is set
                    // (XOR on a set bit clears it, for example 0x0C becomes 0x04), and then opens
                    // the picture viewer.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        // 抽头模式切换
                        try
                        {
                            int dspValue = CaptureSDK.ReadDsp(ButtonAction.IOStateAddress3, ButtonAction.dspTimeOut);
                            if ((dspValue & 0x08) == 0x08)
                            {
                                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, (dspValue ^ 0x08), ButtonAction.dspTimeOut);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed DSP read or write is only logged, and the switch to the
                            // picture viewer still goes ahead.
                            Log.Error(ex.Message);
                        }
                        // 进入预览图片
                        if (mainWin.Page.NavigationService.CanGoBack)
                        {
                            // Drops the latest back-stack entry so that the viewer page does not
                            // stack on top of the live page in navigation history.
                            mainWin.Page.NavigationService.RemoveBackEntry();
                        }
                        // Opens on the first picture and syncs the selection in both the view
                        // model and the list box; with an empty list the viewer opens with no
                        // picture.
                        if (mainWin.mainViewModel.PicListBoxs.Count > 0)
                        {
                            mainWin.mainViewModel.CurPicSelectIndex = 0;
                            mainWin.picListBoxs.SelectedIndex = 0;
                            Model.Picture picInfo = mainWin.mainViewModel.PicListBoxs[0];
                            mainWin.Page.Content = new View.PagePicPre(mainWin, picInfo);
                        }
                        else
                        {
                            mainWin.Page.Content = new View.PagePicPre(mainWin, null);
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        // 4屏取消冻结
                        ((View.PageCapPre)mainWin.Page.Content).DoUnFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // 下一张图片
                        (mainWin.Page.Content as View.PagePicPre)?.DoPicNext(true);
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                    {
                        // In the delete-confirm state key2 cancels: it returns to image view and
                        // reports false to the dialog.
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = false;
                            MainWindow.dfvPic = null;
                        }
                    }
                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                    ButtonAction.IsDoAction = false;
                }));
            }
            else if (ButtonAction.buttonCommandType == ButtonAction.ButtonCommandType.Key0_LClick)
            {
                // Key0 long press starts recording, but only from live preview; in any other state
                // it is simply cleared.
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        // 录制视频
                        mainWin.DoRecord();
                    }
                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                    ButtonAction.IsDoAction = false;
                }));
            }
            else if (ButtonAction.buttonCommandType == ButtonAction.ButtonCommandType.Key1_LClick)
            {
                // 切换水平镜像
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    // Key1 long press deletes the selected picture in image view, but only when
                    // the selection index is within the list bounds.
                    if (MainWindow.videoState == MainWindow.VideoState.ImageView
                        && mainWin.mainViewModel.CurPicSelectIndex >= 0 && mainWin.mainViewModel.CurPicSelectIndex < mainWin.mainViewModel.PicListBoxs.Count)
                    {
                        // 删除图片
                        mainWin.DoDeletePic(mainWin.mainViewModel.PicListBoxs[mainWin.mainViewModel.CurPicSelectIndex]);
                    }
                    // In preview or full screen, the same long press toggles horizontal mirroring
                    // instead.
                    if(MainWindow.videoState == MainWindow.VideoState.Preview || MainWindow.videoState == MainWindow.VideoState.FullScreen)
                    {
                        // HVFlip also counts as mirrored, so a long press from that state calls
                        // CloseHFlip.
                        if(MainWindow.flipState == MainWindow.FlipState.HFlip || MainWindow.flipState == MainWindow.FlipState.HVFlip)
                        {
                            mainWin.CloseHFlip();
                        }
                        else
                        {
                            mainWin.SetHFlip();
                        }
                    }
                    ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                    ButtonAction.IsDoAction = false;
                }));
            }
            else if (ButtonAction.buttonCommandType == ButtonAction.ButtonCommandType.Key2_LClick)
            {
                // Key2 long press toggles bit 0x08 in any video state (0x04 becomes 0x0C and back
                // again). It runs on the polling thread rather than through the Dispatcher, and a
                // failure here is not caught.
                int dspValue = CaptureSDK.ReadDsp(ButtonAction.IOStateAddress3, ButtonAction.dspTimeOut);
                CaptureSDK.WriteDsp(ButtonAction.IOStateAddress3, (dspValue ^ 0x08), ButtonAction.dspTimeOut);
                ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                ButtonAction.IsDoAction = false;
            }
            else
            {
                // None and any command without a branch are just cleared.
                ButtonAction.buttonCommandType = ButtonAction.ButtonCommandType.None;
                ButtonAction.IsDoAction = false;
            }
        }
    }
}
