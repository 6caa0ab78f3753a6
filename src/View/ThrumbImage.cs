using IntraoralCamera.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace IntraoralCamera.View
{
    /// <summary>
    /// 缩略图 of the picture and video lists: shows the picture, or the video's thumbnail, of the
    /// item it stands for, which is its DataContext.
    /// </summary>
    public class ThrumbImage : Image
    {
        public ThrumbImage()
        {
            DataContextChanged += ThrumbImage_DataContextChanged;
        }

        private void ThrumbImage_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Picture picture = DataContext as Picture;
            Video video = DataContext as Video;
            string path = picture != null ? picture.PicFullName : video != null ? video.VideoThumbFullName : null;
            if (path == null)
            {
                Source = null;
                return;
            }
            try
            {
                // Read whole and uncached, so the file can be deleted or marked and the list shows
                // its new content.
                BitmapImage bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(path);
                bi.CacheOption = BitmapCacheOption.OnLoad;
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.DecodePixelWidth = 200;
                bi.EndInit();
                Source = bi;
            }
            catch (Exception ex)
            {
                Evlarix.Common.Log.Error(ex.Message);
                Source = MainWindow.bfNoImage;
            }
        }
    }
}
