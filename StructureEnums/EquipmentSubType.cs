namespace StructureEnums
{
    /// <summary>
    /// Sub types of equipment nodes.
    /// </summary>
    public enum EquipmentSubType
    {
        DEF_LAMP = NodeSubTypes.Lamp,
        DEF_LEO = NodeSubTypes.LightEmittingSurface,
        DEF_LEO_PHOTO = NodeSubTypes.PhotometricGeometry
    }
}
