namespace StructureEnums
{
    /// <summary>
    /// IDs of the fixed top nodes.
    /// </summary>
    public static class TopNode
    {
        public const int Pool = 4;
        public const int Assigned = 5;
        public const int ManufacturerInformation = 6;
        public const int TranslatableObject = 8;
    }
}
