namespace ZenvoVo.Core;

/// <summary>
/// Result of an operation. The success spellings are all 0 and the failure spellings are all the
/// generic failure <c>~Success</c>; the other codes say what went wrong.
/// </summary>
public enum ReturnCode
{
    Success = 0,
    SUCCESS = Success,
    Ok = Success,
    OK = Success,

    Error = ~Success,
    ERR = Error,
    Failed = Error,
    Failure = Error,
    GENERAL_FAILURE = Error,
    ERROR_UNKNOWN = Error,
    ErrorUnknown = Error,

    Timeout = 1,
    TransientError,
    ITLQUpdateInProgress,
    Unreliable,
    NotSupported,
    NotAllowedInCountry,
    UsbGeneralError,
    USB_COMMS_FAILURE = UsbGeneralError,
    ExceptionRaised,
    EnvironmentError,
    ApiFailure,
    BadHex,
    ERR_NOT_OPEN,
    Busy,
    NoDevice
}

/// <summary>
/// Message code a device puts in bytes 2-3 of its reply header. Code 0 is none of these: it is the
/// code of the replies the library makes up itself for a missing reply (timeout) or a failed
/// write, whose meaning then comes from their ack byte alone.
/// </summary>
public enum MessageCodes : ushort
{
    Ack = 0x01,
    Fault,
    InvalidParameter,
    ResponseOverflow,
    UnexpectedCommand,
    ProgrammingFault,
    InvalidModule,
    InvalidClientState,
    FlashInUse,
    Timeout,
    BootloaderFault,
    Nop,
    FlashEraseFailure,
    FlashProgramFailure,
    BadChecksum,
    FeatureNotAvailable,
    Migrating,
    MemoryOverflow,
    InvalidConfigSize,
    UpdateNotAllowedInCountry,
    CriticalSizeMismatch
}
