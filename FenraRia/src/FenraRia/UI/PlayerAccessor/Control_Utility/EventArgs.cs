/*
 * Delegate types for the player-access controls' events, each taking the sender and its own typed
 * argument object. AccessModeSelector raises ModeChangedEvent through ModeChangedEventHandler, so
 * handlers read the chosen AccessMode from ModeChangedEventArgs.Mode without casting.
 */
namespace FenraRia.UI.PlayerAccessor.Control_Utility
{
    #region ModeChangedEventHandler
    public delegate void ModeChangedEventHandler(object sender, ModeChangedEventArgs e);
    #endregion

    #region FirmwareChangedEventHandler
    public delegate void FirmwareChangedEventHandler(object sender, FirmwareChangedEventArgs e);
    #endregion

    #region ModelPreviewChangedEventHandler
    public delegate void ModelPreviewChangedEventHandler(object sender, ModelPreviewChangedEventArgs e);
    #endregion

    #region NetworkActionEventHandler
    public delegate void NetworkActionEventHandler(object sender, NetworkActionEventArgs e);
    #endregion

    #region LocalActionEventHandler
    public delegate void LocalActionEventHandler(object sender, LocalActionEventArgs e);
    #endregion
}
