namespace StructureEnums
{
    /// <summary>
    /// Node types of structure elements.
    /// </summary>
    public enum StructElement
    {
        Mounting = NodeTypes.Mounting,
        MountingOptional = NodeTypes.MountingOptional
    }
}
