namespace StructureEnums
{
    /// <summary>
    /// Kind of a photometric measurement.
    /// </summary>
    public enum PhotometryMeasurementType
    {
        Undefined = 0,
        Absolute = 1,
        Relative = 2
    }
}
