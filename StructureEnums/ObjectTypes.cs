namespace StructureEnums
{
    /// <summary>
    /// Node types of objects.
    /// </summary>
    public enum ObjectTypes
    {
        Accessory = 28
    }
}
