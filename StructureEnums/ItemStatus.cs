namespace StructureEnums
{
    /// <summary>
    /// Content of the status information of an item.
    /// </summary>
    public enum ItemStatus
    {
        Deleted = 0
    }
}
