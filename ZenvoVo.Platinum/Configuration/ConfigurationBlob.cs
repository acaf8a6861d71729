/*
 * Holds a device configuration that can be read or written as JSON through Newtonsoft attributes,
 * and packed into a fixed-order, little-endian binary record. The outer class owns one instance of
 * each nested option group. Its Serialize writes a revision and size header, then appends each
 * group's own Serialize output in a set order, with its own scalar fields and byte arrays written
 * between the groups. The size header is patched after all content is written, so the binary
 * layout depends on the write order and on the lengths of the arrays and list held at that moment.
 * The nested groups share no state, and each builds its bytes in its own memory stream.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Configuration;

/// <summary>
/// The write order inside Serialize, not the order of declarations, defines the binary layout.
/// Every field's byte offset depends on the lengths of everything written before it.
/// </summary>
public class ConfigurationBlob : IParseable
{
    /// <summary>
    /// Used as the initial Size value in the constructor. The size field in the binary output is
    /// the actual stream length, not this constant.
    /// </summary>
    public const int MinimumSizeBytes = 264;

    /// <summary>
    /// Default Revision, which Serialize writes as the first four bytes of the record, as a
    /// little-endian int.
    /// </summary>
    public const int LatestRevision = 8;

    [JsonIgnore]
    public ushort EndOfConfig;

    /// <summary>
    /// These raw bytes are written one at a time after MdbUseHostTimeout, with no length prefix.
    /// The array's current length, 16 by default, decides how many bytes go out, so a different
    /// length shifts every later field. With no JsonProperty attribute, Newtonsoft uses the member
    /// name.
    /// </summary>
    public byte[] MdbCredits { get; set; } = new byte[16];

    /// <summary>
    /// Written byte by byte after PunchHomeTimeoutMs, 24 bytes with the default array. A shorter or
    /// longer array moves the three trailing flags.
    /// </summary>
    [JsonProperty("PulseCreditLine")]
    public byte[] PulseCreditLine { get; set; } = new byte[24];

    /// <summary>
    /// Serialize uses each nested group without null checks, so setting one to null after
    /// construction makes Serialize throw. EnabledBills starts with every bit set, and
    /// BillDisableList starts empty, so no bill id masks are written until entries are added.
    /// </summary>
    public ConfigurationBlob()
    {
        Revision = LatestRevision;
        Size = MinimumSizeBytes;
        SerialNumber = string.Empty;
        Common = new CommonOptions();
        Stacking = new StackingOptions();
        Security = new SecurityOptions();
        Pulse = new PulseOptions();
        Pog = new PogOptions();
        CcTalk = new CcTalkOptions();
        Rs232 = new Rs232Options();
        Mdb = new MdbOptions();
        EnabledBills = EnableMask.Default;
        BillDisableList = new List<BillIdEnableMask>();
        // Written as a single byte directly after the bill id masks.
        FirmCountryBuildEnum = 255;
        LastTableRevision = new LastTableRevisionOptions();
    }

    [JsonProperty("revision")]
    public int Revision { get; set; }

    /// <summary>
    /// The binary output overwrites this value with the real record length. JSON carries whatever
    /// value the object holds.
    /// </summary>
    [JsonProperty("size")]
    public int Size { get; set; }

    /// <summary>
    /// Passed to WriteNullPaddedString with a width of 9 right after the size header, at byte
    /// offset 8.
    /// </summary>
    [JsonProperty("serial_number")]
    public string SerialNumber { get; set; }

    [JsonProperty("common")]
    public CommonOptions Common { get; set; }

    [JsonProperty("stacker")]
    public StackingOptions Stacking { get; set; }

    [JsonProperty("security")]
    public SecurityOptions Security { get; set; }

    [JsonProperty("pulse")]
    public PulseOptions Pulse { get; set; }

    [JsonProperty("pog")]
    public PogOptions Pog { get; set; }

    [JsonProperty("cctalk")]
    public CcTalkOptions CcTalk { get; set; }

    [JsonProperty("rs232")]
    public Rs232Options Rs232 { get; set; }

    [JsonProperty("mdb")]
    public MdbOptions Mdb { get; set; }

    [JsonProperty("barcode_enabled")]
    public bool BarcodeEnabled { get; set; }

    [JsonProperty("usb_use_true_sn")]
    public bool UsbUseTrueSerialNumber { get; set; }

    [JsonProperty("tel_brownout_detect_enabled")]
    public bool TelBrownOutDetectionEnabled { get; set; }

    [JsonProperty("steal_if_jam_jog_overshot")]
    public bool StealIfJamJogOvershotLever { get; set; }

    /// <summary>
    /// Becomes 16 bytes through EnableMask.Serialize, placed after the four single-byte flags above
    /// it.
    /// </summary>
    [JsonProperty("enabled_bills")]
    public EnableMask EnabledBills { get; set; }

    /// <summary>
    /// Still written as two bytes after the enable mask. Removing it would shift every later offset
    /// by two.
    /// </summary>
    public ushort Deprecated1 { get; set; }

    public bool MarsUseUsbSerial { get; set; }

    public bool MdbUseHostTimeout { get; set; }

    /// <summary>
    /// Each entry is written in list order with no count prefix, so the record grows by each
    /// entry's serialized length.
    /// </summary>
    [JsonProperty("BillIdDisableMasks")]
    public List<BillIdEnableMask> BillDisableList { get; set; }

    public byte FirmCountryBuildEnum { get; set; }

    public LastTableRevisionOptions LastTableRevision { get; set; }

    /// <summary>
    /// This and the deassert value follow LastTableRevision as two-byte values.
    /// </summary>
    [JsonProperty("Standard Pulse Assert MS")]
    public ushort StandardPulseAssertMs { get; set; }

    [JsonProperty("Standard Pulse DeAssert MS")]
    public ushort StandardPulseDeAssertMs { get; set; }

    /// <summary>
    /// Four bytes, followed directly by the PulseCreditLine bytes.
    /// </summary>
    [JsonProperty("PunchHomeTimeoutMs")]
    public uint PunchHomeTimeoutMs { get; set; }

    /// <summary>
    /// The last three booleans close the record, one byte each, in declaration order.
    /// </summary>
    [JsonProperty("ReportCheat")]
    public bool ReportCheat { get; set; }

    [JsonProperty("Use30PinIO")]
    public bool Use30PinIO { get; set; }

    [JsonProperty("ForceEnablePowerUp")]
    public bool ForceEnablePowerUp { get; set; }

    /// <summary>
    /// Builds the whole record in one stream. Nested groups are serialized first and their byte
    /// arrays copied in, and the length is stamped into the header at the end.
    /// </summary>
    public byte[] Serialize()
    {
        MemoryStream memoryStream = new MemoryStream();
        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
        binaryWriter.Write(Revision);
        // Records offset 4, where the size field starts after the four-byte revision, so the field
        // can be filled in once the total length is known.
        long position = binaryWriter.BaseStream.Position;
        // Placeholder only: whatever Size currently holds is written here and overwritten later.
        binaryWriter.Write(Size);
        // From here on, each group's bytes follow each other with no separators or per-group
        // lengths.
        binaryWriter.WriteNullPaddedString(SerialNumber, 9);
        binaryWriter.Write(Common.Serialize());
        binaryWriter.Write(Stacking.Serialize());
        binaryWriter.Write(Security.Serialize());
        binaryWriter.Write(Pulse.Serialize());
        binaryWriter.Write(Pog.Serialize());
        binaryWriter.Write(CcTalk.Serialize());
        binaryWriter.Write(Rs232.Serialize());
        binaryWriter.Write(Mdb.Serialize());
        binaryWriter.Write(BarcodeEnabled);
        binaryWriter.Write(UsbUseTrueSerialNumber);
        binaryWriter.Write(TelBrownOutDetectionEnabled);
        binaryWriter.Write(StealIfJamJogOvershotLever);
        // Each of the four direction masks contributes four bytes here.
        binaryWriter.Write(EnabledBills.Serialize());
        binaryWriter.Write(Deprecated1);
        binaryWriter.Write(MarsUseUsbSerial);
        binaryWriter.Write(MdbUseHostTimeout);
        foreach (byte value in MdbCredits)
        {
            binaryWriter.Write(value);
        }
        // The list may be empty, in which case FirmCountryBuildEnum follows the credit bytes
        // directly.
        foreach (BillIdEnableMask item in BillDisableList)
        {
            binaryWriter.Write(item.Serialize());
        }
        binaryWriter.Write(FirmCountryBuildEnum);
        // Eight bytes of table revision, then the pulse timings in milliseconds.
        binaryWriter.Write(LastTableRevision.Serialize());
        binaryWriter.Write(StandardPulseAssertMs);
        binaryWriter.Write(StandardPulseDeAssertMs);
        binaryWriter.Write(PunchHomeTimeoutMs);
        foreach (byte value in PulseCreditLine)
        {
            binaryWriter.Write(value);
        }
        binaryWriter.Write(ReportCheat);
        binaryWriter.Write(Use30PinIO);
        binaryWriter.Write(ForceEnablePowerUp);
        // Seeks back to offset 4 and stores the stream's total length, which counts the revision
        // and size fields themselves. A 300-byte record, for example, stores 300 there. Seeking
        // back does not shrink the stream, so Length still reports the full record.
        binaryWriter.Seek((int)position, SeekOrigin.Begin);
        binaryWriter.Write((int)memoryStream.Length);
        byte[] array = new byte[memoryStream.Length];
        // The writer left the position just after the patched size field, so the stream is rewound
        // before the full buffer is copied out.
        memoryStream.Seek(0L, SeekOrigin.Begin);
        memoryStream.Read(array, 0, (int)memoryStream.Length);
        return array;
    }

    /// <summary>
    /// Eight bytes: each enum is cast to uint and written as four bytes, interface first, then
    /// bezel mode.
    /// </summary>
    public class CommonOptions : IParseable
    {
        /// <summary>
        /// StringEnumConverter makes JSON carry the enum member names, while the binary form uses
        /// the numeric value.
        /// </summary>
        [JsonProperty("interface")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatinumInterfaces Interface { get; set; }

        [JsonProperty("bezel")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatinumBezelModes BezelMode { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write((uint)Interface);
            binaryWriter.Write((uint)BezelMode);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Seven bytes: three booleans at one byte each, then capacity and rail size as two-byte
    /// values.
    /// </summary>
    public class StackingOptions : IParseable
    {
        [JsonProperty("stack2x")]
        public bool DoubleStack { get; set; }

        [JsonProperty("pre_credit")]
        public bool CreditBeforeStack { get; set; }

        [JsonProperty("down_stacker")]
        public bool IsDownStacker { get; set; }

        [JsonProperty("cb_cap")]
        public ushort CashboxCapacity { get; set; }

        [JsonProperty("rails")]
        public ushort RailSizeMm { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(DoubleStack);
            binaryWriter.Write(CreditBeforeStack);
            binaryWriter.Write(IsDownStacker);
            binaryWriter.Write(CashboxCapacity);
            binaryWriter.Write(RailSizeMm);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Eighteen bytes: two one-byte flags, the two-byte lockout, two four-byte security modes, the
    /// two-byte sensitivity, then the four-byte directions enum.
    /// </summary>
    public class SecurityOptions : IParseable
    {
        [JsonProperty("lock_on_cheat")]
        public bool LockOnCheat { get; set; }

        [JsonProperty("lock_timeout_rnd")]
        public bool RandomizedLockout { get; set; }

        [JsonProperty("lock_timeout")]
        public ushort LockoutSeconds { get; set; }

        [JsonProperty("bill")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatinumSecurityModes BillSecurity { get; set; }

        [JsonProperty("oas")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatinumSecurityModes OasSecurity { get; set; }

        [JsonProperty("oas_sensitivity")]
        public ushort OasSensitivity { get; set; }

        [JsonProperty("directions")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatinumEnabledDirections DirectionsEnabled { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(LockOnCheat);
            binaryWriter.Write(RandomizedLockout);
            binaryWriter.Write(LockoutSeconds);
            binaryWriter.Write((uint)BillSecurity);
            binaryWriter.Write((uint)OasSecurity);
            binaryWriter.Write(OasSensitivity);
            binaryWriter.Write((uint)DirectionsEnabled);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// An eight-byte header, six bytes per timing slot, then the two inversion flags. With the
    /// 24-entry default array the group is 8 + 144 + 2 = 154 bytes.
    /// </summary>
    public class PulseOptions : IParseable
    {
        /// <summary>
        /// One slot of three two-byte values, six bytes, written as assert, deassert, count.
        /// </summary>
        public class Timing : IParseable
        {
            /// <summary>
            /// Length of every array the static factories build. PulseTimes is not checked against
            /// it.
            /// </summary>
            public const int ArraySize = 24;

            [JsonProperty("ms_lo")]
            public ushort MsAssert { get; set; }

            [JsonProperty("ms_hi")]
            public ushort MsDeAssert { get; set; }

            [JsonProperty("ms_delay")]
            public ushort PulseCount { get; set; }

            /// <summary>
            /// Each access returns a new instance, so a caller can change the result without
            /// affecting other callers.
            /// </summary>
            public static Timing DefaultFirst => new Timing
            {
                MsDeAssert = 50,
                MsAssert = 50,
                PulseCount = 1
            };

            /// <summary>
            /// Same as DefaultFirst except for the deassert value of 300.
            /// </summary>
            public static Timing DefaultFirstSlow => new Timing
            {
                MsDeAssert = 300,
                MsAssert = 50,
                PulseCount = 1
            };

            public static Timing DefaultFirstFast => new Timing
            {
                MsDeAssert = 50,
                MsAssert = 50,
                PulseCount = 1
            };

            /// <summary>
            /// Builds a fresh array on every get, with the preset in slot 0 and all-zero timings in
            /// slots 1 to 23.
            /// </summary>
            public static Timing[] DefaultArray
            {
                get
                {
                    Timing[] array = new Timing[ArraySize];
                    array[0] = DefaultFirst;
                    for (int i = 1; i < array.Length; i++)
                    {
                        array[i] = new Timing();
                    }
                    return array;
                }
            }

            /// <summary>
            /// Same layout as DefaultArray, but slot 0 holds DefaultFirstSlow.
            /// </summary>
            public static Timing[] SlowArray
            {
                get
                {
                    Timing[] array = new Timing[ArraySize];
                    array[0] = DefaultFirstSlow;
                    for (int i = 1; i < array.Length; i++)
                    {
                        array[i] = new Timing();
                    }
                    return array;
                }
            }

            /// <summary>
            /// Same layout as DefaultArray, but slot 0 holds DefaultFirstFast.
            /// </summary>
            public static Timing[] FastArray
            {
                get
                {
                    Timing[] array = new Timing[ArraySize];
                    array[0] = DefaultFirstFast;
                    for (int i = 1; i < array.Length; i++)
                    {
                        array[i] = new Timing();
                    }
                    return array;
                }
            }

            public byte[] Serialize()
            {
                using MemoryStream memoryStream = new MemoryStream();
                using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                binaryWriter.Write(MsAssert);
                binaryWriter.Write(MsDeAssert);
                binaryWriter.Write(PulseCount);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// These are public fields rather than properties. Newtonsoft still maps them by their
        /// JsonProperty names, and Serialize writes them last in the group, after the timing slots.
        /// </summary>
        [JsonProperty("invert_enable_lines")]
        public bool InvertEnabledLines;

        [JsonProperty("invert_inhibit_lines")]
        public bool InvertInhibitLines;

        [JsonProperty("mode")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlatinumPulseModes PlatinumPulseMode { get; set; }

        [JsonProperty("pulses_per_credit")]
        public ushort PulsesPerCredit { get; set; }

        [JsonProperty("invert")]
        public bool InvertCreditLine { get; set; }

        [JsonProperty("five_volt")]
        public bool Enable5vLine { get; set; }

        [JsonProperty("timings")]
        public Timing[] PulseTimes { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write((uint)PlatinumPulseMode);
            binaryWriter.Write(PulsesPerCredit);
            binaryWriter.Write(InvertCreditLine);
            binaryWriter.Write(Enable5vLine);
            // A null PulseTimes is replaced by DefaultArray for this write only, and the property
            // stays null. A non-null array of any length is written as it is, so its length sets
            // the group size.
            foreach (Timing timing in PulseTimes ?? Timing.DefaultArray)
            {
                binaryWriter.Write(timing.Serialize());
            }
            binaryWriter.Write(InvertEnabledLines);
            binaryWriter.Write(InvertInhibitLines);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Four bytes: two one-byte flags, then the two-byte repeat value.
    /// </summary>
    public class PogOptions : IParseable
    {
        [JsonProperty("ignore_oos")]
        public bool IgnoreOos { get; set; }

        [JsonProperty("skip_2")]
        public bool SkipSlot2 { get; set; }

        [JsonProperty("credit_repeat")]
        public ushort CreditRepeat { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(IgnoreOos);
            binaryWriter.Write(SkipSlot2);
            binaryWriter.Write(CreditRepeat);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Written as the encrypted flag, the key through WriteNullPaddedString with width 8, the
    /// address byte, three flags, then the four-byte baud rate.
    /// </summary>
    public class CcTalkOptions : IParseable
    {
        [JsonProperty("encrypted")]
        public bool Encrypted { get; set; }

        [JsonProperty("key")]
        public string EncryptionKey { get; set; } = new string('\0', 8);

        [JsonProperty("override_address")]
        public byte OverrideAddress { get; set; }

        [JsonProperty("use_multidrop_mode")]
        public bool UseMultiDropMode { get; set; }

        [JsonProperty("use_8bit_crc")]
        public bool Use8BitCrc { get; set; }

        [JsonProperty("use_dedicated_rxtx")]
        public bool UseDedicatedRxTx { get; set; }

        [JsonProperty("override_baud_rate")]
        public uint OverrideBaudRate { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(Encrypted);
            binaryWriter.WriteNullPaddedString(EncryptionKey, 8);
            binaryWriter.Write(OverrideAddress);
            binaryWriter.Write(UseMultiDropMode);
            binaryWriter.Write(Use8BitCrc);
            binaryWriter.Write(UseDedicatedRxTx);
            binaryWriter.Write(OverrideBaudRate);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Four single-byte fields written in declaration order.
    /// </summary>
    public class Rs232Options : IParseable
    {
        [JsonProperty("enable_mask")]
        public byte EnableMask { get; set; }

        [JsonProperty("escrow")]
        public bool EscrowMode { get; set; }

        [JsonProperty("usb")]
        public bool UseUsbSerial { get; set; }

        [JsonProperty("skip_2")]
        public bool Skip2 { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(EnableMask);
            binaryWriter.Write(EscrowMode);
            binaryWriter.Write(UseUsbSerial);
            binaryWriter.Write(Skip2);
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// With the default eight-entry array this group is 29 bytes: 13 for the scalars
    /// (1+1+1+2+2+1+2+2+1) plus 2 per array entry.
    /// </summary>
    public class MdbOptions : IParseable
    {
        [JsonProperty("hard_reset")]
        public bool UseHardReset { get; set; }

        [JsonProperty("true_sn")]
        public bool UseTrueSn { get; set; }

        [JsonProperty("level")]
        public byte FeatureLevel { get; set; }

        [JsonProperty("code")]
        public ushort CurrencyCode { get; set; }

        [JsonProperty("scale")]
        public ushort ScalingFactor { get; set; }

        [JsonProperty("decimal")]
        public byte DecimalPlaces { get; set; }

        [JsonProperty("capacity")]
        public ushort Deprecated2 { get; set; }

        [JsonProperty("security")]
        public ushort BillSecurity { get; set; }

        [JsonProperty("escrow")]
        public byte EscrowMode { get; set; }

        [JsonProperty("credit_values")]
        public ushort[] Deprecated1 { get; set; } = new ushort[8];

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(UseHardReset);
            binaryWriter.Write(UseTrueSn);
            binaryWriter.Write(FeatureLevel);
            binaryWriter.Write(CurrencyCode);
            binaryWriter.Write(ScalingFactor);
            binaryWriter.Write(DecimalPlaces);
            binaryWriter.Write(Deprecated2);
            binaryWriter.Write(BillSecurity);
            binaryWriter.Write(EscrowMode);
            // There is no length prefix, and every element is written as two bytes, so the array's
            // length changes the group size.
            foreach (ushort value in Deprecated1)
            {
                binaryWriter.Write(value);
            }
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Each direction mask is packed by ToUint32Le into a four-byte value. That gives sixteen bytes
    /// in left-up, right-up, left-down, right-down order.
    /// </summary>
    public class EnableMask : IParseable
    {
        [JsonProperty("left_up")]
        public bool[] LeftUp { get; set; } = System.Array.Empty<bool>();
        [JsonProperty("right_up")]
        public bool[] RightUp { get; set; } = System.Array.Empty<bool>();
        [JsonProperty("left_down")]
        public bool[] LeftDown { get; set; } = System.Array.Empty<bool>();
        [JsonProperty("right_down")]
        public bool[] RightDown { get; set; } = System.Array.Empty<bool>();

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(LeftUp.ToUint32Le());
            binaryWriter.Write(RightUp.ToUint32Le());
            binaryWriter.Write(LeftDown.ToUint32Le());
            binaryWriter.Write(RightDown.ToUint32Le());
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Each access builds a new mask from uint.MaxValue for all four directions, so every bit
        /// of the source value is set. The constructor uses this as the starting EnabledBills.
        /// </summary>
        public static EnableMask Default => new EnableMask
        {
            LeftUp = uint.MaxValue.ToBoolArrayLe(),
            RightUp = uint.MaxValue.ToBoolArrayLe(),
            LeftDown = uint.MaxValue.ToBoolArrayLe(),
            RightDown = uint.MaxValue.ToBoolArrayLe()
        };
    }

    /// <summary>
    /// Eight bytes: two-byte major and minor, then a four-byte build. It is written right after
    /// FirmCountryBuildEnum.
    /// </summary>
    public class LastTableRevisionOptions
    {
        public ushort MajorRev { get; set; }

        public ushort MinorRev { get; set; }

        public uint BuildRev { get; set; }

        public byte[] Serialize()
        {
            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
            binaryWriter.Write(MajorRev);
            binaryWriter.Write(MinorRev);
            binaryWriter.Write(BuildRev);
            return memoryStream.ToArray();
        }
    }
}
