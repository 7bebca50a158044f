namespace StructureEnums
{
    /// <summary>
    /// How the geometry of a light emitting surface is taken (Information.NumericContent).
    /// </summary>
    public enum OverrideModelGeometryEnum
    {
        Default = 0,
        Manual = 1,
        UseModelGeometry = 2,
        OverrideModelGeometry = 3
    }
}
