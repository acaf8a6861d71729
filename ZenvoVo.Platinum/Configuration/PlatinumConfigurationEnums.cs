/*
 * Device configuration options. All are ushort-backed except PulseSpeeds, and each EnumMember
 * value is the lowercase text the option takes when serialized by name.
 */
using System.Runtime.Serialization;

namespace ZenvoVo.Platinum.Configuration
    {
    public enum PlatinumBezelModes : ushort
        {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "solid")]
        Solid = 1,
        [EnumMember(Value = "flash")]
        Flash = 2,
        }

    public enum PlatinumEnabledDirections : ushort
        {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "all")]
        All = 1,
        /// <summary>
        /// Serialized as "lu" rather than as its member name.
        /// </summary>
        [EnumMember(Value = "lu")]
        LeftUp = 2,
        }

    public enum PlatinumInterfaces : ushort
        {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "pulse")]
        Pulse = 1,
        [EnumMember(Value = "rs232")]
        RS232 = 2,
        [EnumMember(Value = "mdb")]
        MDB = 3,
        [EnumMember(Value = "cctalk")]
        CCtalk = 4,
        [EnumMember(Value = "pog")]
        POG = 5,
        }

    /// <summary>
    /// Carries no EnumMember text. None is 65535, the largest ushort value, rather than 0.
    /// </summary>
    public enum PlatinumModels : ushort
        {
        Base = 1,
        None = 65535,
        }

    public enum PlatinumPulseModes : ushort
        {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "host")]
        Host = 1,
        [EnumMember(Value = "always")]
        Always = 2,
        /// <summary>
        /// Two-word options use an underscore in their text form.
        /// </summary>
        [EnumMember(Value = "multi_host")]
        MultiHost = 3,
        [EnumMember(Value = "multi_always")]
        MultiAlways = 4,
        }

    public enum PlatinumSecurityModes : ushort
        {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "default")]
        Default = 1,
        [EnumMember(Value = "low")]
        Low = 2,
        [EnumMember(Value = "high")]
        High = 3,
        }

    /// <summary>
    /// Int-backed and without EnumMember text, unlike the other options here.
    /// </summary>
    public enum PulseSpeeds
        {
        Slow = 0,
        Fast = 1,
        }
    }
