/*
 * Tests where patient files live and the file helpers built on those folders. Every folder path is
 * a string under DataRootPath ending in the separator, so a file name is appended directly. The
 * tests cover counting by extension, unique name generation and the merge of four pictures into
 * one.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace IntraoralCamera.Tests
{
    public class FilesTests : TestData
    {
        [Fact]
        public void EachPatientHasItsOwnFoldersUnderTheDataRoot()
        {
            string sep = Path.DirectorySeparatorChar.ToString();
            string pic = CommonFun.GetCurUserPicPath(1001, "Li");
            string video = CommonFun.GetCurUserVideoPath(1001, "Li");
            string[] paths = { pic, video, CommonFun.GetCurUserVideoThumbPath(video), CommonFun.GetCurUserDocPath(1001, "Li"),
                CommonFun.GetCurUserPrintHistoryPath(1001, "Li"), CommonFun.GetTempRootPath() };
            // The set's size equals the array's length only if all six paths differ.
            Assert.Equal(paths.Length, new HashSet<string>(paths).Count);
            Assert.All(paths, p => Assert.True(p.StartsWith(root) && p.EndsWith(sep)));
            // The video-thumbnail folder sits inside that patient's video folder.
            Assert.StartsWith(video, paths[2]);
            // Both the id and the name take part in the folder, so changing either one gives a
            // different path.
            Assert.NotEqual(pic, CommonFun.GetCurUserPicPath(1002, "Li"));
            Assert.NotEqual(pic, CommonFun.GetCurUserPicPath(1001, "Wang"));
        }

        [Fact]
        public void FilesAreCountedByExtensionInAnyCase()
        {
            string pic = CommonFun.GetCurUserPicPath(1000, "Default");
            // A folder that does not exist counts as 0 and does not throw.
            Assert.Equal(0, CommonFun.GetFileCount(pic, ".jpg"));
            Directory.CreateDirectory(pic);
            foreach (string name in new[] { "a.jpg", "b.JPG", "c.jpeg", "d.png", "e.jpg.txt" })
            {
                File.WriteAllText(pic + name, "");
            }
            // a.jpg and b.JPG count, but c.jpeg and e.jpg.txt do not. The extension must match
            // exactly, ignoring case.
            Assert.Equal(2, CommonFun.GetFileCount(pic, ".jpg"));
            Assert.Equal(1, CommonFun.GetFileCount(pic, ".png"));
        }

        [Fact]
        public void NewFileNamesNeverRepeat()
        {
            HashSet<string> names = new HashSet<string>();
            // 200 names are made in quick succession, so they must stay unique even within one
            // clock tick.
            for (int i = 0; i < 200; i++)
            {
                string name = CommonFun.CreatFileName(".jpg");
                Assert.EndsWith(".jpg", name);
                Assert.True(names.Add(name), name);
            }
            // The file name is the part after the last backslash.
            Assert.Equal("x.jpg", CommonFun.GetFileNameFromPath(@"C:\data\1000_Default\Picture\x.jpg"));
        }

        [Fact]
        public void FourPicturesMergeIntoTheirQuarters()
        {
            // TestData only picks the folder and does not create it.
            Directory.CreateDirectory(root);
            Color[] colors = { Color.Red, Color.Lime, Color.Blue };
            string[] paths = new string[4];
            for (int i = 0; i < 3; i++)
            {
                paths[i] = root + i + ".jpg";
                // Each source picture is 64x48, the same 4:3 shape as the 1280x960 target.
                using (Bitmap b = new Bitmap(64, 48))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.Clear(colors[i]);
                    }
                    b.Save(paths[i], ImageFormat.Jpeg);
                }
            }
            // The fourth path is never written, so MergeImages must tolerate a missing file and
            // leave that quarter white.
            paths[3] = root + "missing.jpg";
            string merged = root + "merged.jpg";

            // The 1280x960 output is split into 640x480 quarters filled top-left, top-right,
            // bottom-left, bottom-right.
            CommonFun.MergeImages(paths[0], paths[1], paths[2], paths[3], merged, 1280, 960);

            using (FileStream fs = File.OpenRead(merged))
            using (Bitmap b = new Bitmap(fs))
            {
                Assert.Equal(new Size(1280, 960), b.Size);
                // Each sample point is the centre of its quarter. For example, (320,240) is the
                // middle of the top-left 640x480 area.
                AssertNear(Color.Red, b.GetPixel(320, 240));
                AssertNear(Color.Lime, b.GetPixel(960, 240));
                AssertNear(Color.Blue, b.GetPixel(320, 720));
                AssertNear(Color.White, b.GetPixel(960, 720));
            }
        }

        /// <summary>
        /// A tolerance of 40 per channel absorbs the colour drift that JPEG compression adds.
        /// </summary>
        private static void AssertNear(Color expected, Color actual)
        {
            Assert.True(System.Math.Abs(expected.R - actual.R) < 40 && System.Math.Abs(expected.G - actual.G) < 40 && System.Math.Abs(expected.B - actual.B) < 40,
                expected + " != " + actual);
        }
    }
}
