/*
 * Reads a telemetry file from disk, parses it into a TelemetryReport and exposes it for display in
 * three forms: the whole report as indented JSON, per-label acceptance percentages, and lifetime
 * valid and reject counts. ParseTelemetryFile disables the loader control, reads and parses the
 * file, and on any read or parse failure logs it, shows an error dialog and re-enables the
 * control. On success it hands the report to ParseTelemetry, which can also be called directly
 * with an already parsed report and which re-enables the control in its finally block.
 */
using NLog;
using PlatinumTools.Controls;
using ZenvoVo.Core;
using ZenvoVo.Platinum.Protocol;
using System.Windows;
using System.Windows.Controls;
using PlatinumTools.Models;
using PlatinumTools.Properties;
using Newtonsoft.Json;
using static PlatinumTools.ViewModels.ServiceCenterViewModel;
using MahApps.Metro.Controls.Dialogs;
using PlatinumTools.Core.Events;

namespace PlatinumTools.ViewModels
{
    public class ParserScreenViewModel : ObservableModel
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Holds the last report as indented JSON; it stays empty until ParseTelemetry runs.
        /// </summary>
        private string _telemetryJsonText = string.Empty;
        private List<LabelAcceptance> _labelAcceptances = new List<LabelAcceptance>();
        private List<LifetimeLabelAcceptance> _lifetimeAcceptances = new List<LifetimeLabelAcceptance>();

        /// <summary>
        /// Disabled while a parse runs, then re-enabled by the local Finally helper on failure or
        /// by ParseTelemetry's finally block.
        /// </summary>
        private readonly DragOrBrowseLoaderControl _dragOrBrowseLoaderControl;
        public ParserScreenViewModel(DragOrBrowseLoaderControl dragOrBrowseLoaderControl)
        {
            Ensure.IsNotNull(nameof(dragOrBrowseLoaderControl), dragOrBrowseLoaderControl);
            _dragOrBrowseLoaderControl = dragOrBrowseLoaderControl;
        }

        public string TelemetryJsonText
        {
            get => _telemetryJsonText;
            set => SetProperty(ref _telemetryJsonText, value);
        }

        public List<LabelAcceptance> LabelAcceptances
        {
            get => _labelAcceptances;
            set => SetProperty(ref _labelAcceptances, value);
        }

        public List<LifetimeLabelAcceptance> LifetimeCounts
        {
            get => _lifetimeAcceptances;
            set => SetProperty(ref _lifetimeAcceptances, value);
        }

