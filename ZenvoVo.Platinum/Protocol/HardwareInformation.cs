using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Retrieve information about the hardware platform
/// - Hardware revision
/// - Nb media towers
/// - UUID
/// - etc.
/// </summary>
public class HardwareInformation : IParseable
{
    /// <summary>
    /// 1+1+1+1 (reserved) +2+2+16 (raw UUID) +36 (ASCII UUID) = 60 bytes.
    /// </summary>
    public const int ExpectedSize = 60;
    
    /// <summary>
    /// Hardware version information
    /// NOTE: UPPER/LOWER REVISION
    /// Should be an empty string ('\0'), (since NI2) for the time being.
    /// Host should synthesize the appropriate Maglip.dat file with no CRC
    /// for NI2, these fields will remain empty
    /// </summary>
    public char UpperRevision { get; set; }
    
    /// <summary>
    /// Hardware version information
    /// NOTE: UPPER/LOWER REVISION
    /// Should be an empty string ('\0'), (since NI2) for the time being.
    /// Host should synthesize the appropriate Maglip.dat file with no CRC
    /// for NI2, these fields will remain empty
    /// </summary>
    public char LowerRevision { get; set; }
    
    /// <summary>
    /// Define if the NI device is a Downstacker
    /// </summary>
    public bool IsDownStacker { get; set; }
    
    /// <summary>
    /// Return the capacity of the cashbox
    /// </summary>
    public ushort CashboxCapacity { get; set; }
    
    /// <summary>
    /// Bill size in mm of the device
    /// </summary>
    public ushort RailSizeMm { get; set; }
    
    /// <summary>
    /// Unit UUID
    /// </summary>
    public string Uuid { get; set; }

    /// <summary>
    /// Turns the first 32 characters of Uuid, hyphens left out, into 16 bytes, two hex characters
    /// per byte. For example, "0a1b" gives 0x0A, 0x1B. Each character taken must be a hex digit, or
    /// byte.Parse throws. A short Uuid is padded with '0', so the missing bytes come out as 0x00.
    /// </summary>
    public byte[] GetUuidBytes()
    {
        // UUID is 36 characters long, Guid can only hold 16 bytes, so
        // we'll just return the 16 bytes of the UUID as a byte array
        if(Uuid == null!)
            return null;
        
        List<byte> uuidBytes = new(16);
        foreach (var uuidByteStrChar in Uuid!.Replace("-", "").PadRight(36, '0').ToCharArray().Split(2).Take(uuidBytes.Capacity))
        {
            byte highNibble = byte.Parse(uuidByteStrChar[0].ToString(), NumberStyles.HexNumber);
            byte lowNibble = byte.Parse(uuidByteStrChar[1].ToString(), NumberStyles.HexNumber);

            // The high nibble goes in the top four bits. For example, 'a' and '1' give (10 << 4) |
            // 1 = 0xA1.
            int temp = (highNibble << 4) | lowNibble;
            uuidBytes.Add((byte)temp);
        }
        
        return uuidBytes.ToArray();
    }
    
    public byte[] Serialize()
    {
        // [1]  CHAR         UPPER_REVISION      Upper hardware revision (See note 1)                0x00 (NI2)
        // [1]  CHAR         LOWER_REVISION      Lower hardware revision (See note 1)                0x00 (NI2)
        // [1]  uint8_t      IS_DOWN_STACKER     Identifies If Device Unit Is Down-Stacker           0x00 (NI2)
        // [1]  uint8_t      RESERVED            0x00 (NI2)
        // [2]  uint16_t     CASBOX_CAPACITY     NI Configured Cashbox Capacity (See note 3)         0x0032 (NI2)
        // [2]  uint16_t     RAIL_SIZE           NI Rail Size (ilimeters)                            0x6000 (NI2)
        // [16] uint8_t      UUID                Raw Bytes                                           0x0000 (NI2)
        // [36] CHAR         UUID                Acii Char Bytes
        
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        // The char cast keeps only the low 8 bits, so each revision must fit in one byte.
        bw.Write((byte)UpperRevision);
        bw.Write((byte)LowerRevision);
        bw.Write(IsDownStacker);
        // This is the reserved byte. It is always written as 0 to keep the later offsets fixed.
        bw.Write((byte)0x00);
        bw.Write(CashboxCapacity);
        bw.Write(RailSizeMm);
        // A null Uuid writes 16 zero bytes here and 36 NULs below, so the record stays 60 bytes.
        var uuidBytes = GetUuidBytes() ?? new byte[16];
        bw.Write(uuidBytes);
        var uuidStr = (Uuid ?? new string('\0', 36)).PadRight(36, '\0');
        bw.Write(uuidStr.ToByteArray(ByteConversionTypes.ASCIIValue));
        return ms.ToArray();
    }
}

public class HardwareInformationParser : NullableParseableParser<HardwareInformation>
{
    public override HardwareInformation Parse(byte[] data)
    {
        if (data is not { Length: HardwareInformation.ExpectedSize })
            return null;

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        var upperRev = (char)br.ReadByte();
        var lowerRev = (char)br.ReadByte();

        var isDownStacker = br.ReadBoolean();
        _ = br.ReadByte();
        
        var cashBoxCap = br.ReadUInt16();
        var railSize = br.ReadUInt16();
        
        // The raw UUID bytes are skipped. Uuid is rebuilt only from the 36 ASCII characters that
        // follow.
        _ = br.ReadBytes(16);
        var uuidChars = br.ReadBytes(36);
        // Non-printable characters are stripped, which removes the NUL padding that Serialize
        // added.
        var uuid = uuidChars.ByteArrayToASCIIString(string.Empty).StripNonPrintableChars();
        
        return new HardwareInformation
        {
            UpperRevision = upperRev,
            LowerRevision = lowerRev,
            IsDownStacker = isDownStacker,
            CashboxCapacity = cashBoxCap,
            RailSizeMm = railSize,
            Uuid = uuid
        };
    }
}
