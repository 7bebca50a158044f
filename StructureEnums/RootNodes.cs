namespace StructureEnums
{
    /// <summary>
    /// IDs of fixed root nodes.
    /// </summary>
    public enum RootNodes
    {
        LUMsearchApplications = 9
    }
}
