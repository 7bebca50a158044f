namespace StructureEnums
{
    /// <summary>
    /// File categories (File.FileCategory; 3 is a 3D model).
    /// </summary>
    public enum FileCategories
    {
        LDC_FILE = 0,
        PictureFile = 1,
        ULD = 2,
        PDF_FILE = 4,
        Image = 5,
        PRODUCT_IMAGE = 6
    }
}
