namespace StructureEnums
{
    /// <summary>
    /// Language dependent information types, older names of LanguageDependentInfoTypes.
    /// </summary>
    public enum LanguageDependendInformationTypes
    {
        Content = LanguageDependentInfoTypes.Description,
        Name = LanguageDependentInfoTypes.ArticleName,
        Number = LanguageDependentInfoTypes.Number
    }
}
