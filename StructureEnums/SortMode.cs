namespace StructureEnums
{
    /// <summary>
    /// Sort modes of sub nodes.
    /// </summary>
    public enum SortMode
    {
        SortNoFirst,
        ByName,
        BySortNoAndThenByName,
        NameOnly
    }
}
