namespace SytaRel.Models
{
    /// <summary>
    /// The other products the tools page offers.
    /// </summary>
    public enum ToolType
    {
        UltDataiOS,
        UltDataAndroid,
        UltDataWhatsApp,
        UltDataLine,
        WorMac,
        WorPartition,
        Duplicate,
        PhotoEnhancer,
        VideoEnhancer
    }
}
