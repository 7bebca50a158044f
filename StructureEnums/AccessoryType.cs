namespace StructureEnums
{
    /// <summary>
    /// Types of accessories.
    /// </summary>
    public enum AccessoryType
    {
        Accessory = 0
    }
}
