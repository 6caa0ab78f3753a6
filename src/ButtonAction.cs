using System;

namespace IntraoralCamera
{
    /// <summary>
    /// 手柄按键动作基类. MainWindow.ButtonCommand starts one action for the device type it sees, on
    /// the button thread; the key state is shared, so it is static.
    /// </summary>
    public abstract class ButtonAction
    {
        public enum ButtonCommandType
        {
            None,
            Key0_Click,
            Key0_LClick,
            Key1_Click,
            Key1_LClick,
            Key2_Click,
            Key2_LClick,
            Key3_Click,
            Key3_LClick,
            Key4_Click,
            Key4_LClick
        }

        public enum ButtonStateType
        {
            None,
            Key_Up,
            Key_Down
        }

        /// <summary>
        /// The command waiting for ButtonCommandDo, and whether there is one.
        /// </summary>
        public static ButtonCommandType buttonCommandType = ButtonCommandType.None;
        public static bool IsDoAction = false;

        public static ButtonStateType key0StateType = ButtonStateType.Key_Up;
        public static ButtonStateType key1StateType = ButtonStateType.Key_Up;
        public static ButtonStateType key2StateType = ButtonStateType.Key_Up;
        public static ButtonStateType key3StateType = ButtonStateType.Key_Up;
        public static ButtonStateType key4StateType = ButtonStateType.Key_Up;

        /// <summary>
        /// Time of the last key press or release, and of the last command.
        /// </summary>
        public static TimeSpan Device_LastTimeSpan;
        public static TimeSpan LastBtnClickTimeSpan;

        /// <summary>
        /// Commands closer together than this many milliseconds are dropped.
        /// </summary>
        public const int BtnClickTimeSpan = 500;
        /// <summary>
        /// A key held longer than this many milliseconds is a long press.
        /// </summary>
        public static int buttonLongDownTime = 1000;
        public static int dspTimeOut = 100;

        /// <summary>
        /// DSP registers: the key state, and the LED state.
        /// </summary>
        public static int IOStateAddress2 = 0x1005;
        public static int IOStateAddress3 = 0x1000;
        /// <summary>
        /// LED register values written for ARI_Z1: the LED bit 0x20 set, and cleared.
        /// </summary>
        public const int LedOnValue = 0x20;
        public const int LedOffValue = 0x00;

        public static MainWindow mainWin;

        /// <summary>
        /// All keys up and no command pending.
        /// </summary>
        public void init()
        {
            key0StateType = ButtonStateType.Key_Up;
            key1StateType = ButtonStateType.Key_Up;
            key2StateType = ButtonStateType.Key_Up;
            key3StateType = ButtonStateType.Key_Up;
            key4StateType = ButtonStateType.Key_Up;
            buttonCommandType = ButtonCommandType.None;
            IsDoAction = false;
        }

        /// <summary>
        /// Reads the keys until MainWindow.ButtonCommandThreadState goes false, handing each
        /// command to ButtonCommandDo.
        /// </summary>
        public abstract void ButtonCommand(MainWindow mainWindow);

        public abstract void ButtonCommandDo();
    }
}
