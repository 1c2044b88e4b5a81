namespace TaldaRio
{
    /// <summary>
    /// The screen shapes the layouts are made for, as short side by long side.
    /// </summary>
    public enum ScreenAspectRatio
    {
        Ratio9X16,
        Ratio10X16,
        Ratio2X3,
        Ratio3X4,
    }
}
