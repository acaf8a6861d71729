/*
 * Reports whether telemetry is available and finds the path of its auth library.
 */
namespace PlatinumTools.Core.Telemetry;

internal interface ITelemetryLocator
{
    bool IsAvailable();
    string LocateAuthLibrary();
}
