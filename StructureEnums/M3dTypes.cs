namespace StructureEnums
{
    /// <summary>
    /// Sub types of file nodes holding models and filter pictures.
    /// </summary>
    public enum M3dTypes
    {
        Geometry = 4,
        PictureFilter = 5
    }
}
