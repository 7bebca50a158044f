namespace StructureEnums
{
    /// <summary>
    /// Sub types of file nodes.
    /// </summary>
    public enum CommonFileNodeSubtype
    {
        PHOTOMETRY = 1,
        DIALUX_PICTURE = 2
    }
}
