namespace PlatinumTools.Core;

/// <summary>
/// Base of the exceptions raised by the tool's own code.
/// </summary>
public class PlatinumToolsException : Exception
{
    public PlatinumToolsException(string message) : base(message)
    {
    }
}
