namespace StructureEnums
{
    /// <summary>
    /// Value of the DialDefined column for fixed information.
    /// </summary>
    public enum LanguageDefinition
    {
        DialDefined = 1
    }
}
