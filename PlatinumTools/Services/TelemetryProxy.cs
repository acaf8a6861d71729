using ZenvoVo.Platinum.Protocol;

namespace PlatinumTools.Services;

/// <summary>
/// Stand-in for the vendor's calibration telemetry service. The tool is given no address for that
/// service, so it is never available and nothing is uploaded.
/// </summary>
public class TelemetryProxy
{
    public bool IsAvailable => false;

    public Task UploadAsync(CalibrationResult result)
    {
        throw new InvalidOperationException("No telemetry service is configured to upload calibration results to.");
    }
}
