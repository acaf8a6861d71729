using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Deletes the entitlement of the given type.
/// </summary>
internal class DeleteEntitlement : ConfigApp<ServerResponse>
{
    /// <summary>
    /// DeleteEntitlement class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public DeleteEntitlement( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, EntitlementTypes entitlementType )
        : base( device, asyncLock, timeout, retries )
    {
        // The payload has the same type encoding as ReadEntitlement.
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.DeleteEntitlement,
            State = ProtoState.Idle,
            Payload = entitlementType.Serialize()
        } ) );
    }
}
