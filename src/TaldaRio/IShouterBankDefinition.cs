namespace TaldaRio
{
    /// <summary>
    /// Marks a class that lists the keys of a sound bank (see ShouterBankDefinition).
    /// </summary>
    public interface IShouterBankDefinition
    {
    }
}
