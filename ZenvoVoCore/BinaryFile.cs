namespace ZenvoVo.Core;

/// <summary>
/// A firmware, configuration or telemetry image held in memory.
/// </summary>
public class BinaryFile
{
    private readonly byte[] _data;

    private BinaryFile(byte[] data) => _data = data ?? [];

    public int Length => _data.Length;

    public bool Empty => _data.Length == 0;

    public byte[] GetData() => _data;

    public static BinaryFile From(byte[] data) => new(data);

    public static BinaryFile From(string path) => new(File.ReadAllBytes(path));
}
