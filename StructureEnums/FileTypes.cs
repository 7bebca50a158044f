namespace StructureEnums
{
    /// <summary>
    /// Sub types of file nodes.
    /// </summary>
    public enum FileTypes
    {
        Picture = CommonFileNodeSubtype.DIALUX_PICTURE,
        PictureAccessoryComponent = 3
    }
}
