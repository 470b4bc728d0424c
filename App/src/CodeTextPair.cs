/// <summary>
/// Holds a numeric code and its text; any caller can read both, but only code inside this assembly
/// can set them.
/// </summary>
public sealed class CodeTextPair
{
    private int code;
    private string text;

    public int GetCode()
    {
        return code;
    }

    internal void SetCode(int value)
    {
        code = value;
    }

    public string GetText()
    {
        return text;
    }

    internal void SetText(string value)
    {
        text = value;
    }
}
