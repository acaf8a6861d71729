using ZenvoVo.Core;
using System.Threading.Tasks;

namespace ZenvoVo.Platinum
    {
    /// Interface for Platinum Device Client programmable operations on DUSB
    public interface IProgrammable
        {
        /// <summary>
        /// Checks that the device is connected and ready for commands
        /// </summary>
        bool IsDeviceReady { get; }

        /// <summary>
        /// Determines whether revision is at least the required revision.
        /// </summary>
        /// <param name="required">The required.</param>
        /// <returns>Task&lt;System.Boolean&gt;.</returns>
        Task<bool> IsRevisionAtLeastAsync(Revlev required);

        /// <summary>
        /// Writes the specified command
        /// </summary>
        T Write<T>(byte cmd, params byte[] args) where T : IParseable;
        }
    }
