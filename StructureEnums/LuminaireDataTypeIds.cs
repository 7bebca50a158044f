namespace StructureEnums
{
    /// <summary>
    /// IDs of luminaire data types.
    /// </summary>
    public enum LuminaireDataTypeIds
    {
        LTable = 1,
        LOptions = 2
    }
}
