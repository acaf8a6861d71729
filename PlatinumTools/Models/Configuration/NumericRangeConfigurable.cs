/*
 * An integer setting that carries Minimum and Maximum bounds, fixed at initialization.
 */
namespace PlatinumTools.Models.Configuration;

public class NumericRangeConfigurable : Configurable<int>
{
    public int Minimum { get; init; }
    public int Maximum { get; init; }
}
