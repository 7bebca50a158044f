namespace StructureEnums
{
    /// <summary>
    /// Language IDs.
    /// </summary>
    public enum Languages
    {
        LangID_Unknown = 0
    }
}
