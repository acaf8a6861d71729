/*
 * Carries a command's ReturnCode, the ServerResponse it came from and the value parsed from it;
 * results built after an exception leave Response and Value unset.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client.Command
    {
    internal class AppResult<T>
        {
        public ReturnCode Result { get; set; }

        public ServerResponse Response { get; set; }

        public T Value { get; set; }
        }
    }
