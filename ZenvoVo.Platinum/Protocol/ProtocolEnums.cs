/*
 * Numeric codes and selectors shared with the device protocol. UsbApp.TranslateAckCode reads
 * PlatinumAcks, and RamFlags can be combined as bit flags.
 */
using System;

namespace ZenvoVo.Platinum.Protocol
    {
    public enum BillPresenceState
        {
        /// <summary>
        /// Unset is -1, so it stays distinct from Clear, which is 0 and the enum's default value.
        /// </summary>
        Unset = -1,
        Clear = 0,
        Covered = 1,
        }

    public enum BillState
        {
        Idle = 0,
        Inserted = 1,
        Rejecting = 2,
        Scanning = 3,
        Escrowing = 4,
        IsEscrow = 5,
        Stacking = 6,
        Stacked = 7,
        Rejected = 8,
        Jammed = 9,
        Stealing = 10,
        }

    public enum BootTarget
        {
        Self = 16,
        App = 17,
        }

    /// <summary>
    /// Codes are explicit and not in numeric order, so every new entry needs its own value. All of
    /// them fit in one byte, up to Reserved2 at 255.
    /// </summary>
    public enum BootloaderCommands
        {
        None = 0,
        FlashRequestDynamic = 56,
        UploadData = 57,
        ApplyUpdate = 65,
        FlashData = 85,
        Ping = 117,
        GetExpectedCsum = 133,
        GetActualCsum = 149,
        GetRevlev = 21,
        TransmitSecKey = 69,
        Reboot = 37,
        GetFlashAlignment = 86,
        GetFlashSize = 54,
        GetMaxFlashBlockSize = 64,
        GetUniqueId = 102,
        GetBootId = 87,
        GetCrcRanges = 55,
        GetCommTimeout = 103,
        SetRamFlags = 89,
        Reserved2 = 255,
        }

    public enum CalProfileType
        {
        Paperless = 0,
        Paper = 1,
        Golden = 2,
        Unknown = 3,
        }

    public enum ConstantCurrentSources
        {
        CCS0 = 0,
        CCS1 = 1,
        }

    public enum EntitlementTypes
        {
        UNKNOWN = 0,
        UpdateAnyCountry = 1,
        }

    public enum MotorState
        {
        None = 0,
        Forward = 1,
        Reverse = 2,
        AllBrake = 3,
        AllOff = 4,
        }

    public enum PayloadType
        {
        None = 0,
        Raw = 1,
        Str = 2,
        Int8 = 3,
        Int16 = 4,
        Int32 = 5,
        }

    /// <summary>
    /// UsbApp.TranslateAckCode maps Timeout, Ack and Nak; Evt reaches its default branch and
    /// throws.
    /// </summary>
    public enum PlatinumAcks
        {
        Timeout = 0,
        Ack = 170,
        Nak = 172,
        Evt = 171,
        }

    public enum RamFlagTarget
        {
        Arbiter = 32,
        Bootloader = 33,
        Application = 34,
        }

    /// <summary>
    /// Values combine by bitwise OR: BootloaderCheckForUpdate | ApplicationCheckForUpdate is 3, and
    /// None is 0.
    /// </summary>
    [Flags]
    public enum RamFlags
        {
        None = 0,
        BootloaderCheckForUpdate = 1,
        ApplicationCheckForUpdate = 2,
        }

    public enum RejectorType
        {
        ErrorRange = 0,
        EnumEnd = 1,
        }

    public enum ScannerMode
        {
        Normal = 0,
        TestFixture = 1,
        Manual = 2,
        Disable = 3,
        Auto = 4,
        Force = 5,
        }

    public enum SensorName
        {
        Sensor0 = 0,
        Sensor1 = 1,
        Sensor2 = 2,
        Sensor3 = 3,
        Sensor4 = 4,
        }

    /// <summary>
    /// Mutable value type: assignment and argument passing copy all three fields, so changing a
    /// copy leaves the original unchanged.
    /// </summary>
    public struct SuperScanRequest
        {
        public int Gain;
        public int Current;
        public int Tach;
        }

    public enum Wavelength
        {
        Uv = 0,
        Red = 1,
        Ir = 2,
        }
    }
