using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum;

/// <summary>
/// Extensions for other classes to help with conversion, parsing,
/// and other operations you may need to carry out.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// Serialize the given float array for transmission.
    /// </summary>
    /// <param name="data">the array of floats to transmit</param>
    /// <returns>the serialized byte array for transmission</returns>
    public static byte[] Serialize(this float[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        var ret = new byte[data.Length * sizeof(float)];
        // The length passed is in bytes, so ret.Length (data.Length * 4) covers every float; an
        // empty input gives an empty array.
        Buffer.BlockCopy(data, 0, ret, 0, ret.Length);
        return ret;
    }

    /// <summary>
    /// Serialize the given double array for transmission.
    /// </summary>
    /// <param name="data">the array of double to transmit</param>
    /// <returns>the serialized byte array for transmission</returns>
    public static byte[] Serialize(this double[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        var ret = new byte[data.Length * sizeof(double)];
        Buffer.BlockCopy(data, 0, ret, 0, ret.Length);
        return ret;
    }

    /// <summary>
    /// Serialize the given ushort array for transmission.
    /// </summary>
    /// <param name="data">the array of ushort to transmit</param>
    /// <returns>the serialized byte array for transmission</returns>
    public static byte[] Serialize(this ushort[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        var ret = new byte[data.Length * sizeof(ushort)];
        Buffer.BlockCopy(data, 0, ret, 0, ret.Length);
        return ret;
    }

    /// <summary>
    /// Deserialize the given byte array into a <see cref="float"/> array.
    /// </summary>
    /// <param name="data">the data buffer to parse into floats</param>
    /// <returns>the <see cref="float"/> array representation</returns>
    public static float[] DeserializeFloat(this byte[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        // The byte count must be a whole multiple of 4, so a 10-byte buffer is rejected while a
        // 12-byte buffer yields 3 floats.
        Ensure.IsValid(nameof(data), data.Length % sizeof(float) == 0, "data.Length % sizeof(float) != 0");
        var ret = new float[data.Length / sizeof(float)];
        // Buffer.BlockCopy counts bytes, not elements, so the full byte length is passed; it
        // copies in machine byte order, so both ends need the same endianness.
        Buffer.BlockCopy(data, 0, ret, 0, data.Length);
        return ret;
    }

    /// <summary>
    /// Deserialize the given byte array into a <see cref="double"/> array.
    /// </summary>
    /// <param name="data">the data buffer to parse into doubles</param>
    /// <returns>the <see cref="double"/> array representation</returns>
    public static double[] DeserializeDouble(this byte[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        // Each double takes 8 bytes, so a 16-byte buffer yields 2 values and a 12-byte buffer is
        // rejected.
        Ensure.IsValid(nameof(data), data.Length % sizeof(double) == 0, "data.Length % sizeof(double) != 0");
        var ret = new double[data.Length / sizeof(double)];
        Buffer.BlockCopy(data, 0, ret, 0, data.Length);
        return ret;
    }

    /// <summary>
    /// Deserialize the given byte array into a <see cref="ushort"/> array.
    /// </summary>
    /// <param name="data">the data buffer to parse into unsigned shorts</param>
    /// <returns>the <see cref="ushort"/> array representation</returns>
    public static ushort[] DeserializeShort(this byte[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        // Each ushort takes 2 bytes, so an odd-length buffer is rejected before the copy.
        Ensure.IsValid(nameof(data), data.Length % sizeof(ushort) == 0, "data.Length % sizeof(ushort) != 0");
        var ret = new ushort[data.Length / sizeof(ushort)];
        Buffer.BlockCopy(data, 0, ret, 0, data.Length);
        return ret;
    }

    public static double[] ToDouble(this ushort[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        // Values are widened one by one with no scaling, so 65535 becomes 65535.0.
        return data.Select(x => (double)x).ToArray();
    }

    public static double[] ToDouble(this byte[] data)
    {
        Ensure.IsNotNull(nameof(data), data);
        return data.Select(x => (double)x).ToArray();
    }

    /// <summary>
    /// Remove all the items from the specified <see cref="BlockingCollection{T}"/>.
    /// </summary>
    /// <typeparam name="T">the collection item type</typeparam>
    /// <param name="blockingCollection">the <see cref="BlockingCollection{T}"/> to clear</param>
    public static void Clear<T>(this BlockingCollection<T> blockingCollection)
    {
        Ensure.IsNotNull(nameof(blockingCollection), blockingCollection);

        // TryTake does not block, so this returns once the collection is momentarily empty; items
        // added concurrently afterward stay in it.
        while (blockingCollection.TryTake(out T _))
            continue;
    }

    /// <summary>
    /// Read an ascii string from Reader which is Length long.
    /// </summary>
    /// <param name="reader">the reader to read data from</param>
    /// <param name="length">the length in bytes of the string to read for the device</param>
    /// <returns>the string read from the device in packet</returns>
    public static string ReadAsciiString(this BinaryReader reader, int length)
    {
        return reader.ReadBytes(length).GetPrintableString();
    }

    /// <summary>
    /// Convert the given unsigned integer's bits into an array of <see cref="bool"/>.
    /// </summary>
    /// <param name="value">the bits to convert</param>
    /// <returns>array of <see cref="bool"/> representing the bits in the value, in order from lsb to msb</returns>
    public static bool[] ToBoolArrayLe(this UInt32 value)
    {
        var ret = new bool[32];
        for (int i = 0; i < 32; i++)
        {
            // Index 0 is the least significant bit, so a value of 5 gives true at indexes 0 and 2
            // and false everywhere else.
            ret[i] = ((value & (1u << i)) != 0);
        }

        return ret;
    }

    /// <summary>
    /// Convert the array of bits into an unsigned integer.
    /// </summary>
    /// <param name="array">the bits to convert</param>
    /// <returns>unsigned integer representation of the bits in the array</returns>
    public static UInt32 ToUint32Le(this Boolean[] array)
    {
        uint ret = 0;
        // Entries from index 32 on wrap, because C# masks a uint shift count to its low 5 bits, so
        // index 32 is ORed into bit 0 again; shorter arrays leave the high bits zero.
        for (int i = 0; i < array.Length; i++)
        {
            ret |= ((uint)(array[i] ? 1 : 0) << i);
        }

        return ret;
    }


}
