/*
 * Pubsub publisher codes. Each is a ushort whose low byte is zero, so the high byte alone tells
 * them apart; for example, Dusb is 2816, or 0x0B00.
 */
namespace ZenvoVo.Platinum.Pubsub
    {
    /// <summary>
    /// AppCommand.ToString casts a module address to this type, so an address that matches a member
    /// prints as its name and any other address prints as its number.
    /// </summary>
    public enum Publishers : ushort
        {
        Reserved = 0,
        None = 256,
        All = 512,
        SysLog = 768,
        Err = 1024,
        Pubsub = 1280,
        Sys = 1536,
        Acc = 1792,
        Intf = 2048,
        Scan = 2304,
        Val = 2560,
        Dusb = 2816,
        Husb = 3072,
        Cli = 3328,
        Cfg = 3584,
        Tel = 3840,
        Bulkmgr = 4096,
        Cal = 4352,
        Lock = 4608,
        Mem = 4864,
        Clf = 5120,
        Wave = 5376,
        Ini = 5632,
        Bst = 5888,
        Prep = 6144,
        Mlp = 6400,
        Rbuff = 6656,
        Math = 6912,
        B64 = 7168,
        Flash = 7424,
        File = 7680,
        Crypto = 7936,
        Nop = 8192,
        SensorMon = 9216,
        }
    }
