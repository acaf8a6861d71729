namespace ZenvoVo.Platinum.Protocol;

/// <summary>
/// Summary of one CalProfile, built by CreateStat. Minimum and maximum fields are -1 when a channel
/// has no rows.
/// </summary>
public class CalProfileStat
{
    /// <summary>
    /// Gets or sets local time of capture file statistics of calibration profiles.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// Gets or sets type of calibration profiles which can be paperless, paper or golden.
    /// </summary>
    public string ProfileType { get; set; } = string.Empty;

    /// <summary>
    /// Is calibration profile passed monotonic increment test.
    /// </summary>
    public bool IsMonotonicInc { get; set; }

    /// <summary>
    /// Gets or sets the minimum value of collected UV sample data.
    /// </summary>
    public int UvMinimum { get; set; }

    /// <summary>
    /// Gets or sets the maximum value of collected UV sample data.
    /// </summary>
    public int UvMaximum { get; set; }

    /// <summary>
    /// Gets or sets the minimum value of collected Red sample data.
    /// </summary>
    public int RedMinimum { get; set; }

    /// <summary>
    /// Gets or sets the maximum value of collected Red sample data.
    /// </summary>
    public int RedMaximum { get; set; }

    /// <summary>
    /// Gets or sets the minimum value of collected IR sample data.
    /// </summary>
    public int IrMinimum { get; set; }

    /// <summary>
    /// Gets or sets the maximum value of collected IR sample data.
    /// </summary>
    public int IrMaximum { get; set; }

    /// <summary>
    /// Constructor of CalProfileStat.
    /// </summary>
    public CalProfileStat()
    {
        // Stamped in local time, not UTC, when the object is created rather than when the values
        // are filled in.
        Timestamp = DateTime.Now;
    }
}
