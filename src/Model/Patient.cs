namespace IntraoralCamera.Model
{
    /// <summary>
    /// 病人信息
    /// </summary>
    public class Patient
    {
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 0 male, 1 female
        /// </summary>
        public int Sex { get; set; }
        public int Age { get; set; }
        public string Description { get; set; }
        public string Phone { get; set; }
        public string Adress { get; set; }
        /// <summary>
        /// Creation time as long (date and time) and short (date only) text.
        /// </summary>
        public string CreatLTime { get; set; }
        public string CreatSTime { get; set; }
    }
}
