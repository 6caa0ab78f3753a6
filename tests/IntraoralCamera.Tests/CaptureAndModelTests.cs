/*
 * Tests internal capture helpers, the resolution model and the logger. The capture helpers are
 * reached by reflection through CaptureSDK, which finds each method by name and exact parameter
 * types, so an overload or signature change shows up here as a lookup failure.
 */
using Evlarix.Common;
using IntraoralCamera.Model;
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace IntraoralCamera.Tests
{
    public class CaptureAndModelTests
    {
        /// <summary>
        /// CaptureSDK is internal; a friend assembly can't be declared, because Mono then reads
        /// the program's WPF assembly attributes and aborts.
        /// </summary>
        private static object CaptureSDK(string method, Type[] types, object[] args)
        {
            // The type is found by full name in the assembly that holds CommonFun, and the method
            // is invoked with a null target, so it must be static. If the type is renamed, GetType
            // returns null and this line throws NullReferenceException.
            return typeof(CommonFun).Assembly.GetType("IntraoralCamera.CaptureSDK").GetMethod(method, types).Invoke(null, args);
        }

        [Fact]
        public void ReadingTheDspWithoutTheSdkAnswers255()
        {
            // ReadDsp is called with (0x1005, 100). When no SDK is present it is expected to give
            // 255, which is compared as a boxed int.
            Assert.Equal(255, CaptureSDK("ReadDsp", new[] { typeof(int), typeof(int) }, new object[] { 0x1005, 100 }));
        }

        [Fact]
        public void MirroringFlipsThePicture()
        {
            Bitmap bitmap = new Bitmap(2, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bitmap.SetPixel(0, 0, Color.Red);
            object[] args = { bitmap };
            // MakeByRefType matches a ref Image parameter. Invoke writes the method's new
            // reference back into args[0], so the checks read args[0] and not the local bitmap.
            Type[] types = { typeof(Image).MakeByRefType() };
            CaptureSDK("HorizontalFlip", types, args);
            // A horizontal flip moves the red pixel from (0,0) to (1,0), and the vertical flip
            // then moves it to (1,1).
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)args[0]).GetPixel(1, 0).ToArgb());
            CaptureSDK("VerticalFlip", types, args);
            Assert.Equal(Color.Red.ToArgb(), ((Bitmap)args[0]).GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void ResolutionComesFromItsDpiText()
        {
            // Setting Dpi to "640*480" must fill Width 640 and Height 480, while Id keeps its
            // default of 0.
            Resolution resolution = new Resolution { Dpi = "640*480" };
            Assert.Equal(new[] { 0, 640, 480 }, new[] { resolution.Id, resolution.Width, resolution.Height });
        }

        [Fact]
        public void LogAppendsToTodaysFile()
        {
            // The log file is Log/yyyyMMdd.log under the base directory, dated by local time. The
            // GUID marker keeps the match from hitting earlier entries in the same file.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            string marker = Guid.NewGuid().ToString();
            Log.Error(marker);
            Assert.Contains("[ERROR] " + marker, File.ReadAllText(file));
        }
    }
}
