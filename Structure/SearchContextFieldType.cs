namespace Structure
{
    /// <summary>
    /// Node sub types of files which the search context reads by their internal name.
    /// </summary>
    public enum SearchContextFieldType
    {
        /// <summary>
        /// This is compared as a node sub type, so the number must match the stored data.
        /// </summary>
        LampFileIdFromInternalName = 28
    }
}
