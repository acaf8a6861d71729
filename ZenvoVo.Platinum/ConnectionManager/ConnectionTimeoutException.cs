namespace ZenvoVo.Platinum.ConnectionManager;

/// <summary>
///     A timeout occurred while searching for a device
/// </summary>
public class ConnectionTimeoutException : Exception
{
    /// <summary>
    ///     Default constructor
    /// </summary>
    public ConnectionTimeoutException()
    {
    }
}
