using System;
using System.IO;
using System.Linq;
using ZenvoVo.Core;

namespace ZenvoVo.Platinum.Protocol;

public class GhostModeConfiguration : IParseable
{
    public const int ExpectedSizeBytes = 13;
    
    /// <summary>
    /// Enable or disable ghost mode
    /// </summary>
    public bool Enabled { get; set; }
    
    /// <summary>
    /// Use mock data for ZenvoVo status, Sensors status and Hopper levels
    /// </summary>
    public bool UseMockData { get; set; }
    
    /// <summary>
    /// Will auto-trigger the reject gate when a bill is inserted into the entry slot,
    /// or when sensors are started if required
    /// </summary>
    public bool TriggerOnStartSensors { get; set; }
    
    /// <summary>
    /// The amount of time in milliseconds to auto-trigger ghost events
    /// </summary>
    public ushort AutoTriggerTimeMs { get; set; }
    
    /// <summary>
    /// Auto-start the PoP scan operation
    /// </summary>
    public bool StartScan { get; set; }
    
    
    /// <summary>
    /// The 'length' or 'duration' of the bill tach in hopper array
    /// </summary>
    public byte BillTachLength { get; set; }
    
    /// <summary>
    /// The number of bill tachs between entry optical sensor (OS0) and
    /// value optical sensor (OS1)
    /// </summary>
    public byte TachsToValArray { get; set; }
    
    /// <summary>
    /// Number of tachs between value optical sensor (OS1) and
    /// lever optical sensor (OS4)
    /// </summary>
    public byte TachsFromValToLever { get; set; }
    
    /// <summary>
    /// Number of tachs between bill lever and the sensor underneath
    /// the medium tower
    /// </summary>
    public byte TachsFromLeverToClearArray { get; set; }
    
    /// <summary>
    /// Number of tachs between escrow optical sensor (OS2) and lever optical sensor (OS4).
    /// This is when the user does not collect their bills from escrow
    /// </summary>
    public byte TachsToLeaveLeverFromEscrow { get; set; }
    
    /// <summary>
    /// The amount of milliseconds that needs to elapse since a move operation
    /// started before a Ghost Operation dispatcher to be invoked.
    /// This allows the start event to be written to the Event Log before the
    /// ghost operation triggers.
    /// </summary>
    public ushort OasDelta { get; set; }
    
    /// <summary>
    /// Field order and widths here must match GhostModeConfigurationParser.Parse exactly.
    /// BinaryWriter writes bools as one byte and ushorts little-endian, giving 3+2+1+5+2 = 13 bytes
    /// (ExpectedSizeBytes).
    /// </summary>
    public byte[] Serialize()
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);
        bw.Write(Enabled);
        bw.Write(UseMockData);
        bw.Write(TriggerOnStartSensors);
        bw.Write(AutoTriggerTimeMs);
        bw.Write(StartScan);
        bw.Write(BillTachLength);
        bw.Write(TachsToValArray);
        bw.Write(TachsFromValToLever);
        bw.Write(TachsFromLeverToClearArray);
        bw.Write(TachsToLeaveLeverFromEscrow);
        bw.Write(OasDelta);
        return ms.ToArray();
    }
}

/// <summary>
/// Returns null rather than throwing for any input that is not exactly 13 bytes.
/// </summary>
public class GhostModeConfigurationParser : NullableParseableParser<GhostModeConfiguration>
{
    public override GhostModeConfiguration Parse(byte[] data)
    {
        // Covers both null and wrong-length data. With exactly 13 bytes, the reads below never run
        // past the end.
        if (data is not { Length: GhostModeConfiguration.ExpectedSizeBytes })
            return null;

        using var ms = new MemoryStream(data);
        using var br = new BinaryReader(ms);

        try
        {
            // The read order mirrors Serialize. ReadBoolean treats any non-zero byte as true.
            return new GhostModeConfiguration
            {
                Enabled = br.ReadBoolean(),
                UseMockData = br.ReadBoolean(),
                TriggerOnStartSensors = br.ReadBoolean(),
                AutoTriggerTimeMs = br.ReadUInt16(),
                StartScan = br.ReadBoolean(),
                
                BillTachLength = br.ReadByte(),
                TachsToValArray = br.ReadByte(),
                TachsFromValToLever = br.ReadByte(),
                TachsFromLeverToClearArray = br.ReadByte(),
                TachsToLeaveLeverFromEscrow = br.ReadByte(),
                
                OasDelta = br.ReadUInt16()
                
            };
        }
        catch (Exception)
        {
            return null;
        }
    }
}
