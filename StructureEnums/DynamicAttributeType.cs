namespace StructureEnums
{
    /// <summary>
    /// Types of dynamic attributes (DynamicAttribute TypeId).
    /// </summary>
    public enum DynamicAttributeType
    {

    }
}
