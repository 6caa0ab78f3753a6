/*
 * Polls the camera's three hardware buttons in a loop and turns presses into actions in the main
 * window. ButtonCommand runs until MainWindow.ButtonCommandThreadState turns false. Each pass
 * first takes a ready-made event code from MainWindow.key_state; failing that, it reads a DSP
 * register and runs a press/release state machine per key that yields a click or a long press.
 * Detection and execution share the inherited buttonCommandType and IsDoAction fields: detection
 * sets them, and ButtonCommandDo reads and then clears them. ButtonCommandDo drops a command that
 * comes too soon after the previous one, then acts on the command and on MainWindow.videoState,
 * mostly on the UI thread.
 */
using System;

using System.Threading;
using System.Windows;
using IntraoralCamera.Model;
using IntraoralCamera.View;
using Evlarix.Common;

namespace IntraoralCamera
{
    /// <summary>
    /// Three-key variant of ButtonAction. The key state fields, time thresholds, DSP addresses and
    /// timeout it uses are inherited; the only one assigned in this class is IOStateAddress3.
    /// </summary>
    class IOCA_Key3_ButtonAction:ButtonAction
    {
        public override void ButtonCommand(MainWindow mainWindow)
        {
            // Must be set before the loop starts, because both the Key2 click and the Key2 long
            // press read and write the DSP at this address.
            IOStateAddress3 = 0x1000;
            mainWin = mainWindow;
            buttonCommandType = ButtonCommandType.None;
            // Seeds the time of the last command with the current time, so any command within
            // BtnClickTimeSpan of this thread starting is dropped by ButtonCommandDo.
            LastBtnClickTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            // Each pass ends with a 100 ms sleep, so the buttons are sampled about ten times a
            // second for as long as the flag stays true.
            while (MainWindow.ButtonCommandThreadState)
            {
                //取按钮中断状态

                if (MainWindow.key_state > 0)//arm端按键中断
                {
                    // Each interrupt code is a single bit, two per key: 1 and 2 are key0 click and
                    // long press, 4 and 8 belong to key1, 16 and 32 to key2. A combined value such
                    // as 3 matches no branch, so no new command is set.
                    if (MainWindow.key_state == 1)                      
                    {
                        buttonCommandType = ButtonCommandType.Key0_Click;
                        IsDoAction = true;                 
                    }
                    else if(MainWindow.key_state == 2)
                    {
                        buttonCommandType = ButtonCommandType.Key0_LClick;
                        IsDoAction = true;
                    }
                    else if(MainWindow.key_state == 4)
                    {
                        buttonCommandType = ButtonCommandType.Key1_Click;
                        IsDoAction = true;                      
                    }
                    else if (MainWindow.key_state == 8)
                    {
                        buttonCommandType = ButtonCommandType.Key1_LClick;
                        IsDoAction = true;
                    }
                    else if(MainWindow.key_state == 16)
                    {
                        buttonCommandType = ButtonCommandType.Key2_Click;
                        IsDoAction = true;                 
                    }
                    else if(MainWindow.key_state == 32)
                    {
                        buttonCommandType = ButtonCommandType.Key2_LClick;
                        IsDoAction = true;                     
                    }
                    // Clears the code so the same interrupt is not handled again on the next pass.
                    MainWindow.key_state = 0;

                    if (IsDoAction)
                    {
                       ButtonCommandDo();
                    }
                    // After an interrupt the DSP register is not read on this pass; polling
                    // resumes on the next one.
                    Thread.Sleep(100);
                    continue;
                
                }
                // In this register each key reads as pressed when its bit is 0: key0 is bit 0x04,
                // key1 is 0x02 and key2 is 0x01.
                int GetTState = CaptureSDK .ReadDsp( IOStateAddress2, dspTimeOut);
                Log.Verbose("new 3key Dsp 0x1005: 0x" + GetTState.ToString("X"));
                // Skips the pass when any two bits are clear. For example, 0x01 has 0x04 and 0x02
                // clear, so key0 and key1 both count as down and nothing is done. The key states
                // are not changed, so the state machine resumes once only one key or none is down.
                if (((GetTState & 0x04) == 0x00 && (GetTState & 0x02) == 0x00) ||
                    ((GetTState & 0x04) == 0x00 && (GetTState & 0x1) == 0x00) ||
                    ((GetTState & 0x02) == 0x00 && (GetTState & 0x01) == 0x00))//从硬件读取的按压状态至少有两个按钮按下，则不做操作
                {
                    Thread.Sleep(100);
                    continue;
                }
                //第一个按钮
               
                if (((GetTState & 0x04) == 0x00) && key0StateType == ButtonStateType.Key_Up)//读取当前按验状态为按下态，且对上一次状态为抬起态
                {//设置上一次状态为按下态
                    // Moves from Key_Up to Key_Down only on the first pass that sees the bit
                    // clear. Later passes with the key still held go to the else branch, where the
                    // hold time is measured.
                    key0StateType = ButtonStateType.Key_Down;
                    // Device_LastTimeSpan is one field used by all three keys, so any key's press
                    // or release resets the reference time for the others.
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);//记录按按下的时间戳
                    Log.Information("key0 按下");
                }
                else
                {
                    TimeSpan curTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    // Elapsed time since the last recorded press or release, in wall-clock ticks
                    // from DateTime.Now.
                    TimeSpan timeSpan = curTimeSpan.Subtract(Device_LastTimeSpan);
     
                    if (((GetTState & 0x04) == 0x04))//读取当前按验状态为抬起态
                    {
                        // A release counts only after Key_Down or None. A key that is already
                        // Key_Up and still released does nothing here.
                        if (key0StateType == ButtonStateType.Key_Down||
                            key0StateType == ButtonStateType.None)//且对上一次状态为按下态或None态
                        {
                            Log.Information("key0 抬起");
                            Device_LastTimeSpan = curTimeSpan;//记录当前抬起的时的时间戳
                            // A release within buttonLongDownTime of the press is a click. Once
                            // the long press has fired, the state is None rather than Key_Down, so
                            // the later release only resets the key to Key_Up and gives no extra
                            // click.
                            if (timeSpan.TotalMilliseconds <= buttonLongDownTime)
                            {                            
                                if (key0StateType == ButtonStateType.Key_Down)
                                {
                                    buttonCommandType = ButtonCommandType.Key0_Click;
                                    IsDoAction = true;
                                    Log.Information("key0 click");
                                }                            
                            }
                            key0StateType = ButtonStateType.Key_Up;//设置上一次状态为抬起态                                  
                        }
                    }//按钮持续按压状态
                    else if (key0StateType == ButtonStateType.Key_Down && timeSpan.TotalMilliseconds > buttonLongDownTime)
                    {//如果上一次状态是按下，且按压时间大于长按时间，意味着按钮持续按下，且到达长按时间，认为是长按事件
                        key0StateType = ButtonStateType.None;//设置为None态，意味着长按事件只触发一次
                        buttonCommandType = ButtonCommandType.Key0_LClick;
                        IsDoAction = true;
                        Log.Information("key0 长按");
                    }                            
                }
                //第二个按键
               
                if (((GetTState & 0x02) == 0x00) && key1StateType == ButtonStateType.Key_Up)//读取当前按验状态为按下态，且对上一次状态为抬起态
                {//设置上一次状态为按下态
                    // Same press-edge logic as key0, applied to bit 0x02.
                    key1StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);//记录按按下的时间戳
                    Log.Information("key1 按下");
                }
                else
                {
                    TimeSpan curTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan = curTimeSpan.Subtract(Device_LastTimeSpan);
                    // Bit 0x02 set means key1 is up. The click and long-press rules match key0
                    // step for step.
                    if (((GetTState & 0x02) == 0x02))//读取当前按验状态为抬起态
                    {
                        if (key1StateType == ButtonStateType.Key_Down ||
                            key1StateType == ButtonStateType.None)//且对上一次状态为按下态或None态
                        {
                            Log.Information("key1 抬起");
                            Device_LastTimeSpan = curTimeSpan;//记录当前抬起的时的时间戳
                            if (timeSpan.TotalMilliseconds <= buttonLongDownTime)
                            {
                                if (key1StateType == ButtonStateType.Key_Down)
                                {
                                    buttonCommandType = ButtonCommandType.Key1_Click;
                                    IsDoAction = true;
                                    Log.Information("key1 click");
                                }
                            }
                            key1StateType = ButtonStateType.Key_Up;//设置上一次状态为抬起态                                  
                        }
                    }//按钮持续按压状态
                    else if (key1StateType == ButtonStateType.Key_Down && timeSpan.TotalMilliseconds > buttonLongDownTime)
                    {//如果上一次状态是按下，且按压时间大于长按时间，意味着按钮持续按下，且到达长按时间，认为是长按事件
                        key1StateType = ButtonStateType.None;//设置为None态，意味着长按事件只触发一次
                        buttonCommandType = ButtonCommandType.Key1_LClick;
                        IsDoAction = true;
                        Log.Information("key1 长按");
                    }
                }
                //第三个按键
               
