namespace ZenvoVo.Core;

/// <summary>
/// A value that travels over the wire. Reply-only values that are never sent keep the default,
/// which refuses to serialise them.
/// </summary>
public interface IParseable
{
    byte[] Serialize() => throw new NotSupportedException($"{GetType().Name} is only read from a device");
}

/// <summary>
/// Turns the bytes of a reply into a value of type <typeparamref name="T"/>.
/// </summary>
public interface IParseAs<out T>
{
    T Parse(byte[] data);
}

/// <summary>
/// Base of the parsers that <see cref="ParserFactory"/> hands out.
/// </summary>
public abstract class BaseModelParser<T> : IParseAs<T>
{
    public abstract T Parse(byte[] data);
}

/// <summary>
/// A reply that wraps one plain value.
/// </summary>
public interface IPacketedValue<out T>
{
    T Value { get; }
}
