/*
 * Polls a camera DSP register about every 100 ms on a background loop and turns its low three bits
 * into click and long-press events for five keys. ButtonCommand keeps one small state machine per
 * key and passes any finished event to ButtonCommandDo through the shared buttonCommandType and
 * IsDoAction fields. ButtonCommandDo drops events that come too soon after the previous one. It
 * then runs the matching action on the UI thread through the window's Dispatcher, picking it from
 * the global MainWindow.videoState, except for one action that writes a DSP register directly.
 */
using System;
using System.Linq;
using System.Windows;
using Evlarix.Common;
using System.Threading;
namespace IntraoralCamera
{
   /// <summary>
   /// No fields are declared in this non-partial class, so mainWin, the IOStateAddress fields, the
   /// key state fields, the timing limits and the command flags all come from ButtonAction and are
   /// shared by both overrides.
   /// </summary>
   internal class IOCA_Key5_ButtonAction : ButtonAction
    {
        /// <summary>
        /// 按键动作执行函数
        /// </summary>
        public override void ButtonCommand(MainWindow mainWindow)
        {
            // Stored for ButtonCommandDo, which needs the window's Dispatcher, page and controls
            // for every dispatched action.
            mainWin = mainWindow;
            buttonCommandType = ButtonCommandType.None;
            // Set before the loop starts, because ButtonCommandDo's Key2_Click and Key1_LClick
            // branches read and write this register.
            IOStateAddress3 = 0x1000;
            // Seeds the gap check in ButtonCommandDo, so an event that finishes within
            // BtnClickTimeSpan of the loop starting is dropped.
            LastBtnClickTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            // Each pass reads the register once, updates all five key blocks in order, runs at
            // most one command, then sleeps. The loop ends only when ButtonCommandThreadState
            // turns false.
            while (MainWindow.ButtonCommandThreadState)
            {
                int tmpspi = 0;

                // The second argument is a timeout passed to the SDK. Only the low three bits of
                // the result are used below.
                tmpspi = CaptureSDK.ReadDsp(IOStateAddress2, 300);
                // This value is skipped outright. Without the check, 0xC0 & 0x07 gives 0x00 and
                // would be taken as a key0 press.
                if (tmpspi == 0xC0)
                {
                    Thread.Sleep(100);
                    continue;
                }

                string stride = "new 5key Dsp 0x1005: 0x" +  tmpspi.ToString("X");
                Log.Verbose(stride);
                //  ------------------------------key0拍照按键.-----------------------------------------------------------

                /*已检出数据：(可以区分五个触控按键)
                 * 按键1：01-0X--X1
                 * 按键2：02-0X--X2
                 * 按键3：03-0X--X3
                 * 按键4：04-0X--X4
                 * 按键5：05-0X--X5
                 * 松开键：07-0X--X7
                  */
                if ((tmpspi & 0x07) == 0x00 && key0StateType == ButtonStateType.Key_Up)
                {
                    // The code in the low three bits is 0x00 for key0, 0x01 to 0x04 for key1 to
                    // key4, and 0x07 for released. A press is accepted only from Key_Up, so a key
                    // that stays held does not restart the timer. Device_LastTimeSpan is one
                    // timestamp shared by all five blocks.
                    key0StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    Log.Information("key0 按下");
                }
                else
                {
                    // This branch runs on every pass that is not a fresh key0 press: while the key
                    // is held, on release, and while nothing is pressed. Elapsed time is measured
                    // from the last press or release of any key.
                    TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan2 = timeSpan.Subtract(Device_LastTimeSpan);
                    // Release is handled from Key_Down and also from None, the state left after a
                    // long press, so the key always returns to Key_Up.
                    if ((tmpspi & 0x07) == 0x07 && (key0StateType == ButtonStateType.Key_Down || key0StateType == ButtonStateType.None))
                    {
                        Log.Information("key0 抬起");
                        // Restarting the shared timestamp on release means the next key block in
                        // this same pass measures its elapsed time from now.
                        Device_LastTimeSpan = timeSpan;
                        // A click needs a short hold and the Key_Down state. Coming from None,
                        // because a long press already fired, the release makes no click.
                        if (timeSpan2.TotalMilliseconds <= buttonLongDownTime && key0StateType == ButtonStateType.Key_Down)
                        {
                            buttonCommandType = ButtonCommandType.Key0_Click;
                            IsDoAction = true;
                            Log.Information("key0 click");
                        }
                        key0StateType = ButtonStateType.Key_Up;
                    }
                    // The long press fires while the key is still held, on the first pass after
                    // the limit. If buttonLongDownTime were 1000, a release seen 400 ms after the
                    // press gives Key0_Click, but still holding at 1100 ms gives Key0_LClick at
                    // once.
                    if ((tmpspi & 0x07) == 0x00 && key0StateType == ButtonStateType.Key_Down && timeSpan2.TotalMilliseconds > buttonLongDownTime)
                    {
                        // None stops the long press from firing again on later passes and keeps
                        // the coming release from adding a click.
                        key0StateType = ButtonStateType.None;
                        buttonCommandType = ButtonCommandType.Key0_LClick;
                        IsDoAction = true;
                        Log.Information("key0 长按");
                    }
                }
                //  ----------------------------------end.-------------------------------------------------------------------
                //  ------------------------------key1预览切换按键.-----------------------------------------------------------
                /*已检出数据：(可以区分五个触控按键)
                * 按键1：01-0X--X1
                * 按键2：02-0X--X2
                * 按键3：03-0X--X3
                * 按键4：04-0X--X4
                * 按键5：05-0X--X5
                * 松开键：07-0X--X7
                 */
                if ((tmpspi & 0x07) == 0x01 && key1StateType == ButtonStateType.Key_Up)
                {
                    // Key1 uses the same press, click and long-press steps as key0, with code
                    // 0x01.
                    key1StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    Log.Information("key1 按下");
                }
                else
                {
                    TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan2 = timeSpan.Subtract(Device_LastTimeSpan);
                    // Only a key in Key_Down or None reacts to the shared release code. A key that
                    // is already Key_Up ignores it, so an idle 0x07 changes nothing.
                    if ((tmpspi & 0x07) == 0x07 && (key1StateType == ButtonStateType.Key_Down || key1StateType == ButtonStateType.None))
                    {
                        Log.Information("key1 抬起");
                        Device_LastTimeSpan = timeSpan;
                        if (timeSpan2.TotalMilliseconds <= buttonLongDownTime && key1StateType == ButtonStateType.Key_Down)
                        {
                            buttonCommandType = ButtonCommandType.Key1_Click;
                            IsDoAction = true;
                            Log.Information("key1 click");
                        }
                        key1StateType = ButtonStateType.Key_Up;
                    }
                    // This long press is checked after the release test above in the same pass.
                    // Both cannot match, because the code cannot be 0x01 and 0x07 at once.
                    if ((tmpspi & 0x07) == 0x01 && key1StateType == ButtonStateType.Key_Down && timeSpan2.TotalMilliseconds > buttonLongDownTime)
                    {
                        key1StateType = ButtonStateType.None;
                        buttonCommandType = ButtonCommandType.Key1_LClick;
                        IsDoAction = true;
                        Log.Information("key1 长按");
                    }
                }

                //  ----------------------------------end.-------------------------------------------------------------------

                //  ------------------------------key2返回按键.-----------------------------------------------------------
                /*已检出数据：(可以区分五个触控按键)
                * 按键1：01-0X--X1
                * 按键2：02-0X--X2
                * 按键3：03-0X--X3
                * 按键4：04-0X--X4
                * 按键5：05-0X--X5
                * 松开键：07-0X--X7
                 */
                if ((tmpspi & 0x07) == 0x02 && key2StateType == ButtonStateType.Key_Up)
                {
                    // Same press, click and long-press logic as key0, using code 0x02.
                    key2StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    Log.Information("key2 按下");
                }
                else
                {
                    TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan2 = timeSpan.Subtract(Device_LastTimeSpan);
                    // The release code 0x07 is the same for every key. If two keys were down
                    // together, this one release would end both of them in the same pass.
                    if ((tmpspi & 0x07) == 0x07 && (key2StateType == ButtonStateType.Key_Down || key2StateType == ButtonStateType.None))
                    {
                        Log.Information("key2 抬起");
                        Device_LastTimeSpan = timeSpan;
                        if (timeSpan2.TotalMilliseconds <= buttonLongDownTime && key2StateType == ButtonStateType.Key_Down)
                        {
                            buttonCommandType = ButtonCommandType.Key2_Click;
                            IsDoAction = true;
                            Log.Information("key2 click");
                        }
                        key2StateType = ButtonStateType.Key_Up;
                    }
                    if ((tmpspi & 0x07) == 0x02 && key2StateType == ButtonStateType.Key_Down && timeSpan2.TotalMilliseconds > buttonLongDownTime)
                    {
                        key2StateType = ButtonStateType.None;
                        buttonCommandType = ButtonCommandType.Key2_LClick;
                        IsDoAction = true;
                        Log.Information("key2 长按");
                    }
                }

                //  ----------------------------------end.-------------------------------------------------------------------

                //  ------------------------------key3上按键.-----------------------------------------------------------
                /*已检出数据：(可以区分五个触控按键)
                * 按键1：01-0X--X1
                * 按键2：02-0X--X2
                * 按键3：03-0X--X3
                * 按键4：04-0X--X4
                * 按键5：05-0X--X5
                * 松开键：07-0X--X7
                 */
                if ((tmpspi & 0x07) == 0x03 && key3StateType == ButtonStateType.Key_Up)
                {
                    // Key3 follows the same steps with code 0x03.
                    key3StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    Log.Information("key3 按下");
                }
                else
                {
                    TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan2 = timeSpan.Subtract(Device_LastTimeSpan);

                    if ((tmpspi & 0x07) == 0x07 && (key3StateType == ButtonStateType.Key_Down || key3StateType == ButtonStateType.None))
                    {
                        Log.Information("key3 抬起");
                        Device_LastTimeSpan = timeSpan;
                        if (timeSpan2.TotalMilliseconds <= buttonLongDownTime && key3StateType == ButtonStateType.Key_Down)
                        {
                            buttonCommandType = ButtonCommandType.Key3_Click;
                            IsDoAction = true;
                            Log.Information("key3 click");
                        }
                        key3StateType = ButtonStateType.Key_Up;
                    }
                    if ((tmpspi & 0x07) == 0x03 && key3StateType == ButtonStateType.Key_Down && timeSpan2.TotalMilliseconds > buttonLongDownTime)
                    {
                        key3StateType = ButtonStateType.None;
                        buttonCommandType = ButtonCommandType.Key3_LClick;
                        IsDoAction = true;
                        Log.Information("key3 长按");
                    }
                }
                //  ----------------------------------end.-------------------------------------------------------------------

                //  ------------------------------key4下按键.-----------------------------------------------------------
                /*已检出数据：(可以区分五个触控按键)
                * 按键1：01-0X--X1
                * 按键2：02-0X--X2
                * 按键3：03-0X--X3
                * 按键4：04-0X--X4
                * 按键5：05-0X--X5
                * 松开键：07-0X--X7
                 */
                if ((tmpspi & 0x07) == 0x04 && key4StateType == ButtonStateType.Key_Up)
                {
                    // Key4 follows the same steps with code 0x04.
                    key4StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    Log.Information("key4 按下");
                }
                else
                {
                    TimeSpan timeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan2 = timeSpan.Subtract(Device_LastTimeSpan);

                    if ((tmpspi & 0x07) == 0x07 && (key4StateType == ButtonStateType.Key_Down || key4StateType == ButtonStateType.None))
                    {
                        Log.Information("key4 抬起");
                        Device_LastTimeSpan = timeSpan;
                        if (timeSpan2.TotalMilliseconds <= buttonLongDownTime && key4StateType == ButtonStateType.Key_Down)
                        {
                            buttonCommandType = ButtonCommandType.Key4_Click;
                            IsDoAction = true;
                            Log.Information("key4 click");
                        }
                        key4StateType = ButtonStateType.Key_Up;
                    }
                    if ((tmpspi & 0x07) == 0x04 && key4StateType == ButtonStateType.Key_Down && timeSpan2.TotalMilliseconds > buttonLongDownTime)
                    {
                        key4StateType = ButtonStateType.None;
                        buttonCommandType = ButtonCommandType.Key4_LClick;
                        IsDoAction = true;
                        Log.Information("key4 长按");
                    }
                }
                //  ----------------------------------end.-------------------------------------------------------------------
              
                if (IsDoAction)
                {
                    // Only one command is run per pass. If two blocks finish an event in the same
                    // pass, the later block overwrites buttonCommandType, so the higher key wins.
                    ButtonCommandDo();
                }
                // The polling interval. With the read time added, long-press timing is only as
                // fine as one pass.
                Thread.Sleep(100);
            }
        }
      
