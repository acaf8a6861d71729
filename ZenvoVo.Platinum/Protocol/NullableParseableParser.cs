/*
 * Re-declares Parse as abstract, so each derived parser must supply its own.
 */
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public abstract class NullableParseableParser<T> : BaseModelParser<T> where T : IParseable
{
    public abstract override T Parse(byte[] data);
}
