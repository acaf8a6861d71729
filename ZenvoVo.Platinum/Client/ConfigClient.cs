using System.Collections.Generic;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Platinum.Client.UsbApp;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.IO;
using ZenvoVo.Platinum.Protocol;

namespace ZenvoVo.Platinum.Client;

/// <summary>
/// Each public method builds a one-shot app object and runs it through the base client, which uses
/// the shared lock passed in here, so requests from different clients on the same device do not
/// interleave.
/// </summary>
internal class ConfigClient : BaseBulkClient
{
    private static readonly ILog Logger = LogProvider.For<ConfigClient>();

    public ConfigClient(IPlatinumBulkDevice device, AsyncLock asyncLock) : base(device, asyncLock)
    {
        Logger.Debug("Created new {Name} client: {Id}", nameof(ConfigClient), device.DeviceId);
    }

    public Task<ConfigurationBlob> ReadConfigFileAsync()
    {
        var app = new ReadAll(Device, Sync, Timeout, Retries);

        // The ContinueWith only reads Result, so a faulted or cancelled run rethrows as an
        // AggregateException rather than the original exception.
        return ExecuteAsync(app).ContinueWith(t => t.Result);
    }

    public Task<ConfigurationBlob> ReadDefaultConfigFileAsync()
    {
        var app = new ReadAllDefault(Device, Sync, Timeout, Retries);

        return ExecuteAsync(app).ContinueWith(t => t.Result);
    }

