namespace StructureEnums
{
    /// <summary>
    /// Sub types of equipment nodes.
    /// </summary>
    public enum EquipmentSubType
    {
        DEF_LAMP = NodeSubTypes.Lamp,
        DEF_LEO = NodeSubTypes.Equipment,
        DEF_LEO_PHOTO = NodeSubTypes.PhotometricGeometry
    }
}
