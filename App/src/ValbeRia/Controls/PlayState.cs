/*
 * Playback states, with Stopped as 0 and so as the default.
 */
namespace ValbeRia.Controls
{
    public enum PlayState
    {
        Stopped,
        Paused,
        Running,
    };
}
