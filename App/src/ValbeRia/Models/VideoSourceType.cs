namespace ValbeRia.Models
{
    /// <summary>Where an enhanced-video scan's videos come from: a player program or a USB device.</summary>
    public enum VideoSourceType
    {
        Player,
        USB
    }
}