        /// <summary>
        /// 按键动作
        /// </summary>
        public override void ButtonCommandDo()
        {
            // Rejects events that follow the previous event too closely, measured in real time
            // between calls.
            TimeSpan ValueTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            TimeSpan diff = ValueTimeSpan.Subtract(LastBtnClickTimeSpan);
            // The timestamp is updated before the comparison, so a rejected event also restarts
            // the window. With BtnClickTimeSpan at 500, events at 0, 300 and 600 ms are all
            // dropped after the first.
            LastBtnClickTimeSpan = ValueTimeSpan;
            if (diff.TotalMilliseconds < BtnClickTimeSpan)
            {
                Log.Information("间隔小于500ms,忽略本次按键！");
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
                return;
            }
            // Each UI branch uses Dispatcher.Invoke, which blocks this polling thread until the
            // lambda finishes on the UI thread. That way the flags cleared inside the lambda are
            // reset before the next read.
            if (buttonCommandType == ButtonCommandType.Key0_Click)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.Preview ||
                        MainWindow.videoState == MainWindow.VideoState.FullScreen)
                    {
                        // In Preview and FullScreen a short press of key0 takes a snapshot. In
                        // Recording it calls DoRecord instead.
                        mainWin.DoSnapshot();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.Recording)
                    {
                        mainWin.DoRecord();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        // A hard cast, so in FourSrceen the page content must be PageCapPre.
                        View.PageCapPre PA = (View.PageCapPre)mainWin.Page.Content;
                        PA.DoFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView
                        || MainWindow.videoState == MainWindow.VideoState.Playing
                        || MainWindow.videoState == MainWindow.VideoState.FocusMark)
                    {
                        // From ImageView, Playing or FocusMark, key0 calls DoPre.
                        mainWin.DoPre();
                    }
                    // This is a separate if, so it reads videoState as left by whichever branch
                    // above ran.
                    if (MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            // Answers the pending dfvPic with false and drops the reference. Key3
                            // in DelConfirm answers true instead.
                            MainWindow.dfvPic.DialogResult = false;
                            MainWindow.dfvPic = null;
                        }
                    }

