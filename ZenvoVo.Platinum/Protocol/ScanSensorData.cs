/*
 * Holds one sensor's scan samples as three 96-entry arrays, one per wavelength, and can compute a
 * CRC32 over any one of them.
 */
using ZenvoVo.Core.Utilities;

namespace ZenvoVo.Platinum.Protocol;

public class ScanSensorData
{
    public const int SamplesPerWavelength = 96;

    public ushort[] UvData { get; set; } = new ushort[SamplesPerWavelength];
    public ushort[] RedData { get; set; } = new ushort[SamplesPerWavelength];
    public ushort[] IrData { get; set; } = new ushort[SamplesPerWavelength];

    public uint GetCrc32(Wavelength wavelength)
    {
        // Picks the array for the wavelength, turns it into bytes and hashes those bytes. Any
        // wavelength value outside the three cases throws ArgumentOutOfRangeException.
        return wavelength switch
        {
            Wavelength.Uv => Crc32.ComputeChecksum(UvData.Serialize()),
            Wavelength.Red => Crc32.ComputeChecksum(RedData.Serialize()),
            Wavelength.Ir => Crc32.ComputeChecksum(IrData.Serialize()),
            _ => throw new ArgumentOutOfRangeException(nameof(wavelength), wavelength, null)
        };
    }
}
