/*
 * Short-valued states written into the command frame; UsbApp sends Open before a sequence and
 * Terminate after it.
 */
namespace ZenvoVo.Platinum.Client.Command
    {
    internal enum ProtoState : short
        {
        Open = 1,
        Idle = 2,
        Terminate = 3,
        Ping = 4,
        }
    }
