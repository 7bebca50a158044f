namespace SearchTableWorksEnums
{
    /// <summary>
    /// Kind of value a search table column holds.
    /// </summary>
    public enum CategoryType
    {
        Text,
        Number,
        Numeric,
        Value,
        Id,
        NodeId,
        Photo
    }
}
