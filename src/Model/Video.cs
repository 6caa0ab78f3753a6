/*
 * Names a video and its thumbnail, each as a short name and a full name.
 */
namespace IntraoralCamera.Model
{
    /// <summary>
    /// 视频及其缩略图
    /// </summary>
    public class Video
    {
        public string VideoName { get; set; }
        public string VideoFullName { get; set; }
        public string VideoThumbName { get; set; }
        public string VideoThumbFullName { get; set; }
    }
}
