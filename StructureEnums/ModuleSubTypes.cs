namespace StructureEnums
{
    /// <summary>
    /// Sub types of module nodes.
    /// </summary>
    public enum ModuleSubTypes
    {
        ModuleLuxeonBin = 1,
        ModuleMultiple = 2
    }
}
