namespace StructureEnums
{
    /// <summary>
    /// Tables of the catalogue database; the number is the ID in table TableName (Link.ChildTableNameID), the name is the table name.
    /// </summary>
    public enum TableNames
    {
        Article = 0,
        LampMF = 3,
        GeometryHeightLightEmittingObject = 4,
        GeometryModification = 5,
        HierarchyNode = 7,
        Information = 8,
        LanguageDependentInfo = 9,
        LanguageDependentInfoLink = 10,
        MountingInformation = 11,
        LampData = 12,
        Geometry = 13,
        Node = 14,
        Photometric_Maintenance_Factors_1 = 15,
        PhotometryData = 16,
        Spectrum = 17,
        FileName = 26,
        LanguageDependentInformation = LanguageDependentInfo,
        LANGUAGEDEPENDENTINFO = LanguageDependentInfo,
        NODE = Node,
        File = Node,
        Hierarchy = Node,
        SPECTRUM = Spectrum
    }
}
