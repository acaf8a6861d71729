/*
 * A string setting that carries a MaxLength, which defaults to 0 if it is not initialized.
 */
namespace PlatinumTools.Models.Configuration;

public class StringConfigurable : Configurable<string>
{
    public int MaxLength { get; init; }
}
