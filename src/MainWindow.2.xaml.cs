/*
 * Declares a delegate type for image-setting callbacks and ML_Lib, the P/Invoke bindings to the
 * native ml_camera.dll. The bindings cover camera preview, frame reads, connection checks,
 * recording, and device queries for key status, battery and version. WiFiDeviceButtonAction polls
 * ML_SendGetKeyStatus through this class.
 */
using IntraoralCamera.BottonAction;
using IntraoralCamera.Model;
using IntraoralCamera.View;
using System;
using System.Data.OleDb;
using System.Drawing;
using System.IO.Ports;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AForge.Video.FFMPEG;
using System.Windows.Markup;
using System.Windows.Xps.Packaging;
using System.Windows.Forms;
using WindowsFormsHost = System.Windows.Forms.Integration.WindowsFormsHost;
using Microsoft.Win32;
using System.Data.SQLite;
using System.Data.Common;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Serialization;
using Xceed.Words.NET;
using System.Printing;
using Microsoft.Win32.SafeHandles;

namespace IntraoralCamera
{
    /// <summary>
    /// Matches any method that takes a target Image control and a file name and returns nothing.
    /// </summary>
    public delegate void SetImageSourceHandler(System.Windows.Controls.Image image, string fileName);

    public static class ML_Lib
    {
        /// <summary>
        /// Every import names this library, so it must be loadable from the process search path at
        /// the first call, or a DllNotFoundException is thrown.
        /// </summary>
        const string ML_LIB = "ml_camera.dll";

        /// <summary>
        /// Every import uses Cdecl, so the native exports must use that convention. String
        /// parameters marshal as ANSI text, the default when no CharSet is given.
        /// </summary>
        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ML_StartPreview(String ip);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_StopPreview(IntPtr pCamera);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ML_GetVideoFrameWithDegree(IntPtr pCamera, byte[] frameBuf, ref float ts);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool ML_IsDeviceConnected(IntPtr pCamera);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_StartRecord(IntPtr pAvi, string fileName);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_SetVideoParams(IntPtr pAvi, int width, int height, int fps);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_AddVideoData(IntPtr pAvi, byte[] data, int length);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_SetAudioParams(IntPtr pAvi, int channel, int samplepersec, int bit);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_AddAudioData(IntPtr pAvi, byte[] data, int length);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_StopRecord(IntPtr pAvi);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ML_InitRecord();//init record;

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ML_DeInitRecord(IntPtr pAvi);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ML_SendGetKeyStatus(String ip);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ML_SendGetBattery(String ip);

        [DllImport(ML_LIB, CallingConvention = CallingConvention.Cdecl)]
        public static extern int ML_SendGetVersion(String ip);
    }
}
