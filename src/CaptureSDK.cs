/*
 * Wraps a native camera SDK and a second camera library (ML_Lib) so a WinForms app can preview,
 * photograph and record the video stream. StartPreNew opens the camera and runs one worker task.
 * That task decodes each JPEG frame, applies the flip chosen in MainWindow, scales it and posts it
 * to a PictureBox. The UI thread asks for photos and recordings only by setting static volatile
 * flags and paths, which the worker reads on its next decoded frame. StopPreNew clears the preview
 * flag and waits for the worker to close any recording and release the camera.
 */
using Microsoft.Win32.SafeHandles;
using Evlarix.Common;
using System;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace IntraoralCamera
{
    class CaptureSDK
    {
        /// <summary>
        /// Address handed to ML_StartPreview when the preview opens.
        /// </summary>
        public const string SERVER_IP = "192.168.10.123";
        /// <summary>
        /// Size of the buffer each JPEG frame is read into (2,097,152 bytes).
        /// </summary>
        const int FRAME_SIZE = 2 * 1024 * 1024;
        const int READ_SIZE = 32 * 1024;
        /// <summary>
        /// These flags are written by UI calls and read by the preview worker, so volatile makes
        /// each change visible on the worker's next pass.
        /// </summary>
        static volatile bool TakePhotoFlag = false;
        static volatile bool IsRecording = false;
        static volatile bool IsPreview = false;
        public static volatile string PhotoFileName = "";
        static volatile string RecordFileName = "";
        /// <summary>
        /// Native callback signature using cdecl, registered through SetOnMousePressCallbackFunc.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OnMousePressCallBack(int ev, int x, int y, int flags, IntPtr param);

        /// <summary>
        /// Window handle that SetParentHwndNew sets and the preview worker draws through via g.
        /// </summary>
        static IntPtr videHander = IntPtr.Zero;
        /// <summary>
        /// Passed by ref to CheckDev, which fills its three ints.
        /// </summary>
        public struct tagDevInfo
        {
            public int totalNum;	// 总数量
            public int index;	// 设备ID
            public int type;	// 设备类型
        };

        //dll声明
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "InitSdk")]
        public static extern void InitSdk();
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "UnInitSdk")]
        public static extern void UnInitSdk();
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Add")]
        public static extern int Add(int a, int b);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetCapState")]
        public static extern int GetCapState();
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "CheckDev")]
        public static extern int CheckDev(ref tagDevInfo tagDI);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "HasSignal")]
        public static extern int HasSignal();
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetFreeze")]
        public static extern int SetFreeze(int iWndIndex);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetUnFreeze")]
        public static extern int SetUnFreeze(int iWndIndex);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetResolution")]
        public static extern int SetResolution(int Id, int width, int height);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetFourScreen")]
        public static extern int SetFourScreen(IntPtr hShowWnd1, IntPtr hShowWnd2, IntPtr hShowWnd3, IntPtr hShowWnd4);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetFourToOne")]
        public static extern int SetFourToOne();
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "StartPre")]
        public static extern int StartPre(IntPtr intPtr);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetParentHwnd")]
        public static extern void SetParentHwnd(IntPtr intPtr,int isFullScreen);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetOneOrFourScreen")]
        public static extern int SetOneOrFourScreen(int num, IntPtr hShowWnd, IntPtr hShowWnd1, IntPtr hShowWnd2, IntPtr hShowWnd3, IntPtr hShowWnd4);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "StopPre")]
        public static extern void StopPre();
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Snapshot")]
        public static extern int Snapshot(string pRecordFileName);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "Record")]
        public static extern int Record(string pRecordFileName, string pThumbFileName);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetOsdText")]
        public static extern void SetOsdText(string pOsdText);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetTempRootPath")]
        public static extern void SetTempRootPath(string sTmepPaht);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "WriteDsp")]
        public static extern void WriteDsp(int address, int data);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "ReadDsp")]
        public static extern int ReadDsp(int address);
        [DllImport("CaptureSDK.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetIFlip")]
        public static extern void SetIFlip(int flip);
        [DllImport("CaptureSDK.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SetOnMousePressCallbackFunc")]
        public static extern void SetOnMousePressCallbackFunc(OnMousePressCallBack onMousePressCallBack);

        //拍照
        public static int SnapshotNew(string pRecordFileName)
        {
            // The path is stored before the flag is raised, so the worker never sees the flag with
            // a stale path. The method returns 1 at once, and the JPEG is written on the next
            // decoded frame. If no preview is running, nothing is saved.
            RecordFileName = pRecordFileName;
            TakePhotoFlag = true;
            return 1;
        }
        public static IntraoralCamera.Model.Video mVideo = null;
        public static int StartRecord(IntraoralCamera.Model.Video video)
        {
            // The video model is stored before recording is switched on, because the worker reads
            // its file names when it opens the writer.
            mVideo = video;
            IsRecording = true;
            return 1;
        }

        public static int StopRecord()
        {
            // The worker closes the writer on its next decoded frame or when the preview loop
            // ends, so the file may still be open for a moment after this returns.
            IsRecording = false;
            return 1;
        }
       
        /// <summary>
        /// Set by StartPreNew and awaited by StopPreNew.
        /// </summary>
        static Task previewTask = null;

        /// <summary>
        /// Ends the frame loop of StartPreNew and waits until it has let the camera go, so that a
        /// new preview never runs beside the old one.
        /// </summary>
        public static void StopPreNew()
        {
            IsPreview = false;
            if (previewTask != null)
            {
                previewTask.Wait();
                previewTask = null;
            }
        }


        static int W = 0;
        static int H = 0;
        static System.Drawing.Graphics g;

        public static void SetParentHwndNew(IntPtr intPtr, int isFullScreen)
        {
            // The old Graphics is disposed before a new one is made for the new window.
            videHander = intPtr;
            g?.Dispose();
            g = System.Drawing.Graphics.FromHwnd(videHander);
            // A handle that is not a WinForms control takes its size from the working area of the
            // first entry in Screen.AllScreens. Otherwise it uses the control's own size.
            if (Control.FromHandle(intPtr) == null)
            {
                W = System.Windows.Forms.Screen.AllScreens[0].WorkingArea.Width;
                H = System.Windows.Forms.Screen.AllScreens[0].WorkingArea.Height;
            }
            else
            {
                W = Control.FromHandle(intPtr).Width;
                H = Control.FromHandle(intPtr).Height;
            } 
        }

        /// <summary>
        /// Mirrors the image left to right in place. Any GDI+ error is swallowed and leaves the
        /// image unchanged.
        /// </summary>
        public static void HorizontalFlip(ref System.Drawing.Image bmp)
        {
            try
            {
                int w = bmp.Width;
                int h = bmp.Height;
                using (Graphics graphic = Graphics.FromImage(bmp))
                {
                    Rectangle destRect = new System.Drawing.Rectangle(0, 0, w, h);
                    bmp.RotateFlip(RotateFlipType.RotateNoneFlipX);
                    graphic.DrawImage(bmp, destRect);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rotate180FlipX comes out as a top-to-bottom mirror. As with HorizontalFlip, errors are
        /// ignored.
        /// </summary>
        public static void VerticalFlip( ref System.Drawing.Image bmp)
        {
            try
            {
                int w = bmp.Width;
                int h = bmp.Height;
                using (Graphics graphic = Graphics.FromImage(bmp))
                {
                    Rectangle destRect = new System.Drawing.Rectangle(0, 0, w, h);
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipX);
                    graphic.DrawImage(bmp, destRect);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A second call while a preview runs returns at once, so only one worker ever holds the
        /// camera.
        /// </summary>
        public static async void StartPreNew(PictureBox picBox,int w,int h)
        {
            if (IsPreview)
            {
                return;
            }
            AForge.Video.FFMPEG.VideoFileWriter writer = null;
            byte[] jpg_buf = new byte[FRAME_SIZE];
            float degree=0;

            // The camera is opened on the calling thread, and the worker releases it after its
            // loop ends.
            IntPtr pCamera = ML_Lib.ML_StartPreview(SERVER_IP);

            W = w;
            H = h;

            // The flag is raised before the task starts, so the loop condition is already true
            // when it is first checked.
            IsPreview = true;
            previewTask = Task.Run(() => {
                g?.Dispose();
                g = System.Drawing.Graphics.FromHwnd(videHander);
                // 循环取jpg格式图片
                while (IsPreview)
                {
                    // The return value is the number of bytes written into jpg_buf. A value of
                    // zero or less means no frame was ready, so the loop sleeps 5 ms instead of
                    // spinning.
                    int size = ML_Lib.ML_GetVideoFrameWithDegree(pCamera, jpg_buf,ref degree);
                    if (size > 0)
                    {
                        System.Drawing.Bitmap bitPic;
                        System.Drawing.Image sourceImg = byteArrayToImage(jpg_buf, size);
                        // A frame that does not decode, such as a partial JPEG, is skipped.
                        if (sourceImg == null)
                        {
                            continue;
                        }
                        // HVFlip passes both tests and gets both mirrors, which comes out as a
                        // 180-degree turn.
                        if (MainWindow.flipState == MainWindow.FlipState.VFlip || MainWindow.flipState == MainWindow.FlipState.HVFlip)
                        {
                            VerticalFlip(ref sourceImg);
                        }
                        if (MainWindow.flipState == MainWindow.FlipState.HFlip || MainWindow.flipState == MainWindow.FlipState.HVFlip)
                        {
                            HorizontalFlip(ref sourceImg);
                        }

                        // Every frame is scaled to a fixed 1280x960 whatever its source size, so a
                        // 640x480 frame is doubled in each direction. Photos and recordings
                        // therefore all share this size.
                        bitPic = new Bitmap(sourceImg, 1280, 960);
                        sourceImg.Dispose();
                        // The photo and video frame are taken from bitPic before it is posted,
                        // because the UI thread disposes it once a later frame replaces it.
                        if (TakePhotoFlag)
                        {
                            TakePhotoFlag = false;
                            bitPic.Save(RecordFileName, ImageFormat.Jpeg);
                            PhotoFileName = RecordFileName;
                        }


                        if (IsRecording == false)
                        {
                            if (writer != null)
                            {
                                writer.Close();
                                writer = null;
                            }
                        }
                        else
                        {
                            // The writer is opened on the first frame after recording starts. The
                            // thumbnail is saved first, then an MPEG-4 file is opened at 25 fps
                            // and 3,000,000 bit/s with the frame's size.
                            if (writer == null)
                            {
                                writer = new AForge.Video.FFMPEG.VideoFileWriter();
                                bitPic.Save(mVideo.VideoThumbFullName);
                                writer.Open(mVideo.VideoFullName, bitPic.Width, bitPic.Height, 25, AForge.Video.FFMPEG.VideoCodec.MPEG4,3000000);
                            }
                            writer.WriteVideoFrame(bitPic as System.Drawing.Bitmap);
                        }
                        
                        // Controls must be touched on their UI thread, so the new frame is posted
                        // rather than assigned from the worker. The frame it replaces is released.
                        picBox.BeginInvoke(new Action(() => { System.Drawing.Image oldPic = picBox.Image; picBox.Image = bitPic; oldPic?.Dispose(); }));
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(5));
                    }
                }
                // Closing here finalises a recording that is still running when the preview stops.
                if (writer != null)
                {
                    writer.Close();
                }
                ML_Lib.ML_StopPreview(pCamera);
            });
            // The method stays pending until the worker loop ends.
            await previewTask;
        }

        //byte[] 转图片
        private static System.Drawing.Image byteArrayToImage(byte[] Bytes, int count)
        {
            // Returns null when the bytes do not decode as an image. GDI+ reads an image's stream
            // for as long as the image is used, so a copy is returned while the stream is open.
            using (MemoryStream ms = new MemoryStream(Bytes, 0, count))
            {
                try
                {
                    using (var image = System.Drawing.Image.FromStream(ms))
                    {
                        return new Bitmap(image);
                    }
                }
                catch (Exception)
                {

                }
                return null;
            }
        }



        static void saveByteAsFile(byte[] imagedata, int length, string snapFileFullName)
        {
            // CreateNew makes this throw if the file already exists. Only the first length bytes
            // of imagedata are written.
            using (FileStream fs = new FileStream(snapFileFullName, FileMode.CreateNew))
            {
                fs.Write(imagedata, 0, length);
                fs.Flush();
            }
        }


        /// <summary>
        /// Runs the native read on a pool thread and waits at most timeoutMilliseconds. If the read
        /// has not finished by then, 255 is returned and the native call carries on in the
        /// background. For example, with a timeout of 500 and a call that stalls, the caller gets
        /// 255 after about 500 ms.
        /// </summary>
        public static int ReadDsp(int address, int timeoutMilliseconds)
        {
            int res = 255;
            try
            {
                Task.Factory.StartNew(() =>
                {
                    res = ReadDsp(address);
                }).Wait(timeoutMilliseconds);
            }
            catch (Exception ex)
            {
                // An exception from the native call reaches here through Wait and is logged, and
                // res keeps 255.
                Log.Error(ex.Message);
            }
            return res;




        }

        /// <summary>
        /// Same time-boxed pattern as the ReadDsp overload, but with no result. The caller cannot
        /// tell whether the write finished within the timeout.
        /// </summary>
        public static void WriteDsp(int address, int data, int timeoutMilliseconds)
        {
            try
            {
                Task.Factory.StartNew(() =>
                {
                    WriteDsp(address, data);
                }).Wait(timeoutMilliseconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }
    }
}
