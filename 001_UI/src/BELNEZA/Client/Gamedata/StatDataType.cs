namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// The character stats. StatInfo reads StatData's fields named after a member plus "Base" or
    /// "Max", and stat ids in the data are parsed into these names, so a rename breaks both.
    /// </summary>
    public enum StatDataType
    {
        Initiative,
        Health,
        Strength,
        Defense,
        Evasion,
        Luck
    }
}
