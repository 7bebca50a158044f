namespace StructureEnums
{
    /// <summary>
    /// Sub types of file nodes.
    /// </summary>
    public enum CommonFileNodeSubtype
    {
        PHOTOMETRY = 3,
        DIALUX_PICTURE = 2
    }
}
