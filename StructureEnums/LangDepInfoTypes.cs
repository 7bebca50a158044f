namespace StructureEnums
{
    /// <summary>
    /// Language dependent information types, older names of LanguageDependentInfoTypes.
    /// </summary>
    public enum LangDepInfoTypes
    {
        LUMsearchApplicationID = InfoTypes.Name
    }
}
