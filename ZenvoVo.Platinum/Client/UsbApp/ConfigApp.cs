using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

/// <summary>
/// Configuration application parent class
/// </summary>
/// <typeparam name="T">The type of data that will be returned by the read or write command</typeparam>
// ReSharper disable once InconsistentNaming
internal abstract class ConfigApp<T> : UsbApp<T>
    where T : IParseable, new()
{
    /// <summary>
    /// Module number sent with every configuration sub-command; 3584 is 0x0E00, so the sub-command
    /// id sits in the low byte.
    /// </summary>
    protected const short ModuleId = 3584;
    
    /// <summary>
    /// Configuration class constructor.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    protected ConfigApp(IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base(device, asyncLock, ModuleId, timeout, retries) { }

    /// <summary>
    /// Handles chunking the data over to the device. This function will split and send the data until all bytes
    /// are sent. 
    /// </summary>
    /// <param name="data">The data that needs to be sent out.</param>
    /// <returns>Result code to indicate success.</returns>
    protected AppResult<ServerResponse> BuildUploadCommand( byte[] data )
    {
        // Starts as success so that an empty data array, which yields no chunks, returns Ok
        // without touching the device.
        var appResult = new AppResult<ServerResponse>()
        {
            Result = ReturnCode.Ok,
            Value = ServerResponse.Success
        };

        // One-based chunk counter, used only in the failure log.
        int packetNum = 1;

        // Chunks are at most 512 bytes; a 1300-byte image goes out as 512, 512 and 276.
        foreach( byte[] packetData in data.Split( 512 ) )
        {
            try
            {
                // A short write stops the upload, because the device would otherwise be left
                // waiting for the missing bytes.
                var actualSent = Device.Write( packetData );

                if ( actualSent != packetData.Length )
                {
                    Logger.Error( "Wrote {Actual} instead of {Expected} bytes", actualSent, packetData.Length );
                    appResult.Result = ReturnCode.Error;
                    appResult.Value = ServerResponse.Error;
                    break;
                }
                
                // Chunks must respond to upload requests.
                var response = Device.ReadServerResponse( TimeSpan.FromMilliseconds( value: 50 ) );

                // Any reply other than an ack stops the loop, and the device's reply is kept so
                // the caller can see the error code.
                if ( response.PlatinumAck != PlatinumAcks.Ack )
                {
                    Logger.Error("Failed to write chunk #{Number}", packetNum);
                    appResult.Response = response;
                    appResult.Result = DecodeError( response );
                    appResult.Value = ServerResponse.Error;
                    break;
                }
            }
            catch ( Exception ex )
            {
                // An exception on any chunk ends the upload at once, and later chunks are never
                // sent.
                Logger.Error( ex, "Failed to write data" );
                appResult.Result = ReturnCode.Error;
                appResult.Value = ServerResponse.Error;
                return appResult;
            }

            packetNum++;
        }

        return appResult;
    }

    /// <summary>
    /// Sub-commands for the configuration module
    /// </summary>
    // ReSharper disable once InconsistentNaming
    protected enum AppMode : short
    {
        /// <summary>
        /// Values follow in declaration order from zero, and each one is the sub-command id on the
        /// wire, so inserting or reordering members changes what the device is asked to do.
        /// </summary>
        None = 0,
        GetConfig,
        SetConfig,
        GetSerialNumber,
        SetSerialNumber,
        UploadFirmware,
        SetRamFlags,
        ClearRamFlags,
        Reboot,
        ReadTableInfo,
        ReadHardwareInfo,
        EnableCli,
        GetDefaultConfig,
        ReadBillNames,
        ReadBootloaderRevision,
        GetBillDisableList,
        SetBillDisableList,
        GetMriFromBillId,
        GetSlotCount,
        GetMriBySlot,
        GetBillIdBySlot,
        ReadEntitlement,
        WriteEntitlement,
        DeleteEntitlement,
        SetBabAcceptanceMask
    }
}
