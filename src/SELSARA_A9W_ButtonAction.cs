using System;
using System.Threading;

namespace IntraoralCamera
{
    /// <summary>
    /// SELSARA A9W handpiece: the same three keys as SELSARA_Key3, but no register to poll; it sends
    /// its keys as the global hotkeys that MainWindow.WndProc turns into MainWindow.key_state.
    /// </summary>
    class SELSARA_A9W_ButtonAction : SELSARA_Key3_ButtonAction
    {
        /// <summary>
        /// key_state codes 1, 2, 4, 8, 16 and 32 are key0 click and long press, key1, key2.
        /// </summary>
        private static readonly int[] keyStates = { 1, 2, 4, 8, 16, 32 };

        public override void ButtonCommand(MainWindow mainWindow)
        {
            mainWin = mainWindow;
            buttonCommandType = ButtonCommandType.None;
            LastBtnClickTimeSpan = new TimeSpan(DateTime.Now.Ticks);
            while (MainWindow.ButtonCommandThreadState)
            {
                int state = Array.IndexOf(keyStates, MainWindow.key_state);
                if (state >= 0)
                {
                    // Cleared first, so each key is handled once.
                    MainWindow.key_state = 0;
                    buttonCommandType = ButtonCommandType.Key0_Click + state;
                    IsDoAction = true;
                    ButtonCommandDo();
                }
                Thread.Sleep(100);
            }
        }
    }
}
