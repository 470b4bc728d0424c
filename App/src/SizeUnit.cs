/// <summary>
/// The unit SizeFormatter scales a size to; AUTO picks the largest that keeps the value at 1 or
/// more.
/// </summary>
public enum SizeUnit
{
    AUTO,
    BYTE,
    KILO,
    MEGA,
    GIGA,
    TERA
}
