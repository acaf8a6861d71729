/*
 * Decodes a device configuration blob into a ConfigurationBlob whose layout grows by schema level.
 * Parse reads a leading 32-bit revision, then applies one section parser per level from 7 up to
 * that revision, each adding fields to the same object from the shared BinaryReader. A section is
 * read only if a parser exists for its level and enough bytes remain for its declared
 * RequiredBytes, so a truncated blob gives a partly filled object instead of an end-of-stream
 * exception. After the sections, a trailing 16-bit end marker is read when two bytes remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Configuration
{
    public class ConfigurationBlobParser : NullableParseableParser<ConfigurationBlob>
    {
        /// <summary>
        /// Lowest revision the parser accepts, and the schema level of DefaultParser, where the
        /// level loop starts.
        /// </summary>
        private const int FirstRevisionId = 7;

        public override ConfigurationBlob Parse(byte[] data)
        {
            // Null or undersized input returns null instead of throwing, which matches the
            // nullable parser base this class derives from.
            if (data == null || data.Length < ConfigurationBlob.MinimumSizeBytes)
            {
                return null;
            }

            // Parsers are found by SchemaLevel below, not by position, so the order of this list
            // does not matter. A level with no entry ends parsing at that level.
            List<IExtendedParser> parsers = new List<IExtendedParser> {
                new DefaultParser(),
                new Level8Parser(),
                new Level9Parser(),
                new Level10Parser(),
                new Level11Parser(),
                new Level12Parser(),
                new Level13Parser(),
                new Level14Parser()
            };

            BinaryReader blob = new BinaryReader(new MemoryStream(data));

            // The revision is the first four bytes, little-endian as BinaryReader reads it, and
            // sets how many levels are applied.
            int revision = blob.ReadInt32();
            if (revision < FirstRevisionId)
            {
                return null;
            }

            ConfigurationBlob parsedConfig = new ConfigurationBlob() { Revision = revision };

            // Levels are applied in strict ascending order because each parser reads on from where
            // the previous one left the stream. Example: revision 10 runs levels 7, 8, 9 and 10. A
            // revision of 15 or more runs levels 7 to 14, then stops because there is no level-15
            // parser.
            int nextParserLevel = FirstRevisionId;
            while (nextParserLevel <= revision)
            {
                IExtendedParser parser = parsers.FirstOrDefault(p => p.SchemaLevel == nextParserLevel);
                // If a section is too short, the loop stops before reading it, so no partial
                // section is read and later levels are skipped. The object keeps the fields read
                // so far.
                if (parser == null || !CanReadUpTo(blob, parser.RequiredBytes))
                {
                    break;
                }

                // Each parser fills fields on the object it is given and returns that same
                // instance.
                parsedConfig = parser.Parse(blob, parsedConfig);

                nextParserLevel++;
            }

            // For a revision whose levels were all read, these two bytes follow the last section.
            // If the loop stopped early, whatever two bytes come next are taken as EndOfConfig.
            if (CanReadUpTo(blob, 2))
            {
                parsedConfig.EndOfConfig = blob.ReadUInt16();
            }

            return parsedConfig;
        }

        /// <summary>
        /// Compares the bytes left after the current position with the count needed. A count of 0
        /// is always satisfied.
        /// </summary>
        private static bool CanReadUpTo(BinaryReader reader, int countBytes)
        {
            return (reader.BaseStream.Length - reader.BaseStream.Position) >= countBytes;
        }

        /// <summary>
        /// Contract for one schema section: the level it serves, the minimum bytes it needs, and a
        /// Parse that reads exactly that section from the reader's current position.
        /// </summary>
        private interface IExtendedParser
        {
            int SchemaLevel { get; }
            int RequiredBytes { get; }
            ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config);
        }

        public class DefaultParser : IExtendedParser
        {
            public int SchemaLevel { get { return 7; } }
            /// <summary>
            /// Must cover every byte this section reads. The loop checks this value before Parse
            /// runs, so an understated value could let the reads hit the end of the stream.
            /// </summary>
            public int RequiredBytes { get { return 277; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                // The trailing numeric pairs give the field's size and the running offset after
                // it, counted from just past the revision integer. Example: Size ends at 4, and
                // the nine-byte serial field ends at 13.
                config.Size = reader.ReadInt32(); // 4, 4
                config.SerialNumber = reader.ReadNullPaddedString(9); // 9, 13

                uint intInterface = reader.ReadUInt32(); // 4, 17
                uint bezelMode = reader.ReadUInt32(); // 4, 21
                // Enum fields are stored as 32-bit values, but only the low 16 bits reach the
                // enum. For example, 0x00010002 becomes 2.
                config.Common = new ConfigurationBlob.CommonOptions
                {
                    Interface = (PlatinumInterfaces)(ushort)intInterface,
                    BezelMode = (PlatinumBezelModes)(ushort)bezelMode,
                };

                bool doubleStack = reader.ReadBoolean(); // 1, 22
                bool creditBeforeStack = reader.ReadBoolean(); // 1, 23
                bool isDownStack = reader.ReadBoolean(); // 1, 24
                ushort cashBoxCapacity = reader.ReadUInt16(); // 2, 26
                ushort railSizeMm = reader.ReadUInt16(); // 2, 28
                config.Stacking = new ConfigurationBlob.StackingOptions
                {
                    DoubleStack = doubleStack,
                    CreditBeforeStack = creditBeforeStack,
                    IsDownStacker = isDownStack,
                    CashboxCapacity = cashBoxCapacity,
                    RailSizeMm = railSizeMm
                };

                bool lockOnCheat = reader.ReadBoolean(); // 1, 29
                bool randomizedLockout = reader.ReadBoolean(); // 1, 30
                ushort lockoutSeconds = reader.ReadUInt16(); // 2, 32
                uint intBillSecurity = reader.ReadUInt32(); // 4, 36
                uint intOasSecurity = reader.ReadUInt32(); // 4, 40
                ushort oasSensitivity = reader.ReadUInt16(); // 2, 42
                uint intDirectionsEnabled = reader.ReadUInt32(); // 4, 46
                config.Security = new ConfigurationBlob.SecurityOptions
                {
                    LockOnCheat = lockOnCheat,
                    RandomizedLockout = randomizedLockout,
                    LockoutSeconds = lockoutSeconds,
                    BillSecurity = (PlatinumSecurityModes)(ushort)intBillSecurity,
                    OasSecurity = (PlatinumSecurityModes)(ushort)intOasSecurity,
                    OasSensitivity = oasSensitivity,
                    DirectionsEnabled = (PlatinumEnabledDirections)(ushort)intDirectionsEnabled
                };

                uint pulseMode = reader.ReadUInt32(); // 4, 50
                ushort pulsesPerCredit = reader.ReadUInt16(); // 2, 52
                bool invert = reader.ReadBoolean(); // 1, 53
                bool enable5v = reader.ReadBoolean(); // 1, 54

                // The entry count comes from Timing.ArraySize, so this section's length, and
                // RequiredBytes, depend on that constant. Each entry takes six bytes.
                ConfigurationBlob.PulseOptions.Timing[] timings = new ConfigurationBlob.PulseOptions.Timing[ConfigurationBlob.PulseOptions.Timing.ArraySize];

                for (int i = 0; i < timings.Length; i++)
                {
                    // Each timing is read in the order assert, de-assert, pulse count.
                    ushort msAssert = reader.ReadUInt16(); // 2
                    ushort msDeAssert = reader.ReadUInt16(); // 2
                    ushort pulseCount = reader.ReadUInt16(); // 2

                    timings[i] = new ConfigurationBlob.PulseOptions.Timing
                    {
                        MsDeAssert = msDeAssert,
                        MsAssert = msAssert,
                        PulseCount = pulseCount
                    };
                }

                bool invertEnabledLines = reader.ReadBoolean();
                bool invertInhibitLines = reader.ReadBoolean();
                config.Pulse = new ConfigurationBlob.PulseOptions
                {
                    PlatinumPulseMode = (PlatinumPulseModes)(ushort)pulseMode,
                    PulsesPerCredit = pulsesPerCredit,
                    InvertCreditLine = invert,
                    Enable5vLine = enable5v,
                    PulseTimes = timings,
                    InvertEnabledLines = invertEnabledLines,
                    InvertInhibitLines = invertInhibitLines
                };

                bool ignoreOosInEscrow = reader.ReadBoolean();
                bool skipSlot2 = reader.ReadBoolean();
                ushort creditRepeat = reader.ReadUInt16();
                config.Pog = new ConfigurationBlob.PogOptions
                {
                    IgnoreOos = ignoreOosInEscrow,
                    SkipSlot2 = skipSlot2,
                    CreditRepeat = creditRepeat
                };

                bool ccEncrypted = reader.ReadBoolean();
                // The key is a fixed eight-byte field, read the same way as the serial number.
                string ccEncryptionKey = reader.ReadNullPaddedString(8);
                byte ccOverrideAddress = reader.ReadByte();
                bool ccMultiDropMode = reader.ReadBoolean();
                bool cc8BitCrc = reader.ReadBoolean();
                bool ccUseDedicatedRxtx = reader.ReadBoolean();
                uint ccBaudRateOverride = reader.ReadUInt32();
                config.CcTalk = new ConfigurationBlob.CcTalkOptions
                {
                    Encrypted = ccEncrypted,
                    EncryptionKey = ccEncryptionKey,
                    OverrideAddress = ccOverrideAddress,
                    UseMultiDropMode = ccMultiDropMode,
                    Use8BitCrc = cc8BitCrc,
                    UseDedicatedRxTx = ccUseDedicatedRxtx,
                    OverrideBaudRate = ccBaudRateOverride
                };

                // Kept as the raw mask byte, with no per-bit expansion here.
                byte rsEnabledMask = reader.ReadByte();
                bool rsEscrowMode = reader.ReadBoolean();
                bool rsUseUsb = reader.ReadBoolean();
                bool rsSkip2 = reader.ReadBoolean();
                config.Rs232 = new ConfigurationBlob.Rs232Options
                {
                    EnableMask = rsEnabledMask,
                    EscrowMode = rsEscrowMode,
                    UseUsbSerial = rsUseUsb,
                    Skip2 = rsSkip2
                };

                bool mdbUseHardReset = reader.ReadBoolean();
                bool mdbUseTrueSn = reader.ReadBoolean();
                byte mdbFeatureLevel = reader.ReadByte();
                ushort mdbCurrencyCode = reader.ReadUInt16();
                ushort mdbScalingFactor = reader.ReadUInt16();

                byte mdbDecimals = reader.ReadByte();
                // The ushort read here is stored as Deprecated2 and the eight-channel array below
                // as Deprecated1, in the order Serialize writes them.
                ushort mdbDeprecated2 = reader.ReadUInt16();
                ushort mdbBillSecurity = reader.ReadUInt16();
                byte mdbEscrowMode = reader.ReadByte();
                // Eight 16-bit values, 16 bytes, read in sequence and stored as Deprecated1.
                ushort[] mdbChannelDeprecated = new ushort[8];
                for (int i = 0; i < 8; i++)
                {
                    mdbChannelDeprecated[i] = reader.ReadUInt16();
                }
                config.Mdb = new ConfigurationBlob.MdbOptions
                {
                    UseHardReset = mdbUseHardReset,
                    UseTrueSn = mdbUseTrueSn,
                    FeatureLevel = mdbFeatureLevel,
                    CurrencyCode = mdbCurrencyCode,
                    ScalingFactor = mdbScalingFactor,
                    DecimalPlaces = mdbDecimals,
                    Deprecated1 = mdbChannelDeprecated,
                    BillSecurity = mdbBillSecurity,
                    EscrowMode = mdbEscrowMode,
                    Deprecated2 = mdbDeprecated2
                };

                config.BarcodeEnabled = reader.ReadBoolean();
                config.UsbUseTrueSerialNumber = reader.ReadBoolean();
                config.TelBrownOutDetectionEnabled = reader.ReadBoolean();
                config.StealIfJamJogOvershotLever = reader.ReadBoolean();

                // Four 32-bit words, one per bill direction, where bit i enables bill index i for
                // that direction.
                uint enableLu = reader.ReadUInt32();
                uint enableRu = reader.ReadUInt32();
                uint enableLd = reader.ReadUInt32();
                uint enableRd = reader.ReadUInt32();

                bool[] enableLeftUp = new bool[32];
                bool[] enableRightUp = new bool[32];
                bool[] enableLeftDown = new bool[32];
                bool[] enableRightDown = new bool[32];

                // Bit i of each word becomes element i of its array. Example: enableLu = 0x5 sets
                // LeftUp[0] and LeftUp[2] to true and the rest to false.
                for (int i = 0; i < 32; i++)
                {
                    enableLeftUp[i] = (enableLu & (1UL << i)) != 0;
                    enableRightUp[i] = (enableRu & (1UL << i)) != 0;
                    enableLeftDown[i] = (enableLd & (1UL << i)) != 0;
                    enableRightDown[i] = (enableRd & (1UL << i)) != 0;
                }

                config.EnabledBills = new ConfigurationBlob.EnableMask
                {
                    LeftUp = enableLeftUp,
                    RightUp = enableRightUp,
                    LeftDown = enableLeftDown,
                    RightDown = enableRightDown
                };

                // These two bytes are read and discarded so that the next flag is read at its
                // place in the layout.
                byte[] reserved = reader.ReadBytes(2);
                bool marsUseUsbSerial = reader.ReadBoolean();
                config.MarsUseUsbSerial = marsUseUsbSerial;

                return config;
            }
        }

        /// <summary>
        /// Level 8 adds a one-byte host-timeout flag and 16 credit bytes, which gives RequiredBytes
        /// 17.
        /// </summary>
        class Level8Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 8; } }
            public int RequiredBytes { get { return 17; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                bool mdbUseHostTimeout = reader.ReadBoolean();
                config.MdbUseHostTimeout = mdbUseHostTimeout;

                byte[] mdbCredits = new byte[16];
                for (int i = 0; i < 16; i++)
                {
                    mdbCredits[i] = reader.ReadByte();
                }
                config.MdbCredits = mdbCredits;

                return config;
            }
        }

        class Level9Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 9; } }
            /// <summary>
            /// Level 9 adds no fields. With zero required bytes it always passes the length check,
            /// so parsing can go on to level 10.
            /// </summary>
            public int RequiredBytes { get { return 0; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                return config;
            }
        }

        class Level10Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 10; } }
            /// <summary>
            /// 24 records of three bytes (72), plus one country byte, two 16-bit revisions (4) and
            /// one 32-bit build number (4), give 81.
            /// </summary>
            public int RequiredBytes { get { return 81; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                List<BillIdEnableMask> billDisableList = new List<BillIdEnableMask>();
                // The list always holds exactly 24 entries, including unused slots, as the fixed
                // layout demands.
                for (int i = 0; i < 24; i++)
                {
                    BillIdEnableMask disableData = new BillIdEnableMask();
                    disableData.Denom = reader.ReadByte();
                    disableData.Version = reader.ReadByte();
                    // Low four bits of this byte, one per direction: 0x1 LU, 0x2 RU, 0x4 LD, 0x8
                    // RD. Example: 0x5 disables LU and LD. Higher bits are ignored.
                    byte disableDirections = reader.ReadByte();
                    disableData.LuDisabled = (disableDirections & 0x1) != 0;
                    disableData.RuDisabled = (disableDirections & 0x2) != 0;
                    disableData.LdDisabled = (disableDirections & 0x4) != 0;
                    disableData.RdDisabled = (disableDirections & 0x8) != 0;

                    billDisableList.Add(disableData);
                }
                config.BillDisableList = billDisableList;

                byte firmCountryBuildEnum = reader.ReadByte();
                config.FirmCountryBuildEnum = firmCountryBuildEnum;

                ConfigurationBlob.LastTableRevisionOptions lastTableRev = new ConfigurationBlob.LastTableRevisionOptions();
                // Read as major, then minor, then build, which fixes the field order within this
                // section.
                lastTableRev.MajorRev = reader.ReadUInt16();
                lastTableRev.MinorRev = reader.ReadUInt16();
                lastTableRev.BuildRev = reader.ReadUInt32();
                config.LastTableRevision = lastTableRev;

                return config;
            }
        }

        class Level11Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 11; } }
            /// <summary>
            /// Two 16-bit millisecond values, assert then de-assert.
            /// </summary>
            public int RequiredBytes { get { return 4; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                ushort stdAssert = reader.ReadUInt16();
                ushort stdDeAssert = reader.ReadUInt16();
                config.StandardPulseAssertMs = stdAssert;
                config.StandardPulseDeAssertMs = stdDeAssert;

                return config;
            }
        }

        class Level12Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 12; } }
            /// <summary>
            /// One 32-bit timeout plus 24 credit-line bytes make 28.
            /// </summary>
            public int RequiredBytes { get { return 28; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                uint punchHomeTimeoutMs = reader.ReadUInt32();

                // The timeout is read first but assigned after the array, which does not change
                // the byte order read.
                byte[] pulseCreditLine = new byte[24];
                for (int i = 0; i < 24; i++)
                {
                    pulseCreditLine[i] = reader.ReadByte();
                }

                config.PunchHomeTimeoutMs = punchHomeTimeoutMs;
                config.PulseCreditLine = pulseCreditLine;

                return config;
            }
        }

        class Level13Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 13; } }
            /// <summary>
            /// A single boolean byte.
            /// </summary>
            public int RequiredBytes { get { return 1; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                bool reportCheat = reader.ReadBoolean();
                config.ReportCheat = reportCheat;

                return config;
            }
        }

        class Level14Parser : IExtendedParser
        {
            public int SchemaLevel { get { return 14; } }
            /// <summary>
            /// Two boolean bytes, 30-pin IO then force-enable at power-up. This is the highest
            /// level the parser knows.
            /// </summary>
            public int RequiredBytes { get { return 2; } }

            public ConfigurationBlob Parse(BinaryReader reader, ConfigurationBlob config)
            {
                bool use30PinIO = reader.ReadBoolean();
                bool forceEnablePowerUp = reader.ReadBoolean();

                config.Use30PinIO = use30PinIO;
                config.ForceEnablePowerUp = forceEnablePowerUp;

                return config;
            }
        }
    }
}
