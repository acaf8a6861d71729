/*
 * Reads one entitlement of a chosen type: a single ReadEntitlement request on the configuration
 * module carries the serialized type, and the reply payload is parsed into an Entitlement.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

internal class ReadEntitlement : ConfigApp<Entitlement>
{
    /// <summary>
    /// ReadEntitlement class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public ReadEntitlement( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries, EntitlementTypes entitlementType )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            AppResult<Entitlement> appResult = Execute( new AppCommand( ModuleId )
            {
                AppId = (short)AppMode.ReadEntitlement,
                State = ProtoState.Idle,
                Payload = entitlementType.Serialize()
            } );

            // Value is replaced by parsing Response's raw payload whatever Result says, so this
            // step needs Execute to have set Response, even when the device did not acknowledge.
            IParseAs<Entitlement> parser = ParserFactory.Instance.Create<Entitlement>();
            appResult.Value = parser.Parse( appResult.Response!.Payload );

            return appResult;
        } );
    }
}
