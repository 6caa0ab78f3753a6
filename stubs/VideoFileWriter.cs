// Stand-in for the AForge.Video.FFMPEG library, which no registry here serves: writes
// Bitmap frames to an MPEG-4 video file by piping raw frames into the ffmpeg program
// (ffmpeg.exe beside the program or on PATH).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace AForge.Video.FFMPEG
{
    /// <summary>Video codecs the writer can use.</summary>
    public enum VideoCodec
    {
        /// <summary>MPEG-4 Part 2.</summary>
        MPEG4,
    }

    /// <summary>Writes frames to a video file through ffmpeg.</summary>
    public class VideoFileWriter : IDisposable
    {
        private const int StderrLines = 20;

        private readonly Queue<string> stderrTail = new Queue<string>();
        private Process process;
        private Stream input;
        private byte[] frameBuffer;
        private int width;
        private int height;

        /// <summary>Starts a new video file, overwriting any existing one.</summary>
        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec, int bitRate)
        {
            Close();

            // The codec argument is ignored and mpeg4 is always used, and odd widths or heights
            // are not rejected. The AForge writer encodes with the given codec and throws
            // ArgumentException when the size is not a multiple of two.
            string arguments = string.Format(
                CultureInfo.InvariantCulture,
                "-hide_banner -loglevel error -y -f rawvideo -pix_fmt bgr24 -s {0}x{1} -r {2} -i - " +
                "-c:v mpeg4 -b:v {3} -pix_fmt yuv420p \"{4}\"",
                width, height, frameRate, bitRate, Path.GetFullPath(fileName));
            var startInfo = new ProcessStartInfo("ffmpeg", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
            };
            lock (stderrTail)
            {
                stderrTail.Clear();
            }
            var started = new Process { StartInfo = startInfo };
            started.ErrorDataReceived += OnErrorData;
            try
            {
                started.Start();
            }
            catch (Win32Exception ex)
            {
                started.Dispose();
                throw new IOException("Cannot start ffmpeg; put ffmpeg beside the program or on PATH.", ex);
            }
            started.BeginErrorReadLine();

            process = started;
            input = started.StandardInput.BaseStream;
            this.width = width;
            this.height = height;
            frameBuffer = new byte[width * 3 * height];
        }

        /// <summary>Appends one frame; it must have the size given to Open.</summary>
        public void WriteVideoFrame(Bitmap frame)
        {

            // There is no check that a file is open or that the frame matches the opened size. The
            // AForge writer rejects both with exceptions, while here a frame of another pixel
            // format is drawn scaled to the opened size.
            Bitmap source = frame;
            if (frame.PixelFormat != PixelFormat.Format24bppRgb)
            {
                source = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                using (Graphics graphics = Graphics.FromImage(source))
                {
                    graphics.DrawImage(frame, new Rectangle(0, 0, width, height));
                }
            }
            try
            {
                BitmapData data = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                try
                {
                    int rowLength = width * 3;
                    for (int y = 0; y < height; y++)
                    {
                        // Rows are Stride bytes apart (padded, and negative for bottom-up bitmaps).
                        var row = new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride);
                        Marshal.Copy(row, frameBuffer, y * rowLength, rowLength);
                    }
                }
                finally
                {
                    source.UnlockBits(data);
                }
            }
            finally
            {
                if (source != frame)
                {
                    source.Dispose();
                }
            }

            try
            {
                input.Write(frameBuffer, 0, frameBuffer.Length);
            }
            catch (IOException ex)
            {
                throw new IOException("ffmpeg stopped taking frames. " + StderrTail(), ex);
            }
        }

        /// <summary>Finishes the file and waits for ffmpeg to exit.</summary>
        public void Close()
        {
            if (process == null)
            {
                return;
            }
            Process finished = process;
            process = null;
            frameBuffer = null;
            try
            {
                try
                {
                    input.Close();
                }
                catch (IOException)
                {
                    // ffmpeg already exited; its exit code tells why.
                }
                finished.WaitForExit();
                if (finished.ExitCode != 0)
                {
                    throw new IOException("ffmpeg failed with exit code " + finished.ExitCode + ". " + StderrTail());
                }
            }
            finally
            {
                input = null;
                finished.Dispose();
            }
        }

        /// <summary>Closes the file if it is open.</summary>
        public void Dispose()
        {
            try
            {
                Close();
            }
            catch (IOException)
            {
                // Close reports failures; Dispose must not throw.
            }
        }

        private void OnErrorData(object sender, DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                return;
            }
            lock (stderrTail)
            {
                stderrTail.Enqueue(e.Data);
                while (stderrTail.Count > StderrLines)
                {
                    stderrTail.Dequeue();
                }
            }
        }

        private string StderrTail()
        {
            lock (stderrTail)
            {
                return string.Join(Environment.NewLine, stderrTail.ToArray());
            }
        }
    }
}
