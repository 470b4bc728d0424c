namespace ValbeRia.Models
{
    /// <summary>
    /// A file added to the repair page.
    /// </summary>
    public class FileRepair
    {
        public int Id { get; set; }

        /// <summary>
        /// The extension, with or without its dot.
        /// </summary>
        public string Extension { get; set; }
    }
}
