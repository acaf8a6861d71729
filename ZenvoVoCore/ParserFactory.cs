using System.Collections.Concurrent;

namespace ZenvoVo.Core;

/// <summary>
/// Registry of one parser type per value type. <see cref="Create{T}"/> builds a new parser each
/// call, so parsers need not be thread-safe.
/// </summary>
public class ParserFactory
{
    private readonly ConcurrentDictionary<Type, Func<object>> _parsers = new();

    public static ParserFactory Instance { get; } = new();

    /// <summary>
    /// Registers (or replaces) the parser used for values of type <typeparamref name="T"/>.
    /// </summary>
    public void Register<T, TParser>() where TParser : IParseAs<T>, new()
        => _parsers[typeof(T)] = () => new TParser();

    /// <exception cref="InvalidOperationException">no parser was registered for <typeparamref name="T"/></exception>
    public IParseAs<T> Create<T>()
    {
        if (!_parsers.TryGetValue(typeof(T), out var factory))
            throw new InvalidOperationException($"No parser is registered for {typeof(T).FullName}");
        return (IParseAs<T>)factory();
    }
}
