namespace IntraoralCamera.Model
{
    /// <summary>
    /// 分辨率项, Dpi is written as "width*height", e.g. "1280*720".
    /// </summary>
    public class Resolution
    {
        public int Id { get; set; }
        public string Dpi { get; set; }
        public int Width
        {
            get { return int.Parse(Dpi.Split('*')[0]); }
        }
        public int Height
        {
            get { return int.Parse(Dpi.Split('*')[1]); }
        }
    }
}
