namespace ZenvoVo.Core;

/// <summary>
/// Argument guards.
/// </summary>
public static class Ensure
{
    /// <exception cref="ArgumentNullException">value is null</exception>
    public static void IsNotNull(object value) => IsNotNull(nameof(value), value);

    /// <exception cref="ArgumentNullException">value is null</exception>
    public static void IsNotNull(string name, object value)
    {
        if (value == null)
            throw new ArgumentNullException(name);
    }

    /// <exception cref="ArgumentException">condition is false</exception>
    public static void IsValid(string name, bool condition, string message = null)
    {
        if (!condition)
            throw new ArgumentException(message ?? $"{name} is not valid", name);
    }
}
