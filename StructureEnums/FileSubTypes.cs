namespace StructureEnums
{
    /// <summary>
    /// Sub types of file nodes.
    /// </summary>
    public enum FileSubTypes
    {
        PhotometricFile = CommonFileNodeSubtype.PHOTOMETRY
    }
}
