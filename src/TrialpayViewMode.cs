/// <summary>
/// Viewing mode of the TrialPay webview
/// </summary>
public enum TrialpayViewMode
{
    /// <summary>
    /// Numbering starts at 1, so the default value 0 matches no mode.
    /// </summary>
    Fullscreen = 1,
	Popup = 2
}
