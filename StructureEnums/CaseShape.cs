namespace StructureEnums
{
    /// <summary>
    /// 3D shapes of luminaire cases.
    /// </summary>
    public enum CaseShape
    {
        Trapezoid = 1,
        Cylindrical = 2,
        HalfCylindric = 3,
        Cylcone = 4
    }
}
