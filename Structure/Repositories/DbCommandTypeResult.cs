namespace Structure.Repositories
{
    /// <summary>
    /// What a save command did to the database.
    /// </summary>
    public enum DbCommandTypeResult
    {
        /// <summary>
        /// The command inserted a new row.
        /// </summary>
        Added,
        /// <summary>
        /// The command changed an existing row.
        /// </summary>
        Updated
    }
}
