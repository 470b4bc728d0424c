namespace App
{
    /// <summary>
    /// The colour scheme applied; the mode (ThemeMode) may follow the system's.
    /// </summary>
    public enum ThemeType
    {
        Light,
        Dark
    }
}
