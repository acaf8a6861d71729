/*
 * Turns one device calibration report into typed sections and checks it against limits that the
 * same report carries. Parse has CalibrationParser turn the INI text into JSON. When the caller's
 * access level includes the calibration editor, it patches that JSON from an overrides file. It
 * then deserializes the JSON into the nested section classes, whose JsonProperty names must match
 * the JSON keys. RunAnalysis builds one check per measured value, keeps the evaluations that
 * report errors, and stores the failing numeric test names in FailedTests. AnalyzeDiagnostics
 * reads FailedTests, so it has output only after RunAnalysis has found a failure.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum.Internal;
using ZenvoVo.Platinum.Internal.Ini;
using ZenvoVo.Platinum.Protocol.CalibrationAnalyzer;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Text;

namespace ZenvoVo.Platinum.Protocol
{
    /// <summary>
    /// The checks take each measured value and its limit from the same section object, so the
    /// report itself (or an override) supplies its pass bounds. The firmware minimum is the one
    /// limit held in this class.
    /// </summary>
    public class CalibrationResult : IParseable
    {

        /// <summary>
        /// Compared by CalibrationFirmwareRevisionCheck with Global.FirmwareRevision. Both are
        /// strings, so how versions are ordered is decided inside that check.
        /// </summary>
        private const string MinimumSupportingFirmwareVersion = "0.85.1";

        /// <summary>
        /// Empty until RunAnalysis finds at least one failing evaluation. It is then replaced, not
        /// appended to, and only NumericCheck instances contribute, so firmware, PCB and AFE flag
        /// checks never add names here. It has a public getter and no JsonIgnore, so GetJson writes
        /// it out.
        /// </summary>
        public List<string> FailedTests { get; private set; } = new List<string>();
        /// <summary>
        /// Creates every section here, so a fresh instance has no null sections for RunAnalysis to
        /// read. The same holds for a deserialized instance whose JSON lacks a section, because
        /// Json.NET uses this parameterless constructor. The two start sensors and the four motor
        /// timing sections share types, but each gets its own instance.
        /// </summary>
        public CalibrationResult()
        {
            RawIni = string.Empty;
            Global = new CalGlobal();
            PassFail = new CalPassFail();
            Conditions = new CalConditions();
            OAS = new CalOAS();
            Punch = new CalPunch();
            Cashbox = new CalCashbox();
            StartSensor0 = new CalStartSensor();
            StartSensor1 = new CalStartSensor();
            Lever = new CalLever();
            AFE = new CalAFE();
            CCS = new CalCCS();
            Barcode = new CalBarcode();
            MotorForward = new CalMotorTiming();
            MotorReverse = new CalMotorTiming();
            MotorForwardNoCashbox = new CalMotorTiming();
            MotorReverseNoCashbox = new CalMotorTiming();
        }

        /// <summary>
        /// Returns null for null or empty input, or when Json.NET yields null. Otherwise the order
        /// is: access level, INI to JSON, optional overrides, deserialization, then RawIni and
        /// Timestamp are set. Exceptions from the parser, the overrides read or JSON parsing are
        /// not caught here and leave the method.
        /// </summary>
        public static CalibrationResult? Parse(string iniData)
        {
            // Blocks on the asynchronous access-level lookup. It sits before the empty-input test,
            // so the lookup runs on every call, including those that go on to return null.
            var accessLevel = Authorizer.GetAccessLevel(true).Result;

            // Only null and empty strings stop here; whitespace-only text passes on to the parser.
            if (string.IsNullOrEmpty(iniData))
            {
                return null;
            }

            CalibrationParser parser = new();

            // The parser's JSON must use the section and key names in the JsonProperty attributes
            // below, or the values stay at their constructor defaults after deserialization.
            var jsonObj = parser.Parse(iniData).ToJson();

            // Only callers whose access level has the CalibrationEditor flag get overrides;
            // everyone else deserializes the parser output unchanged. This branch reads a fixed
            // overrides file, and File.ReadAllText throws if that file is absent.
            if (accessLevel.HasFlag(ToolsModes.CalibrationEditor))
            {
                // Open the editted cal
                var editData = File.ReadAllText(@"R:\Platinum\CalOverrides\overrides.txt");

                // Parses the parser output into a mutable JObject so that single values can be
                // replaced before deserialization.
                var modifiedCal  = JObject.Parse(jsonObj);


                // An empty overrides file leaves modifiedCal as parsed, though it is still
                // re-serialized below.
                if (!string.IsNullOrEmpty(editData))
                {
                    // The overrides text must be a JSON object whose properties are section names,
                    // each holding key/value pairs, for example {"punch": {"gain_max": 40}}.
                    // JObject.Parse throws on text that is not a JSON object.
                    var edits = JObject.Parse(editData);

                    // Apply the changes - must be exact path
                    foreach(JProperty editSection in edits.Properties())
                    {

                        // Skips a top-level override entry whose value is not an object, such as a
                        // number or an array.
                        if(editSection.Value is JObject editStuff)
                        {
                            foreach(JProperty edit in editStuff.Properties())
                            {
                                // Skips sections absent from the parsed calibration, so an
                                // override cannot add a new section; within a section that exists
                                // it can add a key or replace one. Example:
                                // {"punch":{"gain_max":40}} sets punch.gain_max to 40, so
                                // RunAnalysis then tests Punch.Gain against 40.
                                if (modifiedCal.ContainsKey(editSection.Name))
                                {

                                    // Assigns the override token as it stands, so its JSON value
                                    // must still convert to the property's C# type. A string such
                                    // as "forty" for an int field makes DeserializeObject throw.
                                    JToken newToken = edit.Value;

                                    // Create property in the cal object and set value, or update existing value
                                    modifiedCal[editSection.Name][edit.Name] = newToken;
                                }
                            }
                          
                        }
                    }
                   
                }

                // Re-serializes the patched object so that the deserialization below reads the
                // overridden values.
                jsonObj = modifiedCal.ToString();
            }


            // Matches JSON keys to JsonProperty names. Keys with no matching property are ignored,
            // and properties with no matching key keep their constructor or initializer values.
            var cal = JsonConvert.DeserializeObject<CalibrationResult>(jsonObj);
            // Json.NET returns null for the JSON literal null; in that case nothing is stamped and
            // Parse returns null.
            if(cal != null)
            {
                // RawIni carries JsonIgnore, so the source INI text is kept only by setting it
                // here after deserialization.
                cal.RawIni = iniData;
                // Json.NET does not fill Timestamp, which has a private setter and no
                // JsonProperty. It is stamped here with the current time converted to UTC.
                cal.Timestamp = DateTime.Now.ToUniversalTime();
            }

            return cal;
        }

        /// <summary>
        /// Each check pairs a measured field with limits from the same section. Delta checks
        /// subtract first: Punch Home 900 and Away 300 give 600, which GTEQ tests against MinDelta.
        /// The lever and start-sensor deltas use GT where punch and cashbox use GTEQ. Punch time
        /// and both barcode values pass a min and a max field to WithinToleranceExclusive. OAS, AFE
        /// gains and CCS currents pass an expected value and a tolerance field to
        /// WithinToleranceInclusive; the tolerance is an int for OAS and a double percentage for
        /// AFE and CCS.
        /// </summary>
        public IEnumerable<AnalysisResult>? RunAnalysis()
        {
            // Values are compared in the units the report gives: millivolts, microamps and
            // microseconds.
            var checks = new List<IAnalysisCheck>()
            {
                new CalibrationFirmwareRevisionCheck(Global.FirmwareRevision, MinimumSupportingFirmwareVersion),
                new NumericCheck("Voltage Input", Conditions.InputVoltageMv,"mV", NumericCheck.CalGroup.Voltage)
                    .LTEQ(Conditions.VoltMaxMv)
                    .GTEQ(Conditions.VoltMinMv),
                 new NumericCheck("MCU temp", Conditions.McuTempC, "C", NumericCheck.CalGroup.MCU)
                    .LTEQ(Conditions.MaxTempC)
                    .GTEQ(Conditions.MinTempC),
                 new NumericCheck("OAS", OAS.Value, null, NumericCheck.CalGroup.OAS)
                    .WithinToleranceInclusive(OAS.Goal, OAS.Tolerance),
                 new NumericCheck("Punch Delta Positive", Punch.Home, null, NumericCheck.CalGroup.Punch)
                    .GT(Punch.Away),
                 new NumericCheck("Punch Minimum Delta", Punch.Home - Punch.Away, null, NumericCheck.CalGroup.Punch)
                    .GTEQ(Punch.MinDelta),
                 new NumericCheck("Punch Time", Punch.TimeMs, "ms", NumericCheck.CalGroup.Punch)
                    .WithinToleranceExclusive(Punch.TimeMin, Punch.TimeMax),
                 new NumericCheck("Punch Minimum Led Off", Punch.LedOff, null, NumericCheck.CalGroup.Punch)
                    .GTEQ(Punch.MinLedOff),
                 new NumericCheck("Punch Gain", Punch.Gain, null, NumericCheck.CalGroup.Punch)
                    .LTEQ(Punch.GainMax),
                 new NumericCheck("Punch Current", Punch.Current, null, NumericCheck.CalGroup.Punch)
                    .LTEQ(Punch.CurrentMax),
                 new NumericCheck("Punch Threshold", Punch.Threshold, null, NumericCheck.CalGroup.Punch)
                    .GTEQ(Punch.ThresholdMin)
                    .LTEQ(Punch.ThresholdMax),
                 new NumericCheck("Cashbox Value", Cashbox.Installed, null, NumericCheck.CalGroup.Cashbox)
                    .GT(Cashbox.Removed),
                 new NumericCheck("Cashbox Delta Positve", Cashbox.Installed, null, NumericCheck.CalGroup.Cashbox)
                    .GT(Cashbox.Removed),
                 new NumericCheck("Cashbox Delta", Cashbox.Installed - Cashbox.Removed, null, NumericCheck.CalGroup.Cashbox)
                    .GTEQ(Cashbox.DeltaMin),
                 new NumericCheck("Cashbox Removed Led Off", Cashbox.LedOff, null, NumericCheck.CalGroup.Cashbox)
                    .GTEQ(Cashbox.LedOffMin),
                 new NumericCheck("Cashbox Gain", Cashbox.Gain, null, NumericCheck.CalGroup.Cashbox)
                    .LTEQ(Cashbox.GainMax),
                 new NumericCheck("Cashbox Current", Cashbox.Current, null, NumericCheck.CalGroup.Cashbox)
                    .LTEQ(Cashbox.CurrentMax),
                 new NumericCheck("Cashbox Installed Value", Cashbox.Installed, null, NumericCheck.CalGroup.Cashbox)
                    .GTEQ(Cashbox.InstalledMin),
                 new NumericCheck("Cashbox Threshold", Cashbox.Threshold, null, NumericCheck.CalGroup.Cashbox)
                    .GTEQ(Cashbox.ThresholdMin)
                    .LTEQ(Cashbox.ThresholdMax),
                 new NumericCheck("Lever Value On", Lever.ValueOn, null, NumericCheck.CalGroup.Lever)
                    .LTEQ(Lever.MaxValueOn),
                 new NumericCheck("Lever Value Off", Lever.ValueOff, null, NumericCheck.CalGroup.Lever)
                    .GTEQ(Lever.MinValueOff),
                 new NumericCheck("Lever Value Pressed", Lever.ValuePressed, null, NumericCheck.CalGroup.Lever)
                    .GTEQ(Lever.MinValuePressed),
                 new NumericCheck("Lever Threshold", Lever.Threshold, null, NumericCheck.CalGroup.Lever)
                    .GTEQ(Lever.MinThreshold),
                 new NumericCheck("Lever Gain", Lever.Gain, null, NumericCheck.CalGroup.Lever)
                    .LTEQ(Lever.MaxGain),
                 new NumericCheck("Lever Value Pressed Positive", Lever.ValuePressed, null, NumericCheck.CalGroup.Lever)
                    .GTEQ(Lever.ValueOn),
                 new NumericCheck("Lever Value Delta", Lever.ValuePressed - Lever.ValueOn, null, NumericCheck.CalGroup.Lever)
                    .GT(Lever.MinDelta),
                 new PcbRevisionCheck("Pcb Lower Revision", Conditions.LowerPcb, NumericCheck.CalGroup.PCB),
                 new PcbRevisionCheck("Pcb Upper Revision", Conditions.UpperPcb, NumericCheck.CalGroup.PCB),
                 new NumericCheck("Afe 0 Offset", AFE.Offset0, null, NumericCheck.CalGroup.AFE)
                    .LTEQ(AFE.OffsetMax),
                 new NumericCheck("Afe 127 Offset", AFE.Offset127, null, NumericCheck.CalGroup.AFE)
                    .LTEQ(AFE.OffsetMax),
                 new NumericCheck("Afe 255 Offset", AFE.Offset255, null, NumericCheck.CalGroup.AFE)
                    .LTEQ(AFE.OffsetMax),
                 new NumericCheck("Afe 0 Gain", AFE.Gain0, null, NumericCheck.CalGroup.AFE)
                    .WithinToleranceInclusive(AFE.Expected0, AFE.GainTolerancePct),
                 new NumericCheck("Afe 127 Gain", AFE.Gain127, null, NumericCheck.CalGroup.AFE)
                    .WithinToleranceInclusive(AFE.Expected127, AFE.GainTolerancePct),
                 new NumericCheck("Afe 255 Gain", AFE.Gain255, null, NumericCheck.CalGroup.AFE)
                    .WithinToleranceInclusive(AFE.Expected255, AFE.GainTolerancePct),
                 new NumericCheck("Afe 0 Noise", AFE.Noise0, null, NumericCheck.CalGroup.AFE)
                    .LTEQ(AFE.NoiseMax),
                 new NumericCheck("Afe 127 Noise", AFE.Noise127, null, NumericCheck.CalGroup.AFE)
                    .LTEQ(AFE.NoiseMax),
                 new NumericCheck("Afe 255 Noise", AFE.Noise255, null, NumericCheck.CalGroup.AFE)
                    .LTEQ(AFE.NoiseMax),
                 new AfeFlagsCheck("Afe Flags", AFE.ValFlags, NumericCheck.CalGroup.AFE),
                 new NumericCheck("Ccs Upper 5v Rail", CCS.Rail5V, "mV", NumericCheck.CalGroup.CCS)
                    .GTEQ(CCS.Min5VRailMv)
                    .LTEQ(CCS.Max5VRailMv),
                 new NumericCheck("Ccs 0 0", CCS.CcsZero0Ua, "uA", NumericCheck.CalGroup.CCS)
                    .WithinToleranceInclusive(CCS.ExpectedUa0, CCS.CurrentTolerancePct),
                 new NumericCheck("Ccs 0 127", CCS.CcsZero127Ua, "uA", NumericCheck.CalGroup.CCS)
                    .WithinToleranceInclusive(CCS.ExpectedUa127,CCS.CurrentTolerancePct),
                 new NumericCheck("Ccs 0 255", CCS.CcsZero255Ua, "uA", NumericCheck.CalGroup.CCS)
                    .WithinToleranceInclusive(CCS.ExpectedUa255, CCS.CurrentTolerancePct),
                 new NumericCheck("Ccs 1 0", CCS.CcsOne0Ua, "uA", NumericCheck.CalGroup.CCS)
                    .WithinToleranceInclusive(CCS.ExpectedUa0, CCS.CurrentTolerancePct),
                 new NumericCheck("Ccs 1 127", CCS.CcsOne127Ua, "uA", NumericCheck.CalGroup.CCS)
                    .WithinToleranceInclusive(CCS.ExpectedUa127, CCS.CurrentTolerancePct),
                 new NumericCheck("Ccs 1 255", CCS.CcsOne255Ua, "uA", NumericCheck.CalGroup.CCS)
                    .WithinToleranceInclusive(CCS.ExpectedUa255, CCS.CurrentTolerancePct),
                 new NumericCheck("Upper Barcode Calibrated Value", Barcode.UpperCalValue, "ADC counts", NumericCheck.CalGroup.Barcode)
                    .WithinToleranceExclusive(Barcode.MinCalVal,  Barcode.MaxCalVal),
                 new NumericCheck("Lower Barcode Calibrated Value", Barcode.LowerCalValue, "ADC counts", NumericCheck.CalGroup.Barcode)
                    .WithinToleranceExclusive(Barcode.MinCalVal, Barcode.MaxCalVal),
                 new NumericCheck("Start-Sensor-0 Gain", StartSensor0.Gain, null, NumericCheck.CalGroup.StartSensor0)
                    .LTEQ(StartSensor0.MaxGain),
                 new NumericCheck("Start-Sensor-0 Current", StartSensor0.Current, null, NumericCheck.CalGroup.StartSensor0)
                    .LTEQ(StartSensor0.MaxCurrent),
                 new NumericCheck("Start-Sensor-0 Value On", StartSensor0.ValueOn, null, NumericCheck.CalGroup.StartSensor0)
                    .GTEQ(StartSensor0.MinValueOn),
                 new NumericCheck("Start-Sensor-0 Value Off", StartSensor0.ValueOff, null, NumericCheck.CalGroup.StartSensor0)
                    .LTEQ(StartSensor0.MaxValueOff),
                 new NumericCheck("Start-Sensor-0 Value Blocked", StartSensor0.ValueBlocked, null, NumericCheck.CalGroup.StartSensor0)
                    .LT(StartSensor0.MaxValueBlocked),
                 new NumericCheck("Start-Sensor-0 Threshold", StartSensor0.Threshold, null, NumericCheck.CalGroup.StartSensor0)
                    .LTEQ(StartSensor0.MaxThreshold)
                    .GTEQ(StartSensor0.MinThreshold),
                 new NumericCheck("Start-Sensor-0 Delta", StartSensor0.ValueOn, null, NumericCheck.CalGroup.StartSensor0)
                    .GTEQ(StartSensor0.ValueBlocked),
                 new NumericCheck("Start-Sensor-0 Minimum Delta", StartSensor0.ValueOn - StartSensor0.ValueBlocked, null, NumericCheck.CalGroup.StartSensor0)
                    .GT(StartSensor0.MinDelta),
                 new NumericCheck("Start-Sensor-1 Gain", StartSensor1.Gain, null, NumericCheck.CalGroup.StartSensor1)
                    .LTEQ(StartSensor1.MaxGain),
                 new NumericCheck("Start-Sensor-1 Current", StartSensor1.Current, null, NumericCheck.CalGroup.StartSensor1)
                    .LTEQ(StartSensor1.MaxCurrent),
                 new NumericCheck("Start-Sensor-1 Value On", StartSensor1.ValueOn, null, NumericCheck.CalGroup.StartSensor1)
                    .GTEQ(StartSensor1.MinValueOn),
                 new NumericCheck("Start-Sensor-1 Value Off", StartSensor1.ValueOff, null, NumericCheck.CalGroup.StartSensor1)
                    .LTEQ(StartSensor1.MaxValueOff),
                 new NumericCheck("Start-Sensor-1 Value Blocked", StartSensor1.ValueBlocked, null, NumericCheck.CalGroup.StartSensor1)
                    .LT(StartSensor1.MaxValueBlocked),
                 new NumericCheck("Start-Sensor-1 Threshold", StartSensor1.Threshold, null, NumericCheck.CalGroup.StartSensor1)
                    .LTEQ(StartSensor1.MaxThreshold)
                    .GTEQ(StartSensor1.MinThreshold),
                 new NumericCheck("Start-Sensor-1 Delta", StartSensor1.ValueOn, null, NumericCheck.CalGroup.StartSensor1)
                    .GTEQ(StartSensor1.ValueBlocked),
                 new NumericCheck("Start-Sensor-1 Minimum Delta", StartSensor1.ValueOn - StartSensor1.ValueBlocked, null, NumericCheck.CalGroup.StartSensor1)
                    .GT(StartSensor1.MinDelta),
                 new NumericCheck("Motor Forward Cashbox Acceleration Time", MotorForward.AccTimeUs, "us", NumericCheck.CalGroup.MotorFwdWithCash)
                    .LTEQ(MotorForward.MaxAccTimeUs)
                    .GTEQ(MotorForward.MinAccTimeUs),
                 new NumericCheck("Motor Forward Cashbox Avg Tach Time After Acceleration", MotorForward.AvgUsAfterAcc, "us", NumericCheck.CalGroup.MotorFwdWithCash)
                     .LTEQ(MotorForward.MaxAvgTimeUs)
                     .GTEQ(MotorForward.MinAvgTimeUs),
                 new NumericCheck("Motor Forward Cashbox Max Tach Time", MotorForward.MaxUsAfterAcc, "us", NumericCheck.CalGroup.MotorFwdWithCash)
                     .LTEQ(MotorForward.MaxTimeUs),
                 new NumericCheck("Motor Forward Cashbox Min Tach Time", MotorForward.MinUsAfterAcc, "us", NumericCheck.CalGroup.MotorFwdWithCash)
                     .GTEQ(MotorForward.MinTimeUs),
                 new NumericCheck("Motor Forward Cashbox Tach Stop No Brake", MotorForward.TachsToStop, null, NumericCheck.CalGroup.MotorFwdWithCash)
                     .LTEQ(MotorForward.MaxTachStop)
                     .GTEQ(MotorForward.MinTachStop),
                 new NumericCheck("Motor Forward Cashbox Tach Stop Brake", MotorForward.TachsToStopBrake, null, NumericCheck.CalGroup.MotorFwdWithCash)
                     .LTEQ(MotorForward.MaxTachsStopBrake)
                     .GTEQ(MotorForward.MinTachsStopBrake),
                 new NumericCheck("Motor Reverse Cashbox Acceleration Time", MotorReverse.AccTimeUs, "us", NumericCheck.CalGroup.MotorRevWithCash)
                    .LTEQ(MotorReverse.MaxAccTimeUs)
                    .GTEQ(MotorReverse.MinAccTimeUs),
                 new NumericCheck("Motor Reverse Cashbox Avg Tach Time After Acceleration", MotorReverse.AvgUsAfterAcc, "us", NumericCheck.CalGroup.MotorRevWithCash)
                     .LTEQ(MotorReverse.MaxAvgTimeUs)
                     .GTEQ(MotorReverse.MinAvgTimeUs),
                 new NumericCheck("Motor Reverse Cashbox Max Tach Time", MotorReverse.MaxUsAfterAcc, "us", NumericCheck.CalGroup.MotorRevWithCash)
                     .LTEQ(MotorReverse.MaxTimeUs),
                 new NumericCheck("Motor Reverse Cashbox Min Tach Time", MotorReverse.MinUsAfterAcc, "us", NumericCheck.CalGroup.MotorRevWithCash)
                     .GTEQ(MotorReverse.MinTimeUs),
                 new NumericCheck("Motor Reverse Cashbox Tach Stop No Brake", MotorReverse.TachsToStop, null, NumericCheck.CalGroup.MotorRevWithCash)
                     .LTEQ(MotorReverse.MaxTachStop)
                     .GTEQ(MotorReverse.MinTachStop),
                 new NumericCheck("Motor Reverse Cashbox Tach Stop Brake", MotorReverse.TachsToStopBrake, null, NumericCheck.CalGroup.MotorRevWithCash)
                     .LTEQ(MotorReverse.MaxTachsStopBrake)
                     .GTEQ(MotorReverse.MinTachsStopBrake),
                 new NumericCheck("Motor Forward No Cashbox Acceleration Time", MotorForwardNoCashbox.AccTimeUs, "us", NumericCheck.CalGroup.MotorFwdWithoutCash)
                    .LTEQ(MotorForwardNoCashbox.MaxAccTimeUs)
                    .GTEQ(MotorForwardNoCashbox.MinAccTimeUs),
                 new NumericCheck("Motor Forward No Cashbox Avg Tach Time After Acceleration", MotorForwardNoCashbox.AvgUsAfterAcc, "us", NumericCheck.CalGroup.MotorFwdWithoutCash)
                     .LTEQ(MotorForwardNoCashbox.MaxAvgTimeUs)
                     .GTEQ(MotorForwardNoCashbox.MinAvgTimeUs),
                 new NumericCheck("Motor Forward No Cashbox Max Tach Time", MotorForwardNoCashbox.MaxUsAfterAcc, "us", NumericCheck.CalGroup.MotorFwdWithoutCash)
                     .LTEQ(MotorForwardNoCashbox.MaxTimeUs),
                 new NumericCheck("Motor Forward No Cashbox Min Tach Time", MotorForwardNoCashbox.MinUsAfterAcc, "us", NumericCheck.CalGroup.MotorFwdWithoutCash)
                     .GTEQ(MotorForwardNoCashbox.MinTimeUs),
                 new NumericCheck("Motor Forward No Cashbox Tach Stop No Brake", MotorForwardNoCashbox.TachsToStop, null, NumericCheck.CalGroup.MotorFwdWithoutCash)
                     .LTEQ(MotorForwardNoCashbox.MaxTachStop)
                     .GTEQ(MotorForwardNoCashbox.MinTachStop),
                 new NumericCheck("Motor Forward No Cashbox Tach Stop Brake", MotorForwardNoCashbox.TachsToStopBrake, null, NumericCheck.CalGroup.MotorFwdWithoutCash)
                     .LTEQ(MotorForwardNoCashbox.MaxTachsStopBrake)
                     .GTEQ(MotorForwardNoCashbox.MinTachsStopBrake),
                 new NumericCheck("Motor Reverse No Cashbox Acceleration Time", MotorReverseNoCashbox.AccTimeUs, "us", NumericCheck.CalGroup.MotorRevWithoutCash)
                    .LTEQ(MotorReverseNoCashbox.MaxAccTimeUs)
                    .GTEQ(MotorReverseNoCashbox.MinAccTimeUs),
                 new NumericCheck("Motor Reverse No Cashbox Avg Tach Time After Acceleration", MotorReverseNoCashbox.AvgUsAfterAcc, "us", NumericCheck.CalGroup.MotorRevWithoutCash)
                     .LTEQ(MotorReverseNoCashbox.MaxAvgTimeUs)
                     .GTEQ(MotorReverseNoCashbox.MinAvgTimeUs),
                 new NumericCheck("Motor Reverse No Cashbox Max Tach Time", MotorReverseNoCashbox.MaxUsAfterAcc, "us", NumericCheck.CalGroup.MotorRevWithoutCash)
                     .LTEQ(MotorReverseNoCashbox.MaxTimeUs),
                 new NumericCheck("Motor Reverse No Cashbox Min Tach Time", MotorReverseNoCashbox.MinUsAfterAcc, "us", NumericCheck.CalGroup.MotorRevWithoutCash)
                     .GTEQ(MotorReverseNoCashbox.MinTimeUs),
                 new NumericCheck("Motor Reverse No Cashbox Tach Stop No Brake", MotorReverseNoCashbox.TachsToStop, "tachs", NumericCheck.CalGroup.MotorRevWithoutCash)
                     .LTEQ(MotorReverseNoCashbox.MaxTachStop)
                     .GTEQ(MotorReverseNoCashbox.MinTachStop),
                 new NumericCheck("Motor Reverse No Cashbox Tach Stop Brake", MotorReverseNoCashbox.TachsToStopBrake, "tachs", NumericCheck.CalGroup.MotorRevWithoutCash)
                     .LTEQ(MotorReverseNoCashbox.MaxTachsStopBrake)
                     .GTEQ(MotorReverseNoCashbox.MinTachsStopBrake)
            };

            // Select runs Evaluate on every check in list order, and ToList forces all of them
            // even after a failure. Only evaluations with at least one error are kept, so passing
            // checks are absent, and failures keep list order: a punch failure comes before any
            // motor failure.
            var analysisList = checks.Select((check) => check.Evaluate()).Where(evaluation => evaluation.Errors.Count() != 0).ToList();

            // FailedTests is touched only when something failed. With no failures it keeps
            // whatever it held before, which is empty on a new instance. This runs after ToList
            // has forced Evaluate on every check.
            if(analysisList.Any())
            {
                // Save the tests that are failing.
                FailedTests = checks.OfType<NumericCheck>().SelectMany(check => check.FailedTests).ToList();
            }

            // Never null despite the nullable return type; an empty list means no check reported
            // an error.
            return analysisList;
        }


        /// <summary>
        /// Time (UTC) at which the calibration was parsed
        /// </summary>
        public DateTime Timestamp { get; private set; }
        /// <summary>
        /// Holds the exact text passed to Parse. JsonIgnore keeps it out of GetJson output and out
        /// of deserialization.
        /// </summary>
        [JsonIgnore]
        public string RawIni { get; private set; }
        /// <summary>
        /// These JsonProperty names are the top-level keys used both for deserialization and for
        /// addressing overrides in Parse, so renaming one changes both.
        /// </summary>
        [JsonProperty("global")]
        public CalGlobal Global { get; set; }
        /// <summary>
        /// Per-section booleans from the report's pass_fail section. GetJson writes them back out
        /// with the rest.
        /// </summary>
        [JsonProperty("pass_fail")]
        public CalPassFail PassFail { get; set; }
        [JsonProperty("conditions")]
        public CalConditions Conditions { get; set; }
        [JsonProperty("oas")]
        public CalOAS OAS { get; set; }
        [JsonProperty("punch")]
        public CalPunch Punch { get; set; }
        [JsonProperty("cashbox")]
        public CalCashbox Cashbox { get; set; }
        /// <summary>
        /// Both start sensors share CalStartSensor, so they go through the same eight checks, each
        /// against its own limits.
        /// </summary>
        [JsonProperty("start_sensor_0")]
        public CalStartSensor StartSensor0 { get; set; }
        [JsonProperty("start_sensor_1")]
        public CalStartSensor StartSensor1 { get; set; }
        [JsonProperty("lever")]
        public CalLever Lever { get; set; }
        [JsonProperty("afe")]
        public CalAFE AFE { get; set; }
        [JsonProperty("ccs")]
        public CalCCS CCS { get; set; }
        [JsonProperty("barcode")]
        public CalBarcode Barcode { get; set; }
        /// <summary>
        /// The four motor timing sections share CalMotorTiming and the same six checks. They differ
        /// only in the CalGroup each check reports under.
        /// </summary>
        [JsonProperty("motor_fwd")]
        public CalMotorTiming MotorForward { get; set; }
        [JsonProperty("motor_rev")]
        public CalMotorTiming MotorReverse { get; set; }
        [JsonProperty("motor_fwd_no_cashbox")]
        public CalMotorTiming MotorForwardNoCashbox { get; set; }
        [JsonProperty("motor_rev_no_cashbox")]
        public CalMotorTiming MotorReverseNoCashbox { get; set; }

        /// <summary>
        /// Serializes with the same attributes used for parsing, so section keys match the input
        /// JSON. RawIni is left out, and Timestamp and FailedTests appear under their C# names
        /// because they have no JsonProperty. A barcode min or max of -1 is omitted.
        /// </summary>
        public string GetJson()
        {
            return JsonConvert.SerializeObject(this);
        }


        /// <summary>
        /// Method to parse all the cal results with the test descriptions
        /// </summary>
        /// <param name="diagnosticSteps"></param>
        /// <returns>The list of tests correlated to current diagnostic step</returns>
        public string AnalyzeDiagnostics(PlatinumTools.Models.BaseStep[] diagnosticSteps)
        {
            // Collects one text block per distinct failure key, in FailedTests order.
            var retVal = new StringBuilder();
            // Holds the keys already handled, so each key produces at most one block.
            var testAlreadyExists = new List<string>();

            foreach (var fail in this.FailedTests)
            {
                // The key is the text before the first space, or the whole entry if it has none.
                // Two entries that both begin with "Punch" collapse to one block for "Punch",
                // placed where the first of them sits in FailedTests.
                if (testAlreadyExists.Contains(fail.Split(' ')[0])) continue;

                // Records the key even when no step matches it below, so a repeat of that key is
                // skipped too.
                testAlreadyExists.Add(fail.Split(' ')[0]);

                // Compares with exact, case-sensitive string equality against FieldName, and the
                // first matching step wins. A key with no matching step adds nothing.
                var test = diagnosticSteps.FirstOrDefault(x => x.FieldName == fail.Split(' ')[0]);
                if (test != null)
                {
                    // Each block is the key in brackets, a newline, a space, the step content,
                    // then AppendLine's own line terminator.
                    retVal.AppendLine($"[{fail.Split(' ')[0]}] \n {test.Content}");
                }
                   
            }

            // Empty when FailedTests is empty, which holds until RunAnalysis has found a failure.
            return retVal.ToString();
        }

        /// <summary>
        /// Identity and summary values from the global section. FirmwareRevision feeds the firmware
        /// revision check in RunAnalysis.
        /// </summary>
        public class CalGlobal
        {
            [JsonProperty("global_status")]
            public bool IsCalibrationOkay { get; set; }
            [JsonProperty("calibration_count")]
            public int CalibrationCount { get; set; }
            [JsonProperty("ini_revision")]
            public int IniRevision { get; set; }
            [JsonProperty("sn")]
            public string SerialNumber { get; set; } = string.Empty;
            [JsonProperty("fw")]
            public string FirmwareRevision { get; set; } = string.Empty;
            [JsonProperty("uuid")]
            public string Uuid { get; set; } = string.Empty;
        }

        /// <summary>
        /// Each flag maps one key of the pass_fail section. Several C# names differ from their JSON
        /// keys (Forward is fwd, ForwardNoCashbox is fwd_no_cash), and overrides must use the JSON
        /// keys.
        /// </summary>
        public class CalPassFail
        {
            [JsonProperty("cal_profile")]
            public bool CalibrationProfile { get; set; }
            [JsonProperty("mon_volt")]
            public bool MonitorVoltage { get; set; }
            [JsonProperty("pcb_rev")]
            public bool PcbRev { get; set; }
            [JsonProperty("input_voltage")]
            public bool InputVoltage { get; set; }
            [JsonProperty("temp")]
            public bool Temperature { get; set; }
            [JsonProperty("oas")]
            public bool OAS { get; set; }
            [JsonProperty("punch")]
            public bool Punch { get; set; }
            [JsonProperty("cashbox")]
            public bool Cashbox { get; set; }
            [JsonProperty("start_0")]
            public bool Start0 { get; set; }
            [JsonProperty("start_1")]
            public bool Start1 { get; set; }
            [JsonProperty("lever")]
            public bool Lever { get; set; }
            [JsonProperty("afe")]
            public bool AFE { get; set; }
            [JsonProperty("ccs")]
            public bool CCS { get; set; }
            [JsonProperty("barcodes")]
            public bool Barcode { get; set; }
            [JsonProperty("fwd")]
            public bool Forward { get; set; }
            [JsonProperty("rev")]
            public bool Reverse { get; set; }
            [JsonProperty("fwd_no_cash")]
            public bool ForwardNoCashbox { get; set; }
            [JsonProperty("rev_no_cash")]
            public bool ReverseNoCashbox { get; set; }
        }

        /// <summary>
        /// InputVoltageMv is compared directly against VoltMinMv and VoltMaxMv in millivolts, with
        /// no scaling.
        /// </summary>
        public class CalConditions
        {
            /// <summary>
            /// VoltMinMv and VoltMaxMv are the bounds of the input voltage check; MinTempC and
            /// MaxTempC bound McuTempC.
            /// </summary>
            [JsonProperty("input_voltage_mv")]
            public int InputVoltageMv { get; set; }
            [JsonProperty("mcu_temp_c")]
            public int McuTempC { get; set; }
            [JsonProperty("expected_volt_mv")]
            public int ExpectedVoltMv { get; set; }
            [JsonProperty("volt_max_mv")]
            public int VoltMaxMv { get; set; }
            [JsonProperty("volt_min_mv")]
            public int VoltMinMv { get; set; }
            [JsonProperty("max_temp_c")]
            public int MaxTempC { get; set; }
            [JsonProperty("min_temp_c")]
            public int MinTempC { get; set; }
            /// <summary>
            /// The two PCB revision strings go to separate PcbRevisionCheck instances, which judge
            /// them; this class holds no bounds for them.
            /// </summary>
            [JsonProperty("lower_pcb_rev")]
            public string LowerPcb { get; set; } = string.Empty;
            [JsonProperty("upper_pcb_rev")]
            public string UpperPcb { get; set; } = string.Empty;
        }

        /// <summary>
        /// The OAS check passes Value, with Goal as the expected value and Tolerance as the allowed
        /// deviation.
        /// </summary>
        public class CalOAS
        {
            [JsonProperty("gain")]
            public int Gain { get; set; }
            [JsonProperty("current")]
            public int Current { get; set; }
            [JsonProperty("value")]
            public int Value { get; set; }
            [JsonProperty("goal")]
            public int Goal { get; set; }
            [JsonProperty("tolerance")]
            public int Tolerance { get; set; }
        }

        /// <summary>
        /// Home is tested with GT against Away, and Home minus Away with GTEQ against MinDelta.
        /// TimeMs is passed to the exclusive tolerance check with TimeMin and TimeMax as its
        /// bounds.
        /// </summary>
        public class CalPunch
        {
            [JsonProperty("away")]
            public int Away { get; set; }
            [JsonProperty("home")]
            public int Home { get; set; }
            [JsonProperty("time_ms")]
            public int TimeMs { get; set; }
            [JsonProperty("gain")]
            public int Gain { get; set; }
            [JsonProperty("current")]
            public int Current { get; set; }
            [JsonProperty("value_cb_removed")]
            public int CashboxRemoved { get; set; }
            [JsonProperty("value_led_off")]
            public int LedOff { get; set; }
            [JsonProperty("threshold")]
            public int Threshold { get; set; }
            [JsonProperty("min_delta")]
            public int MinDelta { get; set; }
            [JsonProperty("led_off_min")]
            public int MinLedOff { get; set; }
            [JsonProperty("gain_max")]
            public int GainMax { get; set; }
            [JsonProperty("current_max")]
            public int CurrentMax { get; set; }
            [JsonProperty("expected_time_ms")]
            public int ExpectedTimeMs { get; set; }
            [JsonProperty("time_min")]
            public int TimeMin { get; set; }
            [JsonProperty("time_max")]
            public int TimeMax { get; set; }
            [JsonProperty("time_tolerance")]
            public int TimeToleranceMs { get; set; }
            [JsonProperty("threshold_min")]
            public int ThresholdMin { get; set; }
            [JsonProperty("threshold_max")]
            public int ThresholdMax { get; set; }
        }

        /// <summary>
        /// Installed is compared with Removed and with InstalledMin, and through the difference
        /// Installed minus Removed with DeltaMin. For example, 800 installed and 200 removed give a
        /// delta of 600.
        /// </summary>
        public class CalCashbox
        {
            [JsonProperty("installed")]
            public int Installed { get; set; }
            [JsonProperty("removed")]
            public int Removed { get; set; }
            [JsonProperty("led_off")]
            public int LedOff { get; set; }
            [JsonProperty("gain")]
            public int Gain { get; set; }
            [JsonProperty("current")]
            public int Current { get; set; }
            [JsonProperty("threshold")]
            public int Threshold { get; set; }
            [JsonProperty("delta_min")]
            public int DeltaMin { get; set; }
            [JsonProperty("led_off_min")]
            public int LedOffMin { get; set; }
            [JsonProperty("gain_max")]
            public int GainMax { get; set; }
            [JsonProperty("current_max")]
            public int CurrentMax { get; set; }
            [JsonProperty("threshold_min")]
            public int ThresholdMin { get; set; }
            [JsonProperty("threshold_max")]
            public int ThresholdMax { get; set; }
            [JsonProperty("installed_min")]
            public int InstalledMin { get; set; }
        }

        /// <summary>
        /// Serves both start sensors. ValueOn minus ValueBlocked is the value of the Minimum Delta
        /// check: ValueOn 700 and ValueBlocked 650 give 50, tested with GT against MinDelta.
        /// ValueBlocked is tested with LT against MaxValueBlocked.
        /// </summary>
        public class CalStartSensor
        {
            [JsonProperty("gain")]
            public int Gain { get; set; }
            [JsonProperty("current")]
            public int Current { get; set; }
            [JsonProperty("value_on")]
            public int ValueOn { get; set; }
            [JsonProperty("value_off")]
            public int ValueOff { get; set; }
            [JsonProperty("value_blocked")]
            public int ValueBlocked { get; set; }
            [JsonProperty("threshold")]
            public int Threshold { get; set; }
            [JsonProperty("delta")]
            public int Delta { get; set; }
            [JsonProperty("max_gain")]
            public int MaxGain { get; set; }
            [JsonProperty("max_current")]
            public int MaxCurrent { get; set; }
            [JsonProperty("min_value_on")]
            public int MinValueOn { get; set; }
            [JsonProperty("max_value_off")]
            public int MaxValueOff { get; set; }
            [JsonProperty("max_value_blocked")]
            public int MaxValueBlocked { get; set; }
            [JsonProperty("min_threshold")]
            public int MinThreshold { get; set; }
            [JsonProperty("max_threshold")]
            public int MaxThreshold { get; set; }
            [JsonProperty("min_delta")]
            public int MinDelta { get; set; }
        }

        /// <summary>
        /// The lever delta is ValuePressed minus ValueOn; for example 900 and 400 give 500, tested
        /// with GT against MinDelta.
        /// </summary>
        public class CalLever
        {
            [JsonProperty("value_on")]
            public int ValueOn { get; set; }
            [JsonProperty("value_off")]
            public int ValueOff { get; set; }
            [JsonProperty("value_pressed")]
            public int ValuePressed { get; set; }
            [JsonProperty("gain")]
            public int Gain { get; set; }
            [JsonProperty("threshold")]
            public int Threshold { get; set; }
            [JsonProperty("delta")]
            public int Delta { get; set; }
            [JsonProperty("max_value_on")]
            public int MaxValueOn { get; set; }
            [JsonProperty("min_value_off")]
            public int MinValueOff { get; set; }
            [JsonProperty("min_value_pressed")]
            public int MinValuePressed { get; set; }
            [JsonProperty("max_gain")]
            public int MaxGain { get; set; }
            [JsonProperty("min_threshold")]
            public int MinThreshold { get; set; }
            [JsonProperty("max_threshold")]
            public int MaxThreshold { get; set; }
            [JsonProperty("min_delta")]
            public int MinDelta { get; set; }
        }

        /// <summary>
        /// Measurements come at three points labelled 0, 127 and 255. All three offsets share
        /// OffsetMax and all three noise values share NoiseMax. Each gain is compared with its own
        /// expected value under the shared GainTolerancePct.
        /// </summary>
        public class CalAFE
        {
            [JsonProperty("offset_0")]
            public int Offset0 { get; set; }
            [JsonProperty("offset_127")]
            public int Offset127 { get; set; }
            [JsonProperty("offset_255")]
            public int Offset255 { get; set; }
            [JsonProperty("gain_0")]
            public int Gain0 { get; set; }
            [JsonProperty("gain_127")]
            public int Gain127 { get; set; }
            [JsonProperty("gain_255")]
            public int Gain255 { get; set; }
            [JsonProperty("noise_0")]
            public int Noise0 { get; set; }
            [JsonProperty("noise_127")]
            public int Noise127 { get; set; }
            [JsonProperty("noise_255")]
            public int Noise255 { get; set; }
            /// <summary>
            /// Passed whole to AfeFlagsCheck, which judges it; no limit for it is held here.
            /// </summary>
            [JsonProperty("val_flags")]
            public int ValFlags { get; set; }
            [JsonProperty("gain_scalar")]
            public int GainScalar { get; set; }
            /// <summary>
            /// These JSON keys begin with a digit, so override files must use names such as
            /// 0_expected rather than the C# property names.
            /// </summary>
            [JsonProperty("0_expected")]
            public int Expected0 { get; set; }
            [JsonProperty("127_expected")]
            public int Expected127 { get; set; }
            [JsonProperty("255_expected")]
            public int Expected255 { get; set; }
            /// <summary>
            /// A double, unlike the int fields, so a fractional percentage such as 2.5 survives
            /// deserialization.
            /// </summary>
            [JsonProperty("gain_tolerance_percent")]
            public double GainTolerancePct { get; set; }
            [JsonProperty("offset_max")]
            public int OffsetMax { get; set; }
            [JsonProperty("noise_max")]
            public int NoiseMax { get; set; }
        }

        public class CalCCS
        {
            /// <summary>
            /// Rail5V is bounded by Min5VRailMv and Max5VRailMv. The six current readings form two
            /// groups of three, and each is compared with the expected value for its point under
            /// the shared CurrentTolerancePct.
            /// </summary>
            [JsonProperty("5v_rail_mv")]
            public int Rail5V { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("ccs0_0_ua")]
            public int CcsZero0Ua { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("ccs0_127_ua")]
            public int CcsZero127Ua { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("ccs0_255_ua")]
            public int CcsZero255Ua { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("ccs1_0_ua")]
            public int CcsOne0Ua { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("ccs1_127_ua")]
            public int CcsOne127Ua { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("ccs1_255_ua")]
            public int CcsOne255Ua { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("0_expected_ua")]
            public int ExpectedUa0 { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("127_expected_ua")]
            public int ExpectedUa127 { get; set; }
            /// <summary>
            /// Units are microAmps.
            /// </summary>
            [JsonProperty("255_expected_ua")]
            public int ExpectedUa255 { get; set; }
            /// <summary>
            /// A double, so fractional percentages deserialize intact; this one value serves all
            /// six current checks.
            /// </summary>
            [JsonProperty("current_tolerance_percent")]
            public double CurrentTolerancePct { get; set; }
            [JsonProperty("max_5v_rail_mv")]
            public int Max5VRailMv { get; set; }
            [JsonProperty("min_5v_rail_mv")]
            public int Min5VRailMv { get; set; }
        }

        /// <summary>
        /// Besides its JSON mapping, packs its pulse widths and calibration values into a fixed
        /// binary layout through Serialize.
        /// </summary>
        public class CalBarcode : IParseable
        {
            /// <summary>
            /// Equals the output of Serialize: two 4-byte uints (8 bytes) plus four 2-byte ushorts
            /// (8 bytes) give 16.
            /// </summary>
            public const int ExpectedSizeBytes = 16;

            [JsonProperty("up_pulse_width")]
            public int UpperPulseWidth { get; set; }

            [JsonProperty("low_pulse_width")]
            public int LowerPulseWidth { get; set; }

            /// <summary>
            /// A missing key leaves -1 from the initializer. When serializing, a value of -1 is
            /// omitted because it equals the DefaultValue.
            /// </summary>
            [JsonProperty("max_cal_val", DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(-1)]
            public int MaxCalVal { get; set; } = -1;

            /// <summary>
            /// Uses the same -1 default handling as MaxCalVal. Both bounds feed the exclusive range
            /// checks for the upper and lower calibrated values.
            /// </summary>
            [JsonProperty("min_cal_val", DefaultValueHandling = DefaultValueHandling.Ignore), DefaultValue(-1)]
            public int MinCalVal { get; set; } = -1;

            [JsonProperty("up_cal_val")]
            public int UpperCalValue { get; set; }

            [JsonProperty("low_cal_val")]
            public int LowerCalValue { get; set; }

            [JsonProperty("up_before_cal")]
            public int UpperBeforeCal { get; set; }

            [JsonProperty("low_before_cal")]
            public int LowerBeforeCal { get; set; }

            /// <summary>
            /// Writes six fields in fixed order with BinaryWriter, which is little-endian, so a
            /// reader must use the same order and widths. The casts truncate: a pulse width of -1
            /// becomes 0xFFFFFFFF, and a cal value of 70000 becomes 4464 as a ushort.
            /// </summary>
            public byte[] Serialize()
            {
                var stream = new MemoryStream();
                var binaryWriter = new BinaryWriter(stream);
                binaryWriter.Write((uint)UpperPulseWidth);
                binaryWriter.Write((uint)LowerPulseWidth);
                binaryWriter.Write((ushort)UpperCalValue);
                binaryWriter.Write((ushort)LowerCalValue);
                binaryWriter.Write((ushort)UpperBeforeCal);
                binaryWriter.Write((ushort)LowerBeforeCal);
                // ToArray returns only the bytes written, so the result is exactly
                // ExpectedSizeBytes long.
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Timing for one motor direction with or without the cashbox fitted. The times are in
        /// microseconds and the stop values are tach counts; both are compared as they are.
        /// </summary>
        public class CalMotorTiming
        {
            /// <summary>
            /// Pairs each measured value with bounds below. AccTimeUs uses MinAccTimeUs and
            /// MaxAccTimeUs, AvgUsAfterAcc uses MinAvgTimeUs and MaxAvgTimeUs, and each stop count
            /// uses its tach-stop pair. MaxUsAfterAcc has only an upper bound (MaxTimeUs), and
            /// MinUsAfterAcc only a lower one (MinTimeUs).
            /// </summary>
            [JsonProperty("acc_time_us")]
            public int AccTimeUs { get; set; }
            [JsonProperty("avg_us_after_acc")]
            public int AvgUsAfterAcc { get; set; }
            [JsonProperty("max_us_after_acc")]
            public int MaxUsAfterAcc { get; set; }
            [JsonProperty("min_us_after_acc")]
            public int MinUsAfterAcc { get; set; }
            [JsonProperty("tachs_to_stop")]
            public int TachsToStop { get; set; }
            [JsonProperty("tachs_to_stop_brake")]
            public int TachsToStopBrake { get; set; }
            [JsonProperty("max_acc_time_us")]
            public int MaxAccTimeUs { get; set; }
            [JsonProperty("min_acc_time_us")]
            public int MinAccTimeUs { get; set; }
            [JsonProperty("max_avg_time_us")]
            public int MaxAvgTimeUs { get; set; }
            [JsonProperty("min_avg_time_us")]
            public int MinAvgTimeUs { get; set; }
            [JsonProperty("max_time_us")]
            public int MaxTimeUs { get; set; }
            [JsonProperty("min_time_us")]
            public int MinTimeUs { get; set; }
            [JsonProperty("max_tach_stop")]
            public int MaxTachStop { get; set; }
            [JsonProperty("min_tach_stop")]
            public int MinTachStop { get; set; }
            /// <summary>
            /// The property name MaxTachsStopBrake differs from its key max_tach_stop_brake;
            /// overrides must use the key.
            /// </summary>
            [JsonProperty("max_tach_stop_brake")]
            public int MaxTachsStopBrake { get; set; }
            [JsonProperty("min_tach_stop_brake")]
            public int MinTachsStopBrake { get; set; }
        }
    }
}
