namespace ZenvoVo.Core;

/// <summary>
/// Raised by the device libraries, e.g. when a USB interface that is already open is opened again.
/// </summary>
public class PTIException(string message) : Exception(message);
