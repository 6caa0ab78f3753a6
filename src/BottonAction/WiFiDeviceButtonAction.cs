/*
 * Turns key reports from the Wi-Fi camera into UI actions. ButtonCommand starts a background task
 * that polls the device key status about every 100 ms. It maps each status code to a
 * ButtonCommandType, stores it in the shared buttonCommandType field and calls ButtonCommandDo.
 * ButtonCommandDo marshals the action onto the window's dispatcher, chooses the behaviour from the
 * static MainWindow.videoState, and then resets buttonCommandType to None and IsDoAction to false.
 * Dispatcher.Invoke blocks, so the poller waits for each action to finish before it sleeps and
 * polls again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Threading;

namespace IntraoralCamera.BottonAction
{
    public class WiFiDeviceButtonAction : ButtonAction
    {
        /// <summary>
        /// Returns at once after starting the polling task. Every call starts another task, and all
        /// of them stop only when MainWindow.ButtonCommandThreadState is false.
        /// </summary>
        public override void ButtonCommand(MainWindow mainWindow)
        {
            // ButtonCommandDo needs the window kept here for its Dispatcher, its pages and its
            // view model.
            mainWin = mainWindow;
            // Clears any command left over from before, so no stale action runs when polling
            // starts.
            buttonCommandType = ButtonCommandType.None;
            Task.Run(() =>
            {
                // Polling runs until MainWindow.ButtonCommandThreadState turns false; an exception
                // in one pass is logged, the pending command is dropped, and polling goes on.
                while (MainWindow.ButtonCommandThreadState)
                {
                    try
                    {
                        // The result goes into the shared static MainWindow.key_state. Zero or a
                        // negative value means no key was reported, and the loop just sleeps.
                        MainWindow.key_state = ML_Lib.ML_SendGetKeyStatus("192.168.10.123");

                        if (MainWindow.key_state > 0)
                        {
                            // Codes map in pairs per key: 3 and 6 are key 0 click and long click,
                            // 2 and 5 are key 1, and 1 and 4 are key 2.
                            if (MainWindow.key_state == 3)
                            {
                                buttonCommandType = ButtonCommandType.Key0_Click;
                            }
                            else if (MainWindow.key_state == 6)
                            {
                                buttonCommandType = ButtonCommandType.Key0_LClick;
                            }
                            else if (MainWindow.key_state == 2)
                            {
                                buttonCommandType = ButtonCommandType.Key1_Click;
                            }
                            else if (MainWindow.key_state == 5)
                            {
                                buttonCommandType = ButtonCommandType.Key1_LClick;
                            }
                            else if (MainWindow.key_state == 1)
                            {
                                buttonCommandType = ButtonCommandType.Key2_Click;
                            }
                            else if (MainWindow.key_state == 4)
                            {
                                buttonCommandType = ButtonCommandType.Key2_LClick;
                            }
                            else
                            {
                                // Any other positive code is ignored. The loop waits and polls
                                // again without running an action, and the next poll overwrites
                                // key_state.
                                Thread.Sleep(TimeSpan.FromMilliseconds(100));
                                continue;
                            }

                            // Cleared before dispatching, so the same report is not handled a
                            // second time.
                            MainWindow.key_state = 0;
                            IsDoAction = true;
                            // Runs synchronously on this thread and returns only after the
                            // dispatched UI action has completed.
                            ButtonCommandDo();

                            // Keeps polling to roughly ten queries per second, whether or not a
                            // key was handled.
                            Thread.Sleep(TimeSpan.FromMilliseconds(100));
                        }
                        else
                        {
                            Thread.Sleep(TimeSpan.FromMilliseconds(100));
                        }
                    }
                    catch (Exception ex)
                    {
                        Evlarix.Common.Log.Error(ex.Message);
                        // Drops the pending command, so a failed pass does not replay it on the
                        // next one.
                        buttonCommandType = ButtonCommandType.None;
                        IsDoAction = false;
                        Thread.Sleep(TimeSpan.FromMilliseconds(100));
                    }
                }
            });

        }

        /// <summary>
        /// Runs the action for the current buttonCommandType on the UI thread. Every branch ends
        /// with buttonCommandType set to None and IsDoAction set to false, including the two
        /// branches that do nothing.
        /// </summary>
        public override void ButtonCommandDo()
        {
            if (buttonCommandType == ButtonCommandType.Key0_Click)
            {
                // A key 0 short press depends on the view: Preview or FullScreen takes a snapshot,
                // Recording calls DoPre, four-screen view freezes, and ImageView, Playing or
                // FocusMark go back.
                mainWin.Dispatcher.Invoke(() =>
                {
                    // 抓拍
                    if (MainWindow.videoState == MainWindow.VideoState.Preview || MainWindow.videoState == MainWindow.VideoState.FullScreen)
                    {
                        mainWin.DoSnapshot();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.Recording)
                    {
                        mainWin.DoPre();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        ((View.PageCapPre)mainWin.Page.Content).DoFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView
                             || MainWindow.videoState == MainWindow.VideoState.Playing
                             || MainWindow.videoState == MainWindow.VideoState.FocusMark)
                    {
                        // 返回
                        mainWin.DoPre();
                    }

                    // This check is separate from the chain above. In DelWatting no earlier branch
                    // matches, so a key 0 press cancels the pending delete: the dialog is answered
                    // with false and the view returns to ImageView.
                    if (MainWindow.videoState == MainWindow.VideoState.DelWatting)
                    {
                        MainWindow.videoState = MainWindow.VideoState.ImageView;
                        // lastVideoState is set as well, so code that reads the previous state
                        // also sees ImageView.
                        MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                        if (MainWindow.dfvPic.IsInitialized)
                        {
                            MainWindow.dfvPic.DialogResult = false;
                            // Clearing dfvPic after answering it stops a later key press from
                            // answering the same dialog again.
                            MainWindow.dfvPic = null;
                        }
                    }

                    IsDoAction = false;
                    buttonCommandType = ButtonCommandType.None;
                });
            }
            else if (buttonCommandType == ButtonCommandType.Key1_Click)
            {
                mainWin.Dispatcher.Invoke(() =>
                {
                    // A key 1 short press does nothing in Preview. In every other state it acts on
                    // the current page or on the delete dialog.
                    if (MainWindow.videoState != MainWindow.VideoState.Preview)
                    {
                        if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                        {
                            // In four-screen view, key 1 goes back only while bHandleSleep is
                            // false. Otherwise a localized message is shown instead.
                            if (MainWindow.bHandleSleep == false)
                            {
                                mainWin.DoPre();
                            }
                            else
                            {
                                // OK is assigned between Unregister and Register, so the message
                                // box's OK button shows the "BtnOK" resource text.
                                MessageBoxManager.Unregister();
                                MessageBoxManager.OK = Application.Current.TryFindResource("BtnOK").ToString();
                                MessageBoxManager.Register();

                                // Called before MessageBox.Show, because Show blocks until the box
                                // closes. The arguments are 2 * 1000 = 2000 and "#32770", the
                                // Win32 dialog window class.
                                CommonFun.StartKiller(2 * 1000, "#32770");
                                // Show is modal and runs on the UI thread, so the poller stays
                                // blocked in Dispatcher.Invoke until the box is closed.
                                MessageBox.Show(String.Format(System.Globalization.CultureInfo.CurrentCulture, Application.Current.TryFindResource("MsgHandleSleep").ToString()));
                            }

                        }
                        else if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                        {
                            (mainWin.Page.Content as View.PagePicPre)?.DoPicBack(true);
                        }
                        else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                        {
                            // Key 1 in DelConfirm confirms the delete. It answers the dialog with
                            // true, returns to ImageView and refreshes the picture page.
                            MainWindow.videoState = MainWindow.VideoState.ImageView;
                            MainWindow.lastVideoState = MainWindow.VideoState.ImageView;
                            if (MainWindow.dfvPic.IsInitialized)
                            {
                                MainWindow.dfvPic.DialogResult = true;
                                MainWindow.dfvPic = null;

                                ((View.PagePicPre)mainWin.Page.Content).DoPicRefresh(true);
                            }
                        }
                        else if (MainWindow.videoState == MainWindow.VideoState.DelWatting)
                        {
                            // The first key 1 press in DelWatting only moves to DelConfirm, and a
                            // second press confirms. Key 0 in DelWatting and key 2 in DelConfirm
                            // cancel instead.
                            MainWindow.videoState = MainWindow.VideoState.DelConfirm;
                            MainWindow.lastVideoState = MainWindow.VideoState.DelConfirm;
                        }
                    }


                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                });
            }
            else if (buttonCommandType == ButtonCommandType.Key2_Click)
            {
                mainWin.Dispatcher.Invoke(() =>
                {
                    // A key 2 short press in Preview opens the picture viewer page.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        // Removes the most recent back-stack entry before the new page replaces
                        // the content.
                        if (mainWin.Page.NavigationService.CanGoBack)
                        {
                            mainWin.Page.NavigationService.RemoveBackEntry();
                        }
                        // With pictures present, index 0 is selected in both the view model and
                        // the list box and that picture is opened. With none, the page opens with
                        // a null picture.
                        if (mainWin.mainViewModel.PicListBoxs.Count > 0)
                        {
                            mainWin.mainViewModel.CurPicSelectIndex = 0;
                            mainWin.picListBoxs.SelectedIndex = 0;
                            Model.Picture pic = mainWin.mainViewModel.PicListBoxs[0];
                            mainWin.Page.Content = new View.PagePicPre(mainWin, pic);
                        }
                        else
                        {
                            mainWin.Page.Content = new View.PagePicPre(mainWin, null);
                        }
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.FourSrceen)
                    {
                        ((View.PageCapPre)mainWin.Page.Content).DoUnFreeze();
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        (mainWin.Page.Content as View.PagePicPre)?.DoPicNext(true);
                    }
                    else if (MainWindow.videoState == MainWindow.VideoState.DelConfirm)
                    {
                        // Key 2 in DelConfirm cancels: the dialog is answered with false and the
                        // view returns to ImageView.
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
                });
            }
            else if (buttonCommandType == ButtonCommandType.Key0_LClick)
            {
                mainWin.Dispatcher.Invoke(() =>
                {
                    // A key 0 long press acts only in Preview, where it calls DoRecord. In every
                    // other state it just resets.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview)
                    {
                        mainWin.DoRecord();
                    }

                    buttonCommandType = ButtonCommandType.None;
                    IsDoAction = false;
                });
            }
            else if (buttonCommandType == ButtonCommandType.Key1_LClick)
            {
                mainWin.Dispatcher.Invoke(() =>
                {
                    if (MainWindow.videoState == MainWindow.VideoState.ImageView)
                    {
                        // The bounds check skips the delete when nothing valid is selected. For
                        // example, with Count 3 only indexes 0 to 2 pass, while -1 or 3 do
                        // nothing.
                        if ((mainWin.mainViewModel.CurPicSelectIndex >= 0) && (mainWin.mainViewModel.CurPicSelectIndex < mainWin.mainViewModel.PicListBoxs.Count))
                        {
                            mainWin.DoDeletePic(mainWin.mainViewModel.PicListBoxs[mainWin.mainViewModel.CurPicSelectIndex]);
                        }
                    }

                    // A key 1 long press in Preview or FullScreen toggles horizontal flip: if
                    // HFlip or HVFlip is active it is closed, otherwise it is set.
                    if (MainWindow.videoState == MainWindow.VideoState.Preview || MainWindow.videoState == MainWindow.VideoState.FullScreen)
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
                });
            }
            else if (buttonCommandType == ButtonCommandType.Key2_LClick)
            {
                // A key 2 long press has no action. Only the state is reset, without going through
                // the dispatcher.
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
            }
            else
            {
                // None or any unmapped value only resets the state.
                buttonCommandType = ButtonCommandType.None;
                IsDoAction = false;
            }
        }
    }
}
