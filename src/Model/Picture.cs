/*
 * A picture's name and full name; printing loads the picture from the full name.
 */
namespace IntraoralCamera.Model
{
    /// <summary>
    /// 照片
    /// </summary>
    public class Picture
    {
        public string PicName { get; set; }
        public string PicFullName { get; set; }
    }
}
