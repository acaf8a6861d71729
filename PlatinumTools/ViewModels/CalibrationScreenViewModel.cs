/*
 * Runs an acceptor's automatic calibration from a wizard-style screen and reports the outcome.
 * BeginCalibrationAsync hands SetStatusMessage to the device as a callback. Device event ids are
 * looked up in a static table of immutable CalibrationState records, and each record is applied to
 * the bound properties through SetState on the UI thread. After a successful run it asks for a
 * cashbox size and collects the results, retrying up to five times. ProcessResults turns the
 * results and two profiles into a pass/fail summary and diagnostics, then writes the chosen
 * capacity to the device configuration. The CurrentStep setter keeps the breadcrumb pages in step
 * with the wizard.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using NLog;
using PlatinumTools.Controls;
using PlatinumTools.Core.Telemetry;
using PlatinumTools.Models;
using PlatinumTools.Properties;
using PlatinumTools.Services;
using ZenvoVo.Core;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Platinum.Configuration;
using ZenvoVo.Platinum.Protocol;
using ZenvoVo.Platinum.Protocol.CalibrationAnalyzer;
using ZenvoVo.Platinum.Pubsub;
using Extensions = ZenvoVo.Core.Extensions;

namespace PlatinumTools.ViewModels;

public class CalibrationScreenViewModel : ObservableModel
{
    /// <summary>
    /// Fixed page order for the breadcrumb. The constructor registers these names, and Restart
    /// unmarks them all and reactivates the first entry, Start.
    /// </summary>
    private static readonly CalibrationSteps[] CalibrationOrder =
    [
        CalibrationSteps.Start,
        CalibrationSteps.MotorsWithCashbox,
        CalibrationSteps.MotorsWithoutCashbox,
        CalibrationSteps.Validation,
        CalibrationSteps.Summary
    ];

    private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Maps device event ids to screen states; SetStatusMessage ignores ids that are not listed.
    /// Every entry passes string.Empty rather than null for EventMessage, so each transition clears
    /// the event message. Only CalibrationSaveCompleted keeps IsBusy true; the others fall back to
    /// the default false.
    /// </summary>
    private static readonly Dictionary<ushort, CalibrationState> CalibrationStateMap = new()
    {
        [Cal.CalibrationStarted] = new CalibrationState(CalibrationSteps.MotorsWithCashbox, string.Empty,
            Resources.CAL_CALIBRATING_WITH_CASHBOX),
        [Cal.AwaitingCashboxRemoval] = new CalibrationState(CalibrationSteps.MotorsWithCashbox, string.Empty,
            Resources.CAL_REMOVE_CASHBOX_NOW),
        [Cal.CashboxRemovalDetected] = new CalibrationState(CalibrationSteps.MotorsWithoutCashbox, string.Empty,
            Resources.CAL_LEAVE_CASHBOX_REMOVED),
        [Cal.AwaitingCashboxInstall] = new CalibrationState(CalibrationSteps.MotorsWithoutCashbox, string.Empty,
            Resources.CAL_INSTALL_CASHBOX_NOW),
        [Cal.CashboxInstallDetected] = new CalibrationState(CalibrationSteps.Validation, string.Empty, string.Empty),
        [Cal.AwaitingCalPaperInsertion] = new CalibrationState(CalibrationSteps.Validation, string.Empty,
            Resources.CAL_INSERT_CAL_PAPER_NOW),
        [Cal.CalPaperInserted] = new CalibrationState(CalibrationSteps.Validation, string.Empty,
            Resources.CAL_CALIBRATING_VALIDATION),
        [Cal.AwaitingCalPaperRemoval] = new CalibrationState(CalibrationSteps.Validation, string.Empty,
            Resources.CAL_REMOVE_CAL_PAPER_NOW),
        [Cal.CalibrationCompleted] = new CalibrationState(CalibrationSteps.Summary, string.Empty,
            Resources.CAL_CALIBRATION_COMPLETED),
        [Cal.CalibrationSaveCompleted] = new CalibrationState(CalibrationSteps.Summary, string.Empty,
            Resources.CAL_CALIBRATION_SAVE_COMPLETED, IsBusy: true)
    };

    private readonly NavigationCrumb _navigationCrumb;

    private PlatinumTools.Models.CalibrationSteps _currentStep;
    private string _calibrationEventMessage;
    private bool _calibrationFailed = false;
    private string _calibrationPassFail = string.Empty;
    private string _calibrationSummary = string.Empty;
    private string _calibrationIni = string.Empty;
    private string _stepDescription = string.Empty;
    private string _calDiagnostics = string.Empty;

    /// <summary>
    /// Both defaults go to AutoCalibrateAsync: the config asks the device to save the calibration,
    /// and the run is given one minute.
    /// </summary>
    private static readonly CalibrationConfig DefaultCalibrationConfig = new() { DoSave = true };
    private static readonly TimeSpan DefaultCalibrationTimeout = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Registers one breadcrumb page per CalibrationOrder entry, using the enum names that the
    /// CurrentStep setter later marks and activates.
    /// </summary>
    public CalibrationScreenViewModel(NavigationCrumb breadcrumbBar)
    {
        ArgumentNullException.ThrowIfNull(breadcrumbBar);
        _navigationCrumb = breadcrumbBar;
        _navigationCrumb.AddPages(CalibrationOrder.Select(x => x.GetEnumName()));

        this._calibrationEventMessage = Resources.CAL_CLICK_START_TO_BEGIN;
    }

    public CalibrationSteps CurrentStep
    {
        get => _currentStep;
        // Marks the step being left complete before storing the new one, then activates the new
        // page. This runs even when the value is unchanged, so re-entering a step marks it
        // complete and active at once.
        set
        {
            _navigationCrumb.MarkComplete(_currentStep.GetEnumName());
            SetProperty(ref _currentStep, value);
            _navigationCrumb.SetActive(value.GetEnumName());
        }
    }

    public string CalibrationEventMessage
    {
        get => _calibrationEventMessage;
        set => SetProperty(ref _calibrationEventMessage, value);
    }

    public string StepDescription
    {
        get => _stepDescription;
        set => SetProperty(ref _stepDescription, value);
    }

    public string CalibrationPassFail
    {
        get => _calibrationPassFail;
        set => SetProperty(ref _calibrationPassFail, value);
    }

    public string CalibrationSummary
    {
        get => _calibrationSummary;
        set => SetProperty(ref _calibrationSummary, value);
    }

    public string CalibrationIni
    {
        get => _calibrationIni;
        set => SetProperty(ref _calibrationIni, value);
    }

    public bool CalibrationFailed
    {
        get => _calibrationFailed;
        set => SetProperty(ref _calibrationFailed, value);
    }

    public string CalDiagnostics
    {
        get => _calDiagnostics;
        set => SetProperty(ref _calDiagnostics, value);
    }

    public void Restart()
    {
        // The state goes first, as setting the step marks the step left complete; the loop then
        // unmarks every step.
        var state = CalibrationState.Default;
        SetState(state);

        foreach (var step in CalibrationOrder)
        {
            _navigationCrumb.UnMarkComplete(step.GetEnumName());
        }

        _navigationCrumb.SetActive(CalibrationOrder.First().GetEnumName());
        CalibrationSummary = string.Empty;
    }

    /// <summary>
    /// Resets the output text, finds the selected acceptor and runs calibration. Device events
    /// update the screen through SetStatusMessage while AutoCalibrateAsync is pending. The early
    /// return for a missing or incompatible device is outside the try, so the finally block does
    /// not run on that path.
    /// </summary>
    public async Task BeginCalibrationAsync()
    {
        Log.Debug("calibration started");
        CalibrationSummary = string.Empty;
        CalDiagnostics = string.Empty;

        if (ConnectionManager.Instance.SelectedDevice?.GetDevice() is not PlatinumAcceptor acceptor)
        {
            Log.Error($"no compatible devices detected, aborting calibration");
            return;
        }

        try
        {
            var cashboxSize = "";
            var ret = await acceptor.AutoCalibrateAsync(DefaultCalibrationConfig, DefaultCalibrationTimeout,
                SetStatusMessage);

            //temporarily use main view to get cashbox size
            if (ret == ReturnCode.Ok)
            {
                // Shows the modal size prompt on the UI thread only after a successful run, and
                // stores the clicked button text for the capacity write below.
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    var dialog = new OverlayPrompt(["150", "500"],
                        "Select Cashbox Size")
                    {
                        Owner = Application.Current.MainWindow
                    };

                    dialog.ShowDialog();

                    cashboxSize = dialog.SelectedButton;
                });
            }

            //safety check as I didn't include a pass fail return code from calibration
            if (ret == ReturnCode.Ok)
            {
                // Pre-decrement gives at most five attempts. On repeated failure retry goes 4, 3,
                // 2, 1, then 0, which ends the loop after the fifth call with ret still not Ok.
                var retry = 5;
                do
                {
                    ret = await CollectCalibrationResults(acceptor);
                } while (ret != ReturnCode.Ok && --retry > 0);
            }

            //has cashbox size been selected, write value to interface
            if (ret == ReturnCode.Ok && int.TryParse(cashboxSize, out var cbSize))
            {
                // Reads the whole configuration and writes it back, so only CashboxCapacity
                // changes.
                var config = await acceptor.ReadConfigurationAsync();
                config.Stacking.CashboxCapacity = (ushort)cbSize;
                await acceptor.WriteConfigurationAsync(config);
            }

            Log.Info("calibration completed with result: {Result}", ret);
        }
        catch (Exception e)
        {
            Log.Error(e, "calibration failed: {Message}", e.Message);
        }
        finally
        {
            // Clears the busy flag after success, a failed return code or an exception.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Reads the calibration result and the last profile as the paper profile, then asks the device
    /// to collect a paperless profile within three seconds. The profile is read a second time only
    /// if that collection returns Ok; otherwise it stays null, ProcessResults reports failure and
    /// the caller's retry loop tries again.
    /// </summary>
    private async Task<ReturnCode> CollectCalibrationResults(PlatinumAcceptor acceptor)
    {
        var calResult = await acceptor.ReadCalibrationResultAsync();
        var paperProfile = await acceptor.ReadLastCalProfileAsync();
        CalProfile? paperlessProfile = null;

        //collect paperless profile if validation was done
        var status = await acceptor.CollectCalibrationProfileAsync(CalProfileType.Paperless,
            TimeSpan.FromSeconds(3));
        if (status == ReturnCode.Ok)
        {
            paperlessProfile = await acceptor.ReadLastCalProfileAsync();
        }

        // Applies the state on every attempt, so a failed attempt's message is shown until a later
        // retry replaces it.
        var (ret, state) = await ProcessResults(calResult, paperProfile, paperlessProfile);
        SetState(state);
        return ret;
    }

    /// <summary>
    /// Checks the inputs in order and stops at the first null with Failure and a Summary-step
    /// message. Otherwise it builds the report and returns Ok. Ok here means the results were read
    /// and analysed, not that calibration passed; the pass or fail verdict travels in the returned
    /// state.
    /// </summary>
    private async Task<(ReturnCode, CalibrationState)> ProcessResults(CalibrationResult? calResult,
        CalProfile? paperProfile,
        CalProfile? paperlessProfile)
    {
        if (calResult is null)
        {
            return (ReturnCode.Failure,
                new CalibrationState(CalibrationSteps.Summary,
                    Resources.CAL_FAILED_TO_READ_CAL_RESULTS, string.Empty));
        }

        if (paperProfile is null)
        {
            return (ReturnCode.Failure,
                new CalibrationState(CalibrationSteps.Summary,
                    Resources.CAL_FAILED_TO_READ_PAPER_PROFILE, string.Empty));
        }

        if (paperlessProfile is null)
        {
            return (ReturnCode.Failure,
                new CalibrationState(CalibrationSteps.Summary,
                    Resources.CAL_FAILED_TO_READ_PAPERLESS_PROFILE, string.Empty));
        }

        // Collects failing analysis groups and then profile errors into one text. A header is
        // written whenever the group differs from the previous failing one. Groups A, A, B give
        // header A, both A error lists, then header B; a group that reappears later gets its
        // header again.
        var sb = new StringBuilder(1024);
        var old = string.Empty;
        foreach (var result in calResult.RunAnalysis().Where(r => !r.IsPassing))
        {
            if (old != GetLabel(result.Group))
            {
                old = GetLabel(result.Group);
                sb.AppendLine($"Analysis results for {old}");
            }

            foreach (var error in result.Errors)
            {
                sb.AppendLine(error.ToString());
            }
        }

        var calProfileErrors = new CalProfileCheck(paperProfile).Evaluate();
        foreach (var error in calProfileErrors.Errors)
        {
            sb.AppendLine(error.ToString());
        }


        var paperlessProfileErrors = new CalProfileCheck(paperlessProfile).Evaluate();
        foreach (var error in paperlessProfileErrors.Errors)
        {
            sb.AppendLine(error.ToString());
        }

        // An empty builder means no failing analysis group and no errors in either profile. Only
        // then is the result forced to okay; otherwise the flag keeps the value read from the
        // device.
        if (sb.Length == 0)
        {
            // Set IsCalibrationOkay since analysis found no issues
            calResult.Global.IsCalibrationOkay = true;
            sb.AppendLine("Analysis found no issues");
        }

        // The diagnostics text comes from analysing the result against steps loaded from a file or
        // from the embedded resource.
        CalDiagnostics = calResult.AnalyzeDiagnostics(LoadDiagnostics());

        // Upload is skipped silently without G2 access or when the telemetry service is not
        // available; a failed upload is logged and does not fail the results.
        await TryUploadTelemetryResultsAsync(calResult);

        // The verdict, report, raw INI text and failure flag all come from the same
        // IsCalibrationOkay value, so the PASS/FAIL text and CalibrationFailed always agree.
        return (ReturnCode.Ok,
            new CalibrationState(CalibrationSteps.Summary,
                Resources.CAL_CALIBRATION_COMPLETED,
                string.Empty,
                calResult.Global.IsCalibrationOkay ? "PASS" : "FAIL",
                sb.ToString(),
                calResult.RawIni ?? string.Empty,
                !calResult.Global.IsCalibrationOkay));
    }

    /// <summary>
    /// Gives display names for the known groups; any other group falls back to its enum name.
    /// </summary>
    private string GetLabel(NumericCheck.CalGroup key)
    {
        return key switch
        {
            NumericCheck.CalGroup.CalProfile => "Callibration Profile",
            NumericCheck.CalGroup.StartSensor0 => "Start Sensor 0",
            NumericCheck.CalGroup.StartSensor1 => "Start Sensor 1",
            NumericCheck.CalGroup.MotorFwdWithCash => "Motor Forward With Cashbox",
            NumericCheck.CalGroup.MotorRevWithCash => "Motor Reverse With Cashbox",
            NumericCheck.CalGroup.MotorFwdWithoutCash =>
                "Motor Forward Without Cashbox",
            NumericCheck.CalGroup.MotorRevWithoutCash =>
                "Motor Reverse Without Cashbox",
            _ => key.ToString()
        };
    }

    /// <summary>
    /// Only the event id is used; the publisher is ignored.
    /// </summary>
    private void SetStatusMessage(ZenvoVo.Platinum.Pubsub.Publishers publisher, ZenvoVo.Platinum.Pubsub.BaseEvent @event)
    {
        if (CalibrationStateMap.TryGetValue(@event.EventId, out var state))
        {
            Log.Debug("transitioning to calibration state: {State}", state);
            SetState(state);
        }
    }

    //runs action on gui thread but ensure updates are atomic by passing an inmutable state representation
    private void SetState(CalibrationState state)
    {
        // Step, pass/fail, summary, INI, failure flag and busy flag are always overwritten, so a
        // state built with the defaults resets them to empty or false. The two messages are
        // skipped only when null.
        DoOnUiThread(() =>
        {
            CurrentStep = state.Step;
            if (state.EventMessage is not null)
            {
                CalibrationEventMessage = state.EventMessage;
            }

            if (state.DescriptionMessage is not null)
            {
                StepDescription = state.DescriptionMessage;
            }

            CalibrationPassFail = state.CalibrationPassFail;
            CalibrationSummary = state.CalibrationSummary;
            CalibrationIni = state.CalibrationIni;
            CalibrationFailed = state.CalibrationFailed;
            IsBusy = state.IsBusy;
        });
    }

    /// <summary>
    /// Upload runs only when the access level includes the G2 flag and a newly created proxy
    /// reports itself available. Exceptions from the upload are logged here instead of reaching
    /// ProcessResults.
    /// </summary>
    private async Task TryUploadTelemetryResultsAsync(CalibrationResult calResult)
    {
        //authorize admin tools needed
        var authorizationResult = await Authorizer.GetAccessLevel(true);
        if (!authorizationResult.HasFlag(ToolsModes.G2))
        {
            return;
        }

        var telemetryClient = new TelemetryProxy();
        if (!telemetryClient.IsAvailable)
        {
            return;
        }

        try
        {
            await telemetryClient.UploadAsync(calResult);
        }
        catch (Exception e)
        {
            Log.Error(e, "telemetry upload failed: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Immutable snapshot of everything the screen shows, applied as a whole by SetState. The
    /// optional members default to empty text and false, so short constructions describe a step and
    /// its messages only.
    /// </summary>
    private record CalibrationState(
        PlatinumTools.Models.CalibrationSteps Step,
        string EventMessage,
        string DescriptionMessage,
        string CalibrationPassFail = "",
        string CalibrationSummary = "",
        string CalibrationIni = "",
        bool CalibrationFailed = false,
        bool IsBusy = false)
    {
        /// <summary>
        /// Start step with the opening prompt, used by Restart to return the screen to its first
        /// page.
        /// </summary>
        public static CalibrationState Default =>
            new(CalibrationSteps.Start, Resources.CAL_CLICK_START_TO_BEGIN, string.Empty);
    }

    /// <summary>
    /// A JSON file at the fixed path takes precedence; without it the embedded Diagnostics.json
    /// resource is read instead. Both sources are deserialized into the same step array.
    /// </summary>
    private BaseStep[] LoadDiagnostics()
    {
        const string path = @"R:\Platinum\CalDiagnostics\Diagnostic.json";

        //load diagnostics data from external file if one exists, else load from resources
        if (File.Exists(path))
        {
            var content = File.ReadAllText(path);
            return System.Text.Json.JsonSerializer.Deserialize<BaseStep[]>(content);
        }

        using var stream = typeof(CalibrationScreenViewModel)
            .Assembly.GetManifestResourceStream("PlatinumTools.Resources.Diagnostics.json");
        using var reader = new StreamReader(stream);
        var jsonContent = reader.ReadToEnd();
        return System.Text.Json.JsonSerializer.Deserialize<BaseStep[]>(jsonContent);
    }
}