                    // Clearing both flags is what lets the next pass start with no command
                    // pending.
                    IsDoAction = false;
                    buttonCommandType = ButtonCommandType.None;
                }));
            }
            //------------------------------------------------
            else if (buttonCommandType == ButtonCommandType.Key1_Click)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)//三屏->四屏
                    {
                        // In Preview the page is cast to PageCapPre and switched from the single
                        // view to the four-pane view.
                        View.PageCapPre picPre = (View.PageCapPre)mainWin.Page.Content;
                        picPre.oneSrceenPre.Visibility = Visibility.Collapsed;
                        picPre.fourSrceenPre.Visibility = Visibility.Visible;
                        // Hands the SDK the four pane handles. This is done before videoState
                        // becomes FourSrceen, so the state does not change before the call.
                        CaptureSDK.SetFourScreen(picPre.Pre1.Handle, picPre.Pre2.Handle, picPre.Pre3.Handle, picPre.Pre4.Handle);
                        MainWindow.videoState = MainWindow.VideoState.FourSrceen;
                        MainWindow.lastVideoState = MainWindow.VideoState.FourSrceen;
                        // In four-pane mode only the FocusMark and Backspace buttons stay visible.
                        mainWin.RecordBtn.Visibility = Visibility.Hidden;
                        mainWin.SnapshotBtn.Visibility = Visibility.Hidden;
                        mainWin.FocusMarkBtn.Visibility = Visibility.Visible;
                        mainWin.BackspaceBtn.Visibility = Visibility.Visible;
                        mainWin.MergeSaveBtn.Visibility = Visibility.Hidden;
                        mainWin.FullScreenBtn.Visibility = Visibility.Hidden;
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        // From FourSrceen, key1 calls DoPre.
                        mainWin.DoPre();
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                }));
            }
            //------------------------------------------------
            else if (buttonCommandType == ButtonCommandType.Key2_Click)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.Preview
                    || MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        try
                        {
                            // A failed DSP write is only logged, so the page still changes to the
                            // picture view.
                            CaptureSDK.WriteDsp(IOStateAddress3, LedOffValue, dspTimeOut);

                        }
                        catch (Exception e)
                        {
                            Log.Error(e.Message);
                        }

                        if (mainWin.Page.NavigationService.CanGoBack)
                        {
                            // Removes the most recent back entry from the navigation journal
                            // before the content is replaced.
                            mainWin.Page.NavigationService.RemoveBackEntry();
                        }
                        // Opens the picture view on the first picture and selects index 0 in both
                        // the view model and the list box. With an empty list it opens with null.
                        if (mainWin.mainViewModel.PicListBoxs.Count > 0)
                        {
                            mainWin.mainViewModel.CurPicSelectIndex = 0;
                            mainWin.picListBoxs.SelectedIndex = 0;
                            Model.Picture picture = mainWin.mainViewModel.PicListBoxs[0];
                            mainWin.Page.Content = new View.PagePicPre(mainWin, picture);
                        }
                        else
                        {
                            mainWin.Page.Content = new View.PagePicPre(mainWin, null);
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // ImageView can be set while another page, such as the marking view, is shown.
                        View.PagePicPre PA = mainWin.Page.Content as View.PagePicPre;
                        PA?.DoPicBack(true);
                    }
                    // Reached in every state, so the flags are cleared even when key2 does
                    // nothing.
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                }));
            }
            //------------------------------------------------
            else if (buttonCommandType == ButtonCommandType.Key3_Click)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)//四屏->三屏
                    {
                        View.PageCapPre picPre = (View.PageCapPre)mainWin.Page.Content;
                        // Leaves four-pane mode. The cast requires the page to be PageCapPre.
                        picPre.DoUnFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)//删除图片
                    {
                        // Deletes only when the index is within the list. With an empty list,
                        // Count 0 fails the test for any index, and -1 is also excluded.
                        if (mainWin.mainViewModel.CurPicSelectIndex >= 0 && mainWin.mainViewModel.CurPicSelectIndex < mainWin.mainViewModel.PicListBoxs.Count)
                        {
                            mainWin.DoDeletePic(mainWin.mainViewModel.PicListBoxs[mainWin.mainViewModel.CurPicSelectIndex]);
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                    {
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        // Confirms the pending dfvPic with true, drops it, then refreshes the
                        // picture page so the list reflects the result.
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = true;
                            MainWindow.dfvPic = null;
                            View.PagePicPre PA = (View.PagePicPre)mainWin.Page.Content;
                            PA.DoPicRefresh(true);
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        // The first key3 press in DelWatting moves to DelConfirm and calls
                        // DoPicNext(true). A second key3 press, now in DelConfirm, answers true.
                        MainWindow.videoState = MainWindow.VideoState.DelConfirm;
                        MainWindow.lastVideoState = MainWindow.VideoState.DelConfirm;
                        View.PagePicPre PA = (View.PagePicPre)mainWin.Page.Content;
                        PA.DoPicNext(true);
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                }));
            }
            //------------------------------------------------
            else if (buttonCommandType == ButtonCommandType.Key4_Click)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // The as-cast with ?. makes this a no-op when another page is shown in
                        // ImageView.
                        View.PagePicPre PA = mainWin.Page.Content as View.PagePicPre;
                        PA?.DoPicNext(true);
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                    {
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        // Key4 in DelConfirm answers false and returns to ImageView. Unlike the
                        // key0 and key3 branches, it leaves dfvPic set.
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = false;
                        }
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                }));
            }
            //------------------------------------------------
            else if (buttonCommandType == ButtonCommandType.Key0_LClick)
            {
                mainWin.Dispatcher.Invoke(new Action(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        // A long press of key0 calls DoRecord only in Preview. In any other state
                        // it does nothing.
                        mainWin.DoRecord();
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                }));
            }
            //------------------------------------------------
            else if (buttonCommandType == ButtonCommandType.Key1_LClick)
            {
                // This branch is not dispatched. It runs on the polling thread and touches only
                // the DSP register set at the start of ButtonCommand.
                int tmpLedStatus = CaptureSDK.ReadDsp(IOStateAddress3, dspTimeOut);
                // XOR flips bit 0x20 and leaves the rest. A read of 0x05 is written back as 0x25,
                // and the next long press turns 0x25 back into 0x05.
                tmpLedStatus ^= 0x20;
                CaptureSDK.WriteDsp(IOStateAddress3, tmpLedStatus, dspTimeOut);
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
            }
            else
            {
                // Key2_LClick, Key3_LClick and Key4_LClick reach this branch, so those long
                // presses are cleared with no action.
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
            }
        }
    }
}
