namespace StructureEnums
{
    /// <summary>
    /// Node types, older names of NodeTypes.
    /// </summary>
    public enum NodeType
    {
        EQUIPMENT = NodeTypes.Geometry,
        FILE = NodeTypes.File,
        MOUNTING_TYPE = NodeTypes.Mounting,
        OPT_COMBI = NodeTypes.GeometryCombiOpt,
        OPT_EQU = NodeTypes.GeometryOpt
    }
}
