namespace StructureEnums
{
    /// <summary>
    /// Information types of DIALux value tables.
    /// </summary>
    public enum DialuxValueTable
    {
        MountingInformationTypes = 40
    }
}
