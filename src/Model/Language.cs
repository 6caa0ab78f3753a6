/*
 * One interface language entry, holding four text properties: Key, Dec, Image and Name.
 */
namespace IntraoralCamera.Model
{
    /// <summary>
    /// 界面语言项
    /// </summary>
    public class Language
    {
        public string Key { get; set; }
        public string Dec { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
    }
}
