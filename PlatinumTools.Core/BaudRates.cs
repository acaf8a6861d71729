/*
 * Serial speed options; member values are ordinal codes, not baud numbers.
 */
namespace PlatinumTools.Core;

public enum BaudRates
{
    BUnknown = 0,
    B4800 = 1,
    B9600 = 2
}
