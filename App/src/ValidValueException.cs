using System;

/// <summary>Raised for an empty path argument (PathManager.BuildValidPath).</summary>
public sealed class ValidValueException : ArgumentException
{
    public ValidValueException(string paramName)
        : base("Value is empty.", paramName)
    {
    }
}
