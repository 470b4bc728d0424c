/// <summary>Windows release the program runs on (SystemInfo.GetPlatform).</summary>
public enum PlatformVersion
{
    WinXP,
    WinVista,
    Win7,
    Win8,
    Win8_1,
    Win10,
    Win11
}
