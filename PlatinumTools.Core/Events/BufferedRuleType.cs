/*
 * Chooses whether a debounced event keeps its first data or its latest data.
 */
namespace PlatinumTools.Core.Events;

public enum BufferedRuleType
{
    KeepFirst,
    KeepLast
}
