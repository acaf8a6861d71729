using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class CalBarcodeParser : NullableParseableParser<CalibrationResult.CalBarcode>
{
    public override CalibrationResult.CalBarcode? Parse(byte[]? data)
    {
        // The fields below take 16 bytes: two u32 values, then four u16 values.
        if (data == null || data.Length != CalibrationResult.CalBarcode.ExpectedSizeBytes)
        {
            return null;
        }

        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);
        // BinaryReader reads little-endian, and in each pair the upper value comes before the
        // lower one.
        var upperPulseWidth = reader.ReadUInt32();
        var lowerPulseWidth = reader.ReadUInt32();
        var upperCalValue = reader.ReadUInt16();
        var lowerCalValue = reader.ReadUInt16();
        var upperBeforeCal = reader.ReadUInt16();
        var lowerBeforeCal = reader.ReadUInt16();

        return new CalibrationResult.CalBarcode
        {
            UpperPulseWidth = (int)upperPulseWidth,
            LowerPulseWidth = (int)lowerPulseWidth,
            UpperCalValue = upperCalValue,
            LowerCalValue = lowerCalValue,
            UpperBeforeCal = upperBeforeCal,
            LowerBeforeCal = lowerBeforeCal
        };
    }
}
