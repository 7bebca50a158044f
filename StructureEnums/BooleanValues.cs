namespace StructureEnums
{
    /// <summary>
    /// Boolean values as stored in the database.
    /// </summary>
    public enum BooleanValues
    {
        True = 1
    }
}
