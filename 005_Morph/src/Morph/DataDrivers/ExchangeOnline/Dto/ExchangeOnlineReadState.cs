namespace Morph.DataDrivers.ExchangeOnline.Dto;
public enum ExchangeOnlineReadState
{
    /// <summary>
    /// Any applies no read-state filter.
    /// </summary>
    Any,
    /// <summary>
    /// Read email
    /// </summary>
    Read,
    /// <summary>
    /// Unread email
    /// </summary>
    Unread
}
