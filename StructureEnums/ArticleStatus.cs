namespace StructureEnums
{
    /// <summary>
    /// Status flags of an article (_ArticleStatus.ArticleStatusID).
    /// </summary>
    [System.Flags]
    public enum ArticleStatus
    {
        Example = 2,
        InromaIntegrationOnly = 4,
        ReplacedRevision = 8
    }
}
