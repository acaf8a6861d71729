/*
 * Cashbox sizes whose member values equal the capacity, with zero meaning unknown.
 */
namespace PlatinumTools.Core;

public enum CashboxCapacities
{
    CUnknown = 0,
    C150 = 150,
    C500 = 500
}
