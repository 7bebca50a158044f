namespace StructureEnums
{
    /// <summary>
    /// Sub types of file nodes of groups.
    /// </summary>
    public enum DialFileTypes
    {
        GroupPicture = 6
    }
}
