using ZenvoVo.Core;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Pubsub;
using Newtonsoft.Json;

namespace PlatinumTools.Tests;

/// <summary>
/// The rules the device jobs rest on: the parser registry, revisions, and the configuration's
/// byte layout, which the library both writes and reads.
/// </summary>
public class ProtocolTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so Init runs before every test.
    /// </summary>
    public ProtocolTests() => Library.Init();

    [Fact]
    public void RegistryHandsOutTheRegisteredParserAndRefusesUnknownTypes()
    {
        var revlev = ParserFactory.Instance.Create<Revlev>().Parse([1, 0, 121, 0, 3, 0, 0, 0]);
        Assert.Equal("1.121.3", revlev.ToString());

        // An event reads back as written, with or without a payload.
        var events = ParserFactory.Instance.Create<BaseEvent>();
        Assert.Equal("Pub: 0x1100, Event: 0x110C", events.Parse(new Cal(Cal.CalProfileDataReady).Serialize())?.ToString());
        Assert.Equal([1, 2, 3, 4, 5, 6], events.Parse([0x00, 0x24, 0x01, 0x24, 1, 2, 3, 4, 5, 6])?.GetData());

        // No parser is registered for this type, so Create throws and names the type.
        var error = Assert.Throws<InvalidOperationException>(() => ParserFactory.Instance.Create<ProtocolTests>());
        Assert.Contains(nameof(ProtocolTests), error.Message);
    }

    [Fact]
    public void RevisionsOrderByPartsWhateverTheirForm()
    {
        // Revisions compare by their parts, so one built from numbers and one parsed from a string
        // order alike.
        Assert.True(new Revlev(0, 132, 0) > new Revlev("0.103.0"));
        Assert.True(Revlev.From("0.121.0") < new Revlev(0, 121, 1));
        // A missing third part counts as zero: "1.0" is both >= and <= 1.0.0.
        Assert.True(Revlev.From("1.0") >= new Revlev(1, 0, 0));
        Assert.True(Revlev.From("1.0") <= new Revlev(1, 0, 0));
        // Null orders below every revision, even the default one, and is never >= one.
        Assert.True(null < new Revlev());
        Assert.False(new Revlev(0, 1, 0) <= null);
        Assert.True(new Revlev().IsDefault());
        Assert.False(Revlev.From("0.0.1").IsDefault());
    }

    [Fact]
    public void ConfigurationBlobReadsBackWhatItWrites()
    {
        // Twenty-four entries with flags that differ from entry to entry, so a shifted entry or
        // swapped flag shows up in the JSON comparison.
        var blob = new ConfigurationBlob
        {
            Revision = 14,
            SerialNumber = "PT1234567",
            BarcodeEnabled = true,
            FirmCountryBuildEnum = 3,
            StandardPulseAssertMs = 50,
            PunchHomeTimeoutMs = 1200,
            Use30PinIO = true,
            BillDisableList = Enumerable.Range(1, 24)
                .Select(i => new BillIdEnableMask { Denom = (byte)i, Version = 1, RuDisabled = i % 2 == 0, RdDisabled = i == 3 })
                .ToList()
        };
        blob.Stacking.CashboxCapacity = 500;
        blob.Mdb.CurrencyCode = 840;
        blob.CcTalk.EncryptionKey = "K3Y";
        blob.Pulse.PulseTimes = ConfigurationBlob.PulseOptions.Timing.SlowArray;

        var bytes = blob.Serialize();
        var parsed = ParserFactory.Instance.Create<ConfigurationBlob>().Parse(bytes);

        Assert.Equal(bytes.Length, parsed.Size);
        // Parse records the length it read in Size; the source gets the same Size so the JSON
        // comparison checks every other field.
        blob.Size = bytes.Length;
        Assert.Equal(JsonConvert.SerializeObject(blob), JsonConvert.SerializeObject(parsed));

        // A blob cut short within its first section stops quietly at the revision.
        var cut = ParserFactory.Instance.Create<ConfigurationBlob>().Parse(bytes[..(4 + 270)]);
        Assert.Equal((14, ""), (cut.Revision, cut.SerialNumber));
    }
}
