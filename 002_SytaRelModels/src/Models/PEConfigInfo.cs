namespace SytaRel.Models
{
    /// <summary>Written to a rescue disk: the disk it was made for and the language chosen.</summary>
    public sealed class PEConfigInfo
    {
        public string PEGuid { get; set; }

        public string PELanguageKey { get; set; }
    }
}