        public void ParseTelemetryFile(string filePath)
        {
            // Used only on the failure path, because on success ParseTelemetry re-enables the
            // control itself.
            void Finally()
            {
                _dragOrBrowseLoaderControl.IsEnabled = true;
            }

            Log.Info("Parsing telemetry from {Path}.", filePath);
            
            _dragOrBrowseLoaderControl.IsEnabled = false;

            TelemetryReport? telemetry;
            try
            {
                BinaryFile binaryFile = BinaryFile.From(filePath);
                telemetry = new TelemetryReportParser().Parse(binaryFile.GetData());
                // A null parse result is turned into an exception so it takes the same
                // log-and-dialog path as a failed read or parse.
                if (telemetry is null)
                {
                    throw new NullReferenceException("Telemetry report is null.");
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                // If the FAILED_TO_PARSE resource is null, the dialog shows an empty message.
                PubSubManager.Instance.Notify(
                    new ShowModalMessageEvent(
                        Resources.ERROR, Resources.FAILED_TO_PARSE ?? "", MessageDialogStyle.Affirmative));
                
                Finally();
                return;
            }

            // Called outside the try, so exceptions thrown by ParseTelemetry are not caught here.
            ParseTelemetry(telemetry);
        }
        public void ParseTelemetry(TelemetryReport telemetry)
        {
            // The JSON is updated before either field is read, so it changes even when both lists
            // below keep their previous values.
            TelemetryJsonText = JsonConvert.SerializeObject(telemetry, Formatting.Indented);

            try
            {
                FieldResult<IList<TelemetryAcceptanceData>> results = telemetry.GetField<IList<TelemetryAcceptanceData>>("AcceptanceData");
                // A missing key or a value of the wrong type returns early, leaving
                // LabelAcceptances and LifetimeCounts as they were.
                if (results.KeyError || results.TypeError)
                {
                    return;
                }

                List<LabelAcceptance> labelAcceptances = new List<LabelAcceptance>();

                for (int i = 0; i < results.Value.Count; i++)
                {
                    TelemetryAcceptanceData acceptanceData = results.Value[i];
                    // The total attempts, valid plus rejected; for example 90 valid and 10
                    // rejected gives 100.
                    uint totalAttemptCount = acceptanceData.TotalRejectCount + acceptanceData.TotalValid;
                    // Labels with no attempts are skipped, but Label keeps the position in
                    // AcceptanceData, so skipped entries leave gaps (for example labels 0 and 2
                    // with no 1).
                    if (totalAttemptCount < 1)
                    {
                        continue;
                    }

                    // For example 100 attempts with 4 counterfeit rejections gives 96.
                    uint nonCounterfeitAttemptCount = totalAttemptCount - acceptanceData.CounterfeitRejectCount;
                    
                    // The cast to double avoids integer division; 90 valid out of 100 attempts
                    // gives 90.0.
                    double acceptanceRate = (double)acceptanceData.TotalValid / totalAttemptCount * 100;
                    // With the counterfeit rejections removed, 90 valid out of 96 gives 93.75;
                    // zero remaining attempts gives 0 instead of dividing by zero.
                    double acceptanceRateNoCounterfeitRejection = nonCounterfeitAttemptCount < 1
                        ? 0
                        : (double)acceptanceData.TotalValid / nonCounterfeitAttemptCount * 100;
                    
                    labelAcceptances.Add(new LabelAcceptance
                    {
                        Label = i,
                        AcceptanceRate = acceptanceRate,
                        AcceptanceRateNoCounterfeitRejection = acceptanceRateNoCounterfeitRejection
                    });
                }

                // The list is built in full, then assigned in one step rather than filled in
                // place.
                LabelAcceptances = labelAcceptances;

                FieldResult<IList<TelemetryLifetimeAcceptanceData>> lifetimeResults =
                    telemetry.GetField<IList<TelemetryLifetimeAcceptanceData>>("LifeAcceptanceData");
                // If this field is missing or has the wrong type, the new label list is kept but
                // the lifetime counts keep their old value.
                if (lifetimeResults.KeyError || lifetimeResults.TypeError)
                {
                    return;
                }

                // Each entry copies its two counts, cast from uint to int, in the order the report
                // lists them; no label number is stored.
                LifetimeCounts = lifetimeResults.Value.Select(acceptanceData => new LifetimeLabelAcceptance
                {
                    TotalValidCount = (int)acceptanceData.TotalValid,
                    TotalRejectCount = (int)acceptanceData.TotalRejected
                }).ToList();
            }
            finally
            {
                // Runs on an early return, on normal completion, or when an exception is thrown
                // inside the try.
                _dragOrBrowseLoaderControl.IsEnabled = true;
            }
        }

        /// <summary>
        /// One row for each AcceptanceData entry that has at least one attempt; both rates are
        /// percentages.
        /// </summary>
        public class LabelAcceptance
        {
            public int Label { get; set; }
            
            public double AcceptanceRate { get; set; }
            
            public double AcceptanceRateNoCounterfeitRejection { get; set; }
        }

        /// <summary>
        /// The lifetime valid and rejected counts for one LifeAcceptanceData entry.
        /// </summary>
        public class LifetimeLabelAcceptance
        {
            public int TotalValidCount { get; set; }
            
            public int TotalRejectCount { get; set; }
        }
    }
}
