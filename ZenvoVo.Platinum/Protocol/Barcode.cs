using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Barcode sensor samples of one scan, u16 little-endian each (96 per observation, as
/// SetBarcodeValidationData writes them).
/// </summary>
public class BarcodeValObservation : IParseable
{
    /// <summary>Which barcode reading is meant; its byte is the request of ReadBarcodeValData.</summary>
    public enum Which : byte
    {
        Lower,
        Upper,
        Normal
    }

    public ushort[] Samples { get; set; } = [];
}

public class BarcodeValDataParser : BaseModelParser<BarcodeValObservation>
{
    public override BarcodeValObservation Parse(byte[] data)
        => data is { Length: > 0 } ? new BarcodeValObservation { Samples = data.DeserializeShort() } : null;
}

/// <summary>
/// Barcode timing samples of one scan, u16 little-endian each.
/// </summary>
public class BarcodeTimeObservation : IParseable
{
    public ushort[] Samples { get; set; } = [];
}

public class BarcodeTimeObservationParser : BaseModelParser<BarcodeTimeObservation>
{
    public override BarcodeTimeObservation Parse(byte[] data)
        => data is { Length: > 0 } ? new BarcodeTimeObservation { Samples = data.DeserializeShort() } : null;
}

/// <summary>
/// The lower and upper barcode observations of one scan.
/// </summary>
public class BarcodeScanData(BarcodeValObservation lower, BarcodeValObservation upper)
{
    public BarcodeValObservation Lower { get; } = lower;
    public BarcodeValObservation Upper { get; } = upper;
}

/// <summary>
/// A reply that is a list of values.
/// </summary>
public class PacketedArray<T> : IParseable, IEnumerable<T>
{
    private readonly List<T> _items = [];

    public void Add(T item) => _items.Add(item);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
