namespace IntraoralCamera.View
{
    /// <summary>
    /// PageFocusMarkPre.xaml 的模型: the same tooltip text as the picture page, shown over the four
    /// compare slots.
    /// </summary>
    public class PageFocusMarkPreModel : PagePicPreModel
    {
    }
}
