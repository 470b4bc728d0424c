namespace ValbeRia.Manages
{
    /// <summary>
    /// What the media engine is asked to play or to take a frame from; sent to it as a byte.
    /// </summary>
    public enum MediaType : byte
    {
        Video,
        Audio,
        EnhancedVideo
    }
}
