/*
 * Immutable telemetry records: count with minimum, maximum and average; acceptance and reject
 * counts; lifetime valid and rejected totals.
 */
namespace ZenvoVo.Platinum.Protocol
{
    public record TelemetryStats(uint Count, uint Minimum, uint Maximum, uint Average);

    public record TelemetryAcceptanceData(uint TotalValid, uint CounterfeitRejectCount, uint TotalRejectCount);

    public record TelemetryLifetimeAcceptanceData(uint TotalValid, uint TotalRejected);
}
