/*
 * Rail size options; member values are ordinal codes, and zero means unknown.
 */
namespace PlatinumTools.Core;

public enum RailSizes
{
    BUnknown = 0,
    B68 = 1,
    B72 = 2,
    B78 = 3
}
