/*
 * Builds an ordered catalogue of settings for a service-center screen. Each setting pairs display
 * metadata in Common with an Initialize function, which reads the current value from a
 * BaseTestBlob, and an Update function, which writes a chosen value back and returns the blob. The
 * entries are grouped by the Common ShowWith test type: a test-type selector shown with NEITHER,
 * then the motor, sensor and LED settings. The nested Select, Numeric, Boolean and Text records
 * carry the fields specific to each kind of setting, and all of them share Common through the base
 * record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ZenvoVo.Platinum.Protocol.SensorMonitor;
using PlatinumTools.Models;

namespace PlatinumTools.Models.ServiceCenter;

/// <summary>
/// Base record for every setting kind; its only shared state is Common, so anything that must apply
/// to all kinds belongs there.
/// </summary>
public record ServiceCenterConfigurable(Common Common)
{
    /// <summary>
    /// The configurables that can be used in the service center module.
    /// </summary>
    /// <returns>An IEnumerable that contains a list of configurables</returns>
    public static IEnumerable<ServiceCenterConfigurable> GetConfigurables() {
        // Settings are returned in the order they are added, so the order of the Add calls below
        // is the order of the returned list.
        var Configurables = new List<ServiceCenterConfigurable>();
        
        // The types of tests that can be possible to run.
        Configurables.Add(new Select(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.NEITHER,
                SettingsListLabel: "Test Type",
                HelpText: "Select the type of test you would like to run",
                TriggerReloadOnUpdate: true),
            Choices: 
            [
                new TestChoice("Motor"),
                new TestChoice("Sensor"),
                new TestChoice("Led")
            ],
            Default: "Motor",
            Initialize: blob => blob.TestType switch
            {
                TestType.MOTOR => "Motor",
                TestType.SENSOR => "Sensor",
                TestType.LED => "Led",
                _ => "Unknown"
            },
            Update: (blob, value) =>
            {
                // Any unrecognised label maps to NEITHER. Initialize then reports "Unknown" for
                // NEITHER, which is not one of the three choices, so an unrecognised label does
                // not survive an Update-then-Initialize round trip.
                blob.TestType = value switch
                {
                    "Motor" => TestType.MOTOR,
                    "Sensor" => TestType.SENSOR,
                    "Led" => TestType.LED,
                    _ => TestType.NEITHER
                };
                return blob;
            }));
        
        // Motor configurables
        
        // The type of motor that can be selected.
        Configurables.Add(new Select(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.MOTOR,
                SettingsListLabel: "Motor Type",
                HelpText: "Select the type of motor test",
                TriggerReloadOnUpdate: true),
            Choices: 
            [
                new TestChoice("Transport"),
                new TestChoice("Stacker")
            ],
            Default: "Transport",
            Initialize: blob => blob.MotorType switch
            {
                MotorType.STACKER => "Stacker",
                MotorType.TRANSPORT => "Transport",
                _ => "Unknown"
            },
            Update: (blob, value) =>
            {
                // Unlike the test type, an unrecognised label falls back to TRANSPORT here rather
                // than to a neutral value. So Initialize reports "Transport" afterwards, although
                // it returns "Unknown" for motor types other than the two listed.
                blob.MotorType = value switch
                {
                    "Transport" => MotorType.TRANSPORT,
                    "Stacker" => MotorType.STACKER,
                    _ => MotorType.TRANSPORT
                };
                return blob;
            }));
        
        // The direction of the motor that can be selected.
        Configurables.Add(new Boolean(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.MOTOR,
                SettingsListLabel: "Motor Direction",
                HelpText: "Select the direction of the motor",
                motorType: MotorType.TRANSPORT),
            TrueLabel: "Forward",
            TrueHelpText: "Run the motor in the forward direction",
            FalseLabel: "Reverse",
            FalseHelpText: "Run the motor in the reverse direction",
            Default: true,
            Initialize: blob => blob.MotorDirection == MotorDirection.FORWARD,
            Update: (blob, value) =>
            {
                // Initialize is true only for FORWARD, so any other direction stored in the blob
                // is shown as the false ("Reverse") side.
                blob.MotorDirection = value ? MotorDirection.FORWARD : MotorDirection.REVERSE;
                return blob;
            }));
        
        // The tach that can be chosen for the motor.
        Configurables.Add(new Numeric(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.MOTOR,
                SettingsListLabel: "Motor Tach",
                HelpText: "Select the tach of the motor test",
                motorType: MotorType.TRANSPORT),
            Minimum: 0,
            Maximum: 10_000,
            Default: 50,
            Initialize: blob => blob.MotorTach,
            Update: (blob, value) =>
            {
                // The value is stored unchanged; Update itself does not compare it with the
                // Minimum of 0 and the Maximum of 10,000 declared above.
                blob.MotorTach = value;
                return blob;
            }));
        
        
        // Sensor configurables
        
        // The target sensor that can be selected.
        Configurables.Add(new Select(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.SENSOR,
                SettingsListLabel: "Sensor Target",
                HelpText: "Select the target sensor"),
            Choices:
            [
                new TestChoice("OAS"),
                new TestChoice("Lever"),
                new TestChoice("Start"),
                new TestChoice("Mcu"),
                new TestChoice("CashBox"),
                new TestChoice("Punch")
            ],
            Default: "OAS",
            Initialize: blob => blob.TargetSensor switch
            {
                Target.Oas => "OAS",
                Target.Lever => "Lever",
                Target.Start => "Start",
                Target.Mcu => "Mcu",
                Target.CashBox => "CashBox",
                Target.Punch => "Punch",
                _ => "Unknown"
            },
            Update: (blob, value) =>
            {
                // An unrecognised label falls back to Target.Oas, which is also the Default. An
                // unrecognised label and "OAS" therefore produce the same blob.
                blob.TargetSensor = value switch
                {
                    "OAS" => Target.Oas,
                    "Lever" => Target.Lever,
                    "Start" => Target.Start,
                    "Mcu" => Target.Mcu,
                    "CashBox" => Target.CashBox,
                    "Punch" => Target.Punch,
                    _ => Target.Oas
                };
                return blob;
            }));
        
        // The target index that can be selected.
        Configurables.Add(new Numeric(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.SENSOR,
                SettingsListLabel: "Target Index",
                HelpText: "Select the target index"),
            Minimum: 0,
            Maximum: 15,
            Default: 0,
            Initialize: blob => blob.TargetIndex,
            Update: (blob, value) =>
            {
                // The declared range 0 to 15 fits in a byte. The cast keeps only the low 8 bits,
                // so in an unchecked context 256 would be stored as 0.
                blob.TargetIndex = (byte)value;
                return blob;
            }));
        
        // The sample rate that can be selected.
        Configurables.Add(new Numeric(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.SENSOR,
                SettingsListLabel: "Sample Rate (ms)",
                HelpText: "Select the sample rate in milliseconds"),
            Minimum: 0,
            Maximum: 100_000,
            Default: 10,
            Initialize: blob => blob.SampleRateMs,
            Update: (blob, value) =>
            {
                // Stored as received, in milliseconds; the range 0 to 100,000 exists only as
                // metadata on this entry.
                blob.SampleRateMs = value;
                return blob;
            }));
        
        
        // Led configurables
        
        // The duration that can be selected.
        Configurables.Add(new Numeric(
            new Common(
                ShowInUi: true,
                ShowWith: TestType.LED,
                SettingsListLabel: "Duration (ms)",
                HelpText: "Set the LED test duration in milliseconds"),
            Minimum: 0,
            Maximum: 5_000,
            Default: 1_000,
            Initialize: blob => blob.LedTime,
            Update: (blob, value) =>
            {
                // The range 0 to 5,000 fits within a short (maximum 32,767), so the narrowing cast
                // does not change values inside that range.
                blob.LedTime = (short)value;
                return blob;
            }));

        // These are lamps, that can be toggled.
        var lampLabels = new List<string>()
        {
            "UV",
            "Red",
            "IR"
        };
        
        // Three colours times five lamps gives 15 Boolean entries, covering array indices 0 to 14.
        var numLamps = 5;
        
        // The outer loop runs over colours, so all five UV entries are added first, then Red, then
        // IR.
        for (var i = 0; i < lampLabels.Count; i++)
        {
            for (var j = 0; j < numLamps; j++)
            {
                // The array is laid out lamp by lamp, with the colours interleaved inside each
                // lamp. For example, UV-0 is 0, Red-0 is 1, IR-0 is 2 and UV-1 is 3, and Red-2 is
                // 2 * 3 + 1 = 7. The list order therefore differs from the array order.
                var lampIndex = j * lampLabels.Count + i;
                
                // The closures below capture lampIndex, which is declared inside the loop body, so
                // each entry keeps its own index. Capturing the for-loop variable j directly would
                // leave every closure seeing the same variable, and so its final value.
                Configurables.Add(new Boolean(
                    new Common(
                        ShowInUi: true,
                        ShowWith: TestType.LED,
                        SettingsListLabel: $"{lampLabels[i]}-{j}",
                        HelpText: "Select the led to be enabled for testing."),
                    TrueLabel: "Enable",
                    TrueHelpText: $"Enable the {lampLabels[i]} led",
                    FalseLabel: "Disable",
                    FalseHelpText: $"Disable the {lampLabels[i]} led",
                    Default: false,
                    Initialize: blob => blob.SensorEnabledArray[lampIndex],
                    Update: (blob, value) =>
                    {
                        // Writes into the blob's existing array in place, so SensorEnabledArray
                        // must already hold at least 15 elements or this indexing throws.
                        blob.SensorEnabledArray[lampIndex] = value;
                        return blob;
                    }));
            }
        }

        // ToList returns a new list copied from Configurables.
        return Configurables.ToList();
    }

    /// <summary>
    /// A choice among fixed labels. Default and the Initialize and Update values are compared to
    /// the labels by exact, case-sensitive string matching in the switches above.
    /// </summary>
    public record Select(
        Common Common,
        IEnumerable<TestChoice> Choices,
        string Default,
        Func<BaseTestBlob, string> Initialize,
        Func<BaseTestBlob, string, BaseTestBlob> Update) : ServiceCenterConfigurable(Common);
    
    /// <summary>
    /// An integer setting whose Minimum and Maximum are carried as metadata alongside Default;
    /// Update receives the int unchanged.
    /// </summary>
    public record Numeric(
        Common Common,
        int Minimum,
        int Maximum,
        int Default,
        Func<BaseTestBlob, int> Initialize,
        Func<BaseTestBlob, int, BaseTestBlob> Update) : ServiceCenterConfigurable(Common);
    
    /// <summary>
    /// A two-way setting; each side has its own label and help text, and Default chooses the side
    /// used when nothing else is set.
    /// </summary>
    public record Boolean(
        Common Common,
        string TrueLabel,
        string TrueHelpText,
        string FalseLabel,
        string FalseHelpText,
        bool Default,
        Func<BaseTestBlob, bool> Initialize,
        Func<BaseTestBlob, bool, BaseTestBlob> Update) : ServiceCenterConfigurable(Common);
    
    /// <summary>
    /// A free-text setting whose MaxLength is carried as metadata with the same Initialize and
    /// Update shape as Select.
    /// </summary>
    public record Text(
        Common Common,
        int MaxLength,
        string Default,
        Func<BaseTestBlob, string> Initialize,
        Func<BaseTestBlob, string, BaseTestBlob> Update) : ServiceCenterConfigurable(Common);
}
