namespace StructureEnums
{
    /// <summary>
    /// Yes/no values as stored in the database.
    /// </summary>
    public enum Z_YesNoTypes
    {
        Yes = 1
    }
}
