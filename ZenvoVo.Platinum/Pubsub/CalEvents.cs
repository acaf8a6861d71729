namespace ZenvoVo.Platinum.Pubsub;

/// <summary>
/// The calibration event ids of <see cref="Cal"/> under the names the calibration flows use.
/// </summary>
public enum CalEvents : ushort
{
    CALIBRATION_START = Cal.CalibrationStarted,
    REMOVE_CASHBOX = Cal.AwaitingCashboxRemoval,
    INSTALL_CASHBOX = Cal.AwaitingCashboxInstall,
    INSERT_PAPER = Cal.AwaitingCalPaperInsertion,
    PAPER_INSERT = INSERT_PAPER,
    INSERTED_PAPER = Cal.CalPaperInserted,
    REMOVED_PAPER = Cal.CalPaperRemoved,
    REMOVED_CASHBOX = Cal.CashboxRemovalDetected,
    INSTALLED_CASHBOX = Cal.CashboxInstallDetected,
    CALIBRATION_COMPLETED = Cal.CalibrationCompleted,
    CALIBRATION_WRITE_COMPLETED = Cal.CalibrationSaveCompleted,
    REMOVE_PAPER = Cal.AwaitingCalPaperRemoval,
    PAPER_REMOVE = REMOVE_PAPER,
    WRITE_READY = Cal.CalProfileDataReady,
    SAVE_READY = 0x110D,
    SAVE_START = 0x110E
}
