namespace StructureEnums
{
    /// <summary>
    /// Value of the DialDefined column for fixed information.
    /// </summary>
    public enum InfoDefinedTypes
    {
        Constant = 1
    }
}
