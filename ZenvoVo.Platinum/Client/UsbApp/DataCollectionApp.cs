/*
 * Reads raw scan data with one device reading per sensor and wavelength pair, then builds a
 * ScanData from all of them. The single queued command loops over both lists and sends one
 * StandardDataCollection request on the scan module for each pair. It reads one server response
 * before moving to the next pair. A write exception or an unacknowledged response ends the loop at
 * once, drops the readings gathered so far and leaves Value unset.
 */
using ZenvoVo.Core;
using ZenvoVo.Platinum.Client.Command;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Core.Logging;

namespace ZenvoVo.Platinum.Client.UsbApp;

internal class DataCollectionApp : ScanApp<ScanData>
{
    /// <summary>
    /// DataCollectionApp class constructor. Adds the execution code to the application.
    /// </summary>
    /// <param name="device">usb dongle device</param>
    /// <param name="asyncLock">async lock with a counter</param>
    public DataCollectionApp( IPlatinumBulkDevice device, AsyncLock asyncLock, TimeSpan? timeout, int? retries )
        : base( device, asyncLock, timeout, retries )
    {
        AddCommand( () =>
        {
            var dictionary = new Dictionary<Tuple<SensorName, Wavelength>, byte[]>();

            foreach( var sensor in ScanData.SensorNames )
            {
                foreach( var lamp in ScanData.Wavelengths )
                {
                    // The payload is two bytes: the sensor value, then the wavelength value, each
                    // cast to a byte.
                    var command = new AppCommand( ModuleId )
                    {
                        AppId = (short)AppMode.StandardDataCollection,
                        State = ProtoState.Idle,
                        Payload = [ (byte)sensor, (byte)lamp ]
                    };

                    try
                    {
                        // The serialized command is written directly rather than through Execute,
                        // so each pair costs one write and one read; 2 sensors and 3 wavelengths
                        // make 6 round trips.
                        Device.Write( command.Serialize() );
                    }
                    catch( Exception ex )
                    {
                        Logger.Error( ex, "Failed to read data collection" );
                        return new AppResult<ScanData>
                        {
                            Result = ReturnCode.Error
                        };
                    }

                    ServerResponse response = Device.ReadServerResponse();

                    if( response.PlatinumAck != PlatinumAcks.Ack )
                    {
                        Logger.Error( $"Failed to read {sensor.GetEnumName()}-{lamp.GetEnumName()}: {response}" );
                        return new AppResult<ScanData>
                        {
                            Response = response,
                            Result = DecodeError( response )
                        };
                    }

                    // Add throws if the same sensor and wavelength pair comes up twice.
                    dictionary.Add( new Tuple<SensorName, Wavelength>( sensor, lamp ), response.Payload );
                }
            }

            return new AppResult<ScanData>
            {
                Result = ReturnCode.Ok,
                Value = ScanData.FromMap( dictionary )
            };
        } );
    }
}
