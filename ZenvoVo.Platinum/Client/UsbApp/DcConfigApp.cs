/*
 * Sends a data-collection configuration as one DcModeConfig request on the scan module; the config
 * is serialized inside the queued lambda, so it is sent as it stands when the command runs.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;

namespace ZenvoVo.Platinum.Client.UsbApp;

internal class DcConfigApp : ScanApp<ServerResponse>
{
    public DcConfigApp( IPlatinumBulkDevice device, AsyncLock asyncLock, DataCollectionConfig config, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () => Execute( new AppCommand( ModuleId )
        {
            AppId = (short)AppMode.DcModeConfig,
            State = ProtoState.Idle,
            Payload = config.Serialize()
        } ) );
    }
}
