namespace StructureEnums
{
    /// <summary>
    /// IDs of fixed super nodes.
    /// </summary>
    public enum SuperNodes
    {
        VeilingScriteria = 2
    }
}
