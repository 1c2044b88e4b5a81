namespace TaldaRio
{
    /// <summary>
    /// How a notify picks among its target tags: All fires every tag, Random one at random,
    /// Sequence one after another on successive triggers.
    /// </summary>
    public enum ElectionType
    {
        All,
        Random,
        Sequence,
    }
}