    public Task<ReturnCode> WriteConfigFile(BinaryFile configFile)
    {
        // Null and empty files are rejected before anything is sent to the device.
        Ensure.IsNotNull(nameof(configFile), configFile);
        Ensure.IsValid(nameof(configFile), !configFile.Empty);

        var app = new WriteConfiguration(Device, Sync, configFile, Timeout, Retries);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    public Task<ReturnCode> UploadFileAsync(BinaryFile file)
    {
        Ensure.IsNotNull(nameof(file), file);
        Ensure.IsValid(nameof(file), !file.Empty);

        var app = new UploadFirmware(Device, Sync, file, Timeout, Retries);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    public Task<string> GetSerialNumberAsync()
    {
        var app = new GetSerialNumber(Device, Sync, Timeout, Retries);
        // An empty string is given as the fallback value for the unwrapped PacketedString result.
        return ExecuteUnwrappedAsync<PacketedString, string>(app, string.Empty);
    }

    public Task<ReturnCode> SetSerialNumberAsync(string serialNumber)
    {
        var app = new SetSerialNumber(Device, serialNumber, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    public Task RebootAsync()
    {
        var app = new Reboot(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    public Task<ReturnCode> SetRamFlagsAsync(RamFlagTarget target, RamFlags flags)
    {
        var app = new SetRamFlags(Device, target, flags, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    public Task<ReturnCode> ClearRamFlagsAsync()
    {
        var app = new ClearRamFlags(Device, Sync, Timeout, Retries);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    public Task<TableInformation> ReadTableInfoAsync()
    {
        var app = new ReadTableInfo(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    public Task<HardwareInformation> ReadHardwareInfoAsync()
    {
        var app = new ReadHardwareInfo(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    /// <summary>
    /// Enables the service command set of the firmware.
    /// </summary>
    /// <param name="authCode">Authentication code.</param>
    /// <returns>The return code.</returns>
    public Task<ReturnCode> EnableCli(byte[] authCode)
    {
        // The auth code is passed on as given; this method does not check it for null or length.
        var app = new EnableCliCommand(Device, Sync, Timeout, Retries, authCode);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }


    /// <summary>
    /// Reads the list of bill names from the firmware.
    /// </summary>
    /// <returns>BillNames.</returns>
    public Task<BillNames> ReadBillNamesAsync()
    {
        var app = new ReadBillNamesCommand(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    /// <summary>
    /// Reads the bootloader revision number.
    /// </summary>
    /// <returns>The revision number.</returns>
    public Task<Revlev> ReadBootloaderRevisionAsync()
    {
        var app = new ReadBootloaderRevision(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    /// <summary>
    /// Returns the list of bill ids which are disabled in the firmware.
    /// </summary>
    /// <returns>BillIdEnableMasks.</returns>
    public Task<BillIdEnableMasks> GetBillDisableList()
    {
        var app = new ReadBillDisableList(Device, Sync, Timeout, Retries);
        return ExecuteAsync(app);
    }

    /// <summary>
    /// Sets the list of bill ids to disable in the firmware.
    /// </summary>
    /// <param name="billEnableMasks">The list.</param>
    /// <returns>The return code.</returns>
    public Task<ReturnCode> SetBillDisableList(IEnumerable<BillIdEnableMask> billEnableMasks)
    {
        var app = new SetBillDisableList(Device, Sync, Timeout, Retries, billEnableMasks);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    /// <summary>
    /// Returns the MRI from a billId.
    /// </summary>
    /// <param name="billId">The bill id.</param>
    /// <returns>The MRI.</returns>
    public Task<string> GetMriFromBillId(BillId billId)
    {
        var app = new ReadMriFromBillId(Device, Sync, Timeout, Retries, billId);
        return ExecuteUnwrappedAsync<PacketedString, string>(app, string.Empty);
    }

    /// <summary>
    /// Returns the number of slots configured in the firmware.
    /// </summary>
    /// <returns>The slot count.</returns>
    public Task<byte> GetSlotCount()
    {
        var app = new ReadSlotCount(Device, Sync, Timeout, Retries);
        // Zero is the fallback value for the unwrapped slot count.
        return ExecuteUnwrappedAsync<PacketedByte, byte>(app, 0);
    }

    /// <summary>
    /// Returns the MRI of a slot.
    /// </summary>
    /// <param name="slot">The slot number.</param>
    /// <returns>The MRI.</returns>
    public Task<string> GetMriBySlot(byte slot)
    {
        var app = new ReadMriBySlot(Device, Sync, Timeout, Retries, slot);
        return ExecuteUnwrappedAsync<PacketedString, string>(app, string.Empty);
    }

    /// <summary>
    /// Sets the 16-bit bill acceptance mask of one interface.
    /// </summary>
    public Task<ReturnCode> SetBabAcceptanceMask(byte index, ushort mask)
    {
        var app = new SetBabAcceptanceMask(Device, Sync, Timeout, Retries, index, mask);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    public Task<BillId> GetBillIdBySlot(byte slot)
    {
        var app = new ReadBillIdBySlot(Device, Sync, Timeout, Retries, slot);
        // Like the config reads, this wraps the result in a continuation, so failures surface as
        // an AggregateException.
        return ExecuteAsync(app).ContinueWith(t => t.Result);
    }


    /// <summary>
    /// Returns the entitlement data stored in the device.
    /// </summary>
    /// <param name="entitlementType">The entitlement type.</param>
    /// <returns>The entitlement.</returns>
    public async Task<Entitlement> ReadEntitlement(EntitlementTypes entitlementType)
    {
        var app = new ReadEntitlement(Device, Sync, Timeout, Retries, entitlementType);
        return await ExecuteAsync(app).ConfigureAwait(false);
    }


    /// <summary>
    /// Writes the entitlement data.
    /// </summary>
    /// <param name="entitlementType">The entitlement type.</param>
    /// <param name="entitlement">The entitlement.</param>
    /// <returns>The return code.</returns>
    public Task<ReturnCode> WriteEntitlement(EntitlementTypes entitlementType, Entitlement entitlement)
    {
        // The entitlement type argument is not passed to the app; only the entitlement object is
        // sent.
        var app = new WriteEntitlement(Device, Sync, Timeout, Retries, entitlement);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }

    /// <summary>
    /// Deletes an entitlement from the firmware.
    /// </summary>
    /// <param name="entitlementType">The entitlement type.</param>
    /// <returns>The return code.</returns>
    public Task<ReturnCode> DeleteEntitlement(EntitlementTypes entitlementType)
    {
        // Deletion is keyed by entitlement type alone.
        var app = new DeleteEntitlement(Device, Sync, Timeout, Retries, entitlementType);
        return ExecuteUnwrappedAsync<ServerResponse, ReturnCode>(app);
    }
}
