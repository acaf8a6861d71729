using System.Security.Cryptography;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// The wire layout is a 32-byte HMAC-SHA256 digest, then a 12-byte base struct, then entitlement
/// data of any length.
/// </summary>
public class Entitlement : IParseable
{
    public Byte[] HMACDigest { get; set; } = new Byte[32];
    public BaseEntitlement EntitlementBaseStruct { get; set; } = new(EntitlementTypes.UNKNOWN, 0, 0);

    public Byte[] EntitlementData { get; set; } = [];


    public Entitlement(EntitlementTypes type, Int32 uniqueUsageCounter, Int32 usagesLeft, Byte[] entitlementData)
    {
        EntitlementBaseStruct = new(type, uniqueUsageCounter, usagesLeft);
        EntitlementData = entitlementData;
    }

    public Entitlement()
    {
    }

    public Byte[] Serialize()
    {
        using (MemoryStream memoryStream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(memoryStream))
            {
                // The digest is written unchanged, so it must stay 32 bytes or the parser's fixed
                // offsets will not line up.
                writer.Write(HMACDigest);
                writer.Write((EntitlementBaseStruct).Serialize());
                foreach (var t in EntitlementData)
                {
                    writer.Write(t);
                }

                return memoryStream.ToArray();
            }
        }
    }

    public override string ToString()
    {
        return
            $"HMACDigest: {HMACDigest}, EntitlementBaseStruct: {EntitlementBaseStruct.ToString()}, EntitlementData: {BitConverter.ToString(EntitlementData)}";
    }

    /// <summary>
    /// id is hex text with two characters per byte, so "0A1B" gives 0x0A, 0x1B. An odd length makes
    /// Substring throw, and a non-hex pair makes Convert.ToByte throw.
    /// </summary>
    public void Validate(string id, Byte[] key)
    {
        HMACSHA256 hmacsha256 = new HMACSHA256(key);
        var idArray = new Byte[id.Length / 2];
        for (Int32 i = 0; i < id.Length; i += 2)
        {
            String s = id.Substring(i, 2);
            idArray[i / 2] = Convert.ToByte(s, 16);
        }

        // The counter goes up before hashing, so each call signs a new counter value and also
        // changes the stored struct.
        EntitlementBaseStruct.UniqueUsageCounter++;

        var data = Combine(idArray, EntitlementBaseStruct.Serialize(), EntitlementData);

        // The digest covers the id bytes, the base struct and the data, in that order. Reordering
        // Combine's arguments gives a different digest.
        HMACDigest = hmacsha256.ComputeHash(data);
    }


    private static Byte[] Combine(params Byte[][] arrays)
    {
        var destinationArray = new Byte[arrays.Sum(a => a.Length)];
        var offset = 0;
        foreach (var arr in arrays)
        {
            Buffer.BlockCopy(arr, 0, destinationArray, offset, arr.Length);
            offset += arr.Length;
        }

        return destinationArray;
    }
}

public class EntitlementParser : BaseModelParser<Entitlement>
{
    public override Entitlement Parse(byte[]? data)
    {
        // Input shorter than the 44-byte header gives a default Entitlement rather than null.
        if (data == null || data.Length < 32 + 12)
        {
            return new Entitlement();
        }

        using (MemoryStream memoryStream = new MemoryStream(data))
        {
            using BinaryReader binaryReader = new BinaryReader(memoryStream);
            // Same order as Serialize: digest, base struct, data.
            var hmacDigest = binaryReader.ReadBytes(32);
            var baseStruct = new BaseEntitlement(binaryReader.ReadBytes(12));
            var entitlementData = binaryReader.ReadBytes(data.Length - 32 - 12);
            return new Entitlement() { HMACDigest = hmacDigest, EntitlementBaseStruct = baseStruct, EntitlementData = entitlementData };
        }
    }
}
