namespace IntraoralCamera.Model
{
    /// <summary>
    /// 画笔粗细项
    /// </summary>
    public class Lines
    {
        public int Height { get; set; }
    }
}