                if (((GetTState & 0x01) == 0x00) && key2StateType == ButtonStateType.Key_Up)//读取当前按验状态为按下态，且对上一次状态为抬起态
                {//设置上一次状态为按下态
                    // Same press-edge logic as key0, applied to bit 0x01.
                    key2StateType = ButtonStateType.Key_Down;
                    Device_LastTimeSpan = new TimeSpan(DateTime.Now.Ticks);//记录按按下的时间戳
                    Log.Information("key2 按下");
                }
                else
                {
                    TimeSpan curTimeSpan = new TimeSpan(DateTime.Now.Ticks);
                    TimeSpan timeSpan = curTimeSpan.Subtract(Device_LastTimeSpan);

                    // Bit 0x01 set means key2 is up. Its click is only reported on release, within
                    // buttonLongDownTime of the press.
                    if (((GetTState & 0x01) == 0x01))//读取当前按验状态为抬起态
                    {
                        if (key2StateType == ButtonStateType.Key_Down ||
                            key2StateType == ButtonStateType.None)//且对上一次状态为按下态或None态
                        {
                            Log.Information("key2 抬起");
                            Device_LastTimeSpan = curTimeSpan;//记录当前抬起的时的时间戳
                            if (timeSpan.TotalMilliseconds <= buttonLongDownTime)
                            {
                                if (key2StateType == ButtonStateType.Key_Down)
                                {
                                    buttonCommandType = ButtonCommandType.Key2_Click;
                                    IsDoAction = true;
                                    Log.Information("key2 click");
                                }
                            }
                            key2StateType = ButtonStateType.Key_Up;//设置上一次状态为抬起态                                  
                        }
                    }//按钮持续按压状态
                    else if ((key2StateType == ButtonStateType.Key_Down)&& timeSpan.TotalMilliseconds > buttonLongDownTime)
                    {//如果上一次状态是按下，且按压时间大于长按时间，意味着按钮持续按下，且到达长按时间，认为是长按事件
                        key2StateType = ButtonStateType.None;//设置为None态，意味着长按事件只触发一次
                        buttonCommandType = ButtonCommandType.Key2_LClick;
                        IsDoAction = true;
                        Log.Information("key2 长按");
                    }
                }
                //最终处理

