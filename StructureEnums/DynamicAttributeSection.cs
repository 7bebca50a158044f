namespace StructureEnums
{
    /// <summary>
    /// Sections of dynamic attributes (DynamicAttribute SectionId).
    /// </summary>
    public enum DynamicAttributeSection
    {

    }
}
