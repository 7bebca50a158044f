namespace StructureEnums
{
    /// <summary>
    /// 2D shapes of light emitting surfaces (2 is round).
    /// </summary>
    public enum LightSurfaceShape2D
    {
        Rectangular = 1
    }
}
