/*
 * Reads each slot's bill identity and per-direction enable flags from the selected Platinum
 * acceptor, shows them as editable rows, and writes edited flags back to the unit as a bill
 * disable list. BillInfo.ReadFromPlatinum gathers the slot count, the disable masks, and each
 * slot's MRI and BillId, and merges them into one record per slot. ReadBillsAsync turns those
 * records into BillEnable rows and keeps them in _billInfo. WriteBillAsync maps each row back to
 * its BillId by MRI, so it depends on an earlier successful read. After writing, it waits for the
 * unit to come back, reads again, and saves the device configuration to a JSON file.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using NLog;
using PlatinumTools.Models;
using PlatinumTools.Utilities;
using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.Protocol;
using Newtonsoft.Json;

namespace PlatinumTools.ViewModels;

public record BillInfo(
    string Mri,
    int Slot,
    BillId BillId,
    bool LeftUpEnabled,
    bool RightUpEnabled,
    bool LeftDownEnabled,
    bool RightDownEnabled)
{
    /// <summary>
    /// Returns null rather than throwing on every failure: no Platinum device, zero slots, no or
    /// empty disable list, a null MRI or BillId, or any exception while reading slots.
    /// </summary>
    public static async Task<List<BillInfo>?> ReadFromPlatinum(int retries = 5)
    {
        IPlatinumAcceptor? device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
        if (device is not PlatinumAcceptor platinum)
        {
            return null;
        }
        
        var slots = await platinum.GetSlotCount();
        if (slots == 0)
        {
            return null;
        }
        
        BillIdEnableMasks? disableList = await platinum.GetBillDisableList();
        if (disableList is null || disableList.Masks.Count == 0)
        {
            return null;
        }

        List<string> mrisBySlot = new List<string>();
        List<BillId> billIdBySlot = new List<BillId>();
        try
        {
            // Slots are read in order, so list position equals slot number; the index is cast to
            // byte.
            for (int i = 0; i < slots; i++)
            {
                string? mri = await platinum.GetMriBySlot((byte)i);
                BillId? billId = await platinum.GetBillIdBySlot((byte)i);
                if (mri is null || billId is null)
                {
                    return null;
                }

                mrisBySlot.Add(mri);
                billIdBySlot.Add(billId);
            }
        }
        catch
        {
            return null;
        }

        // The first MRI will be empty after a reset
        if (string.IsNullOrEmpty(mrisBySlot.First()) && billIdBySlot.Count > 0)
        {
            // A reset leaves the first MRI empty, so the whole read repeats, half a second apart
            // and at most five more times, until the unit reports a non-empty first MRI.
            if (retries == 0)
            {
                return null;
            }

            await Task.Delay(500);
            return await ReadFromPlatinum(retries - 1);
        }

        // Pairs MRIs and BillIds by slot and finds the first disable mask with the same Version
        // and Denom. If a mask has only LdDisabled set, that slot gets LeftUp, RightUp and
        // RightDown true and LeftDown false. A slot with no matching mask is fully enabled.
        return mrisBySlot.Zip(billIdBySlot)
            .Select((x, i) =>
            {
                var (mri, billId) = x;
                var billMask = disableList.Masks
                    .FirstOrDefault(a => a.Version == billId.Version && a.Denom == billId.Denom);

                return billMask is not null
                    ? new BillInfo(mri, i, billId, !billMask.LuDisabled, !billMask.RuDisabled, !billMask.LdDisabled,
                        !billMask.RdDisabled)
                    : new BillInfo(mri, i, billId, true, true, true, true);
            }).ToList();
    }
}

public class BillEnableScreenViewModel : ObservableModel
{
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Holds the rows that SetUiState places into the bound collection.
    /// </summary>
    private record UiState(
        IEnumerable<BillEnable> Enables);

    public ObservableCollection<BillEnable> BillEnables { get; } = new();
    /// <summary>
    /// Results of the last successful read; WriteBillAsync resolves each row's MRI to a BillId
    /// through this list.
    /// </summary>
    private List<BillInfo> _billInfo = new();

    /// <summary>
    /// On failure it returns Failed and leaves _billInfo and the displayed rows unchanged. Each
    /// row's Name is set to the MRI, which is the key used later when writing.
    /// </summary>
    public async Task<ReturnCode> ReadBillsAsync()
    {
        IsBusy = true;
        try
        {
            var info = await BillInfo.ReadFromPlatinum();
            if (info is null)
            {
                return ReturnCode.Failed;
            }

            _billInfo = info;

            List<BillEnable> billEnables = new List<BillEnable>();
            billEnables.AddRange(_billInfo.Select(x => new BillEnable()
            {
                LeftUpEnabled = x.LeftUpEnabled,
                RightUpEnabled = x.RightUpEnabled,
                LeftDownEnabled = x.LeftDownEnabled,
                RightDownEnabled = x.RightDownEnabled,
                Name = x.Mri,
            }));

            UiState state = new UiState(billEnables);
            SetUiState(state);

            return ReturnCode.Success;
        }
        finally
        {
            IsBusy = false;
        }
    }
    
    public async Task<ReturnCode> WriteBillAsync()
    {
        IsBusy = true;
        try
        {
            IPlatinumAcceptor? device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
            if(device is not PlatinumAcceptor platinum)
            {
                // Without a Platinum device nothing is written, though the finally block still
                // runs.
                return ReturnCode.Timeout;
            }
            
            var disableMasksList = new List<BillIdEnableMask>();

            foreach (var billEnable in BillEnables)
            {
                // Takes the BillId of the first record whose MRI matches the row name. If any row
                // has no match, the method returns Failed before anything is sent to the unit.
                if(_billInfo.Where(info => billEnable.Name == info.Mri).Select(info => info.BillId).FirstOrDefault() is not {} billId)
                {
                    return ReturnCode.Failed;
                }
                bool[] flags = { billEnable.LeftUpEnabled, billEnable.RightUpEnabled, billEnable.LeftDownEnabled, billEnable.RightDownEnabled };

                // Only rows with at least one direction turned off become masks, so fully enabled
                // bills are left out of the list. If every row is fully enabled, an empty list is
                // sent.
                if (!flags.All(x => x))
                {
                    var billIdEnableMask = new BillIdEnableMask
                    {
                        Denom = billId.Denom,
                        Version = billId.Version,
                        LuDisabled = !billEnable.LeftUpEnabled,
                        RuDisabled = !billEnable.RightUpEnabled,
                        LdDisabled = !billEnable.LeftDownEnabled,
                        RdDisabled = !billEnable.RightDownEnabled
                    };
                    disableMasksList.Add(billIdEnableMask);
                }
                
            }

            if(await platinum.SetBillDisableList(disableMasksList) != ReturnCode.Success)
            {
                return ReturnCode.Failed;
            }

            // Wait for unit to reset
            await Task.Delay(2500);
            // Each of the five passes fetches the device again. When none is found, it waits 500
            // ms times the pass number, which gives 500, 1000, 1500, 2000 and then 2500 ms.
            for(int retries = 5; retries > 0; retries--)
            {
                device = ConnectionManager.Instance.SelectedDevice?.GetDevice();
                if(device is null)
                {
                    await Task.Delay(500 * (6 - retries));
                }
            }

            if(device is null)
            {
                return ReturnCode.Failed;
            }

            // Reads the bills again so the rows show what the unit reports after the write.
            return await ReadBillsAsync();
        }
        finally
        {
            // This runs on every exit path, including failures, so the latest configuration is
            // saved whenever a device is present. A failed save is only logged, so it neither
            // hides the write's own result or exception nor leaves the screen busy.
            try
            {
                var currentDevice = ConnectionManager.Instance.SelectedDevice?.GetDevice();
                var blob = currentDevice is null ? null : await currentDevice.ReadConfigurationAsync();

                var recentConfigurationDirectory = new DataDirectory("RecentConfiguration");
                if (blob != null)
                    await recentConfigurationDirectory.WriteTextAsync("recentConfiguration.json", () => JsonConvert.SerializeObject(blob));
            }
            catch (Exception e)
            {
                Log.Error(e, "failed to save the recent configuration: {Message}", e.Message);
            }
            
            IsBusy = false;
        }
    }

    /// <summary>
    /// Sets every direction on every row to enabled and then writes, so the unit receives a list
    /// with no masks.
    /// </summary>
    public Task<ReturnCode> ApplyDefaultsAsync()
    {
        foreach (BillEnable billEnable in BillEnables)
        {
            billEnable.SetAll(true);
        }

        return WriteBillAsync();
    }
    
    private static bool[] DefaultEnableState => Enumerable.Repeat(true, 32).ToArray();

    /// <summary>
    /// The collection is changed on the UI thread because it is bound to the view.
    /// </summary>
    private void SetUiState(UiState state)
    {
        DoOnUiThread(() =>
        {
            BillEnables.Clear();
            foreach (BillEnable be in state.Enables)
            {
                BillEnables.Add(be);
            }
        });
    }
}
