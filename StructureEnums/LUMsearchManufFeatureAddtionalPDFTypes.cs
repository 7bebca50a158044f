namespace StructureEnums
{
    /// <summary>
    /// Kinds of additional PDF files (N of the file internal name LUMsearchPDF{N}).
    /// </summary>
    public enum LUMsearchManufFeatureAddtionalPDFTypes
    {
        CataloguePage = 0,
        DataSheet = 1,
        MountingInstruction = 2,
        MaintenanceInstruction = 3,
        SecurityAnnotation = 4
    }
}
