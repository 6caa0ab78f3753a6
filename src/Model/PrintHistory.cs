namespace IntraoralCamera.Model
{
    /// <summary>
    /// 打印记录
    /// </summary>
    public class PrintHistory
    {
        /// <summary>
        /// Row key of the entry.
        /// </summary>
        public int Id { get; set; }
        public int PatientId { get; set; }
        /// <summary>
        /// Print number within the patient, also the base name of the entry's PDF.
        /// </summary>
        public int No { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Picture paths, each followed by a comma.
        /// </summary>
        public string Picpathes { get; set; }
    }
}
