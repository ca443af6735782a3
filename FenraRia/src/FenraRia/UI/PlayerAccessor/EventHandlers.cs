/*
 * Delegate type for events that carry a PlayerAccessorEventArgs.
 */
namespace FenraRia.UI.PlayerAccessor
{
    #region PlayerAccessorEventHandler
    public delegate void PlayerAccessorEventHandler(object sender, PlayerAccessorEventArgs e);
    #endregion
}