                if (IsDoAction)
                {
                    ButtonCommandDo();
                }
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Runs one pending command and always leaves buttonCommandType as None and IsDoAction
        /// false. Each branch resets them, either inside the UI delegate or directly.
        /// </summary>
        public override void ButtonCommandDo()
        {
            TimeSpan curTimeSpan2 = new TimeSpan(DateTime.Now.Ticks);
            TimeSpan tempIntervalTimeSpan = curTimeSpan2.Subtract(LastBtnClickTimeSpan);
            // Updated even when the command is then dropped. With the 500 ms the log message
            // cites, commands at 0, 300 and 600 ms drop both later ones, because each is measured
            // against the one just before it.
            LastBtnClickTimeSpan = curTimeSpan2;
            if (tempIntervalTimeSpan.TotalMilliseconds < BtnClickTimeSpan)//如果点击间隔小于0.5s则认为是重复点击直接忽略
            {
                Log.Information("间隔小于500ms,忽略本次按键！");
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
                return;
            }
            // Dispatcher.Invoke runs the delegate on the UI thread and blocks this polling thread
            // until it returns. A return inside the delegate only leaves the delegate, so the
            // outer return is what ends the method.
            if (buttonCommandType == ButtonCommandType.Key0_Click)
            {           
                //点击按钮0，进行拍照
                mainWin.Dispatcher.Invoke(delegate
                {
                    // Key0 click depends on the view: a snapshot in preview or full screen,
                    // toggling the recording while recording, freezing the four-screen view, or
                    // going back to preview from image view, playback or focus marking.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview||
                          MainWindow.videoState == MainWindow.VideoState.FullScreen)
                    {
                        mainWin.DoSnapshot();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.Recording)
                    {
                        mainWin.DoRecord();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)//控制冻结当前四个屏幕
                    {                        
                        // The cast assumes the page content is a PageCapPre whenever the state is
                        // FourSrceen.
                        PageCapPre pageCapPre = (PageCapPre)mainWin.Page.Content;
                        pageCapPre.DoFreeze();                        
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView || 
                        MainWindow.videoState == MainWindow.VideoState.Playing||
                        MainWindow.videoState == MainWindow.VideoState.FocusMark)
                    {
                        mainWin.DoPre();
                    }
                    // A separate check, not part of the else-if chain. In DelWatting, key0 sets
                    // dfvPic.DialogResult to false and returns both state fields to ImageView.
                    if (MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = false;
                            MainWindow.dfvPic = null;
                        }
                    }

                    IsDoAction = false;
                    buttonCommandType = ButtonCommandType.None;    
                    return;

                });
                 return;
            }
            if (buttonCommandType == ButtonCommandType.Key1_Click)
            {
                //点击按钮1，退出图片查看状态
                mainWin.Dispatcher.Invoke(delegate
                {
                    // Switches preview to four-screen mode: swaps the preview panels, passes the
                    // four preview handles to the capture SDK, and sets both state fields so that
                    // later key presses follow four-screen rules.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)//控制4屏预览
                    {
                        PageCapPre captureComPage = (PageCapPre)mainWin.Page.Content;
                        captureComPage.oneSrceenPre.Visibility = Visibility.Hidden;
                        captureComPage.fourSrceenPre.Visibility = Visibility.Visible;
                        CaptureSDK.SetFourScreen(captureComPage.Pre1.Handle, captureComPage.Pre2.Handle, captureComPage.Pre3.Handle, captureComPage.Pre4.Handle);

                        MainWindow.videoState = MainWindow.VideoState.FourSrceen;
                        MainWindow.lastVideoState = MainWindow.VideoState.FourSrceen;

                        // Shows only the buttons for the four-screen view: focus mark, four screen
                        // and backspace.
                        mainWin.RecordBtn.Visibility = Visibility.Collapsed;
                        mainWin.SnapshotBtn.Visibility = Visibility.Collapsed;
                        mainWin.FocusMarkBtn.Visibility = Visibility.Visible;
                        mainWin.FourSrceenBtn.Visibility = Visibility.Visible;
                        mainWin.BackspaceBtn.Visibility = Visibility.Visible;
                        mainWin.MergeSaveBtn.Visibility = Visibility.Collapsed; 
                        mainWin.FullScreenBtn.Visibility = Visibility.Collapsed;
              
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)//控制四屏结束回到主页
                    {
                        mainWin.DoPre();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)//控制上一张图片
                    {
                        // The page type is checked by name before the cast, because ImageView may
                        // be set while another page is shown.
                        if ("PagePicPre" == mainWin.Page.Content.GetType().Name)
                        {
                            PagePicPre pagePicPre = (PagePicPre)mainWin.Page.Content;
                            pagePicPre.DoPicBack(true);
                        }                  
                    }                     
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)//控制删除确认框
                    {
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        // In DelConfirm, key1 confirms by setting DialogResult to true, then
                        // refreshes the picture page so it reflects the deletion.
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = true;
                            MainWindow.dfvPic = null;
                            if ("PagePicPre" == mainWin.Page.Content.GetType().Name)
                            {
                                PagePicPre pagePicPre = (PagePicPre)mainWin.Page.Content;
                                pagePicPre.DoPicRefresh(true);
                            }
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        // Key1 in DelWatting only moves to DelConfirm. Key1 confirms on a later
                        // press, and key2 cancels.
                        MainWindow.videoState = MainWindow.VideoState.DelConfirm;
                        MainWindow.lastVideoState = MainWindow.VideoState.DelConfirm;                  
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                    return;
                });
                return;
            }
            if (buttonCommandType == ButtonCommandType.Key2_Click)
            {
                //点击按钮2，进入图片查看状态，默认查看最后一张图片               
                mainWin.Dispatcher.Invoke(delegate
                {
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                            try
                            {
                                // Before leaving preview, bit 0x20 at IOStateAddress3 is cleared
                                // if it is set: XOR with a set bit clears it. DSP errors are
                                // logged and do not stop the switch to the picture page.
                                int GetTState = CaptureSDK.ReadDsp(IOStateAddress3, dspTimeOut);
                                if ((GetTState & 0x20)==0x20)
                                {
                                    CaptureSDK.WriteDsp(IOStateAddress3,(GetTState^0x20), dspTimeOut);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex.Message);
                            }
                            if (mainWin.Page.NavigationService.CanGoBack)
                            {
                                // Removes the newest back entry of the navigation service before
                                // the page content is replaced.
                                mainWin.Page.NavigationService.RemoveBackEntry(); 
                            }
                            //默认打开图片视图/
                            if (mainWin.mainViewModel.PicListBoxs.Count > 0)
                        {
                            mainWin.mainViewModel.CurPicSelectIndex = 0;
                            mainWin.picListBoxs.SelectedIndex = 0;
                            Picture pic = mainWin.mainViewModel.PicListBoxs[0];
                            mainWin.Page.Content = new PagePicPre(mainWin, pic);
                        }
                        else
                       {
                           mainWin.Page.Content = new PagePicPre(mainWin, null);
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        // Key2 in four-screen mode undoes the freeze that the key0 click applies.
                        PageCapPre pageCapPre = (PageCapPre)mainWin.Page.Content;
                        pageCapPre.DoUnFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // As for key1, ImageView can be set while another page is shown.
                        PagePicPre pagePicPre = mainWin.Page.Content as PagePicPre;
                        pagePicPre?.DoPicNext(true);
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                    {
                        // In DelConfirm, key2 cancels by setting DialogResult to false and returns
                        // to ImageView.
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = false;
                            MainWindow.dfvPic = null;
                        }
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                    return;
                });
                return;
            }
            if (buttonCommandType == ButtonCommandType.Key0_LClick)//点击按钮0 长按 进行录制
            {               
                mainWin.Dispatcher.Invoke(delegate
                {
                    // A key0 long press starts recording only from preview; in any other state it
                    // does nothing.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        mainWin.DoRecord();
                    }
                    buttonCommandType = ButtonCommandType.None;      
                    IsDoAction = false;
                    return;
                });
                return;
            }
            if (buttonCommandType == ButtonCommandType.Key1_LClick)//点击按钮1 长按 删除当前图片或视频左右翻转
            {               
                mainWin.Dispatcher.Invoke(delegate
                {    
                    if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // The bounds check keeps the index within PicListBoxs; a negative index or
                        // one past the end deletes nothing.
                        if ((mainWin.mainViewModel.CurPicSelectIndex >= 0) && (mainWin.mainViewModel.CurPicSelectIndex < mainWin.mainViewModel.PicListBoxs.Count))
                        {
                            mainWin.DoDeletePic(mainWin.mainViewModel.PicListBoxs[mainWin.mainViewModel.CurPicSelectIndex]);
                        }
                    }
                    // Checked after the deletion branch, not as an else. In preview or full
                    // screen, this toggles horizontal flip: if the flip state already includes it
                    // (HFlip or HVFlip), it is closed, otherwise it is set.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview||MainWindow.videoState == MainWindow.VideoState.FullScreen)
                    {
                        if (MainWindow.flipState == MainWindow.FlipState.HFlip || MainWindow.flipState == MainWindow.FlipState.HVFlip)
                        {
                            mainWin.CloseHFlip();
                        }
                        else
                        {
                            mainWin.SetHFlip();
                        }
                    }
                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                    return;
                });
                return;
            }
            if (buttonCommandType == ButtonCommandType.Key2_LClick)//点击按钮2 长按 切换DSP状态位0x20
            {
                // Toggles bit 0x20 at IOStateAddress3 by XOR: 0x25 becomes 0x05 and 0x05 becomes
                // 0x25. This branch uses no UI objects, so it runs directly on the polling thread
                // without the dispatcher.
                int GetTState = CaptureSDK.ReadDsp(IOStateAddress3, dspTimeOut);
                CaptureSDK.WriteDsp(IOStateAddress3, (GetTState ^ 0x20), dspTimeOut);
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
                return;
            }
            else
            {
                // For None or any other command, only the shared fields are reset.
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
                return;
            }
        }
    }
}
