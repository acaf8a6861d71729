namespace PlatinumTools.Core;

/// <summary>
/// Conversions for values that arrive as object, e.g. from bindings.
/// </summary>
public static class ConvertExtensions
{
    /// <summary>
    /// Passes a value already of type T and parses an enum member name; anything else throws.
    /// </summary>
    public static T ConvertOrThrow<T>(this object value, string name) => value switch
    {
        T converted => converted,
        string text when typeof(T).IsEnum && Enum.IsDefined(typeof(T), text) => (T)Enum.Parse(typeof(T), text),
        _ => throw new ArgumentException($"Cannot convert '{value}' to {typeof(T).Name}", name)
    };
}
