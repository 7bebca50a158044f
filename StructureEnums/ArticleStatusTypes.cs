namespace StructureEnums
{
    /// <summary>
    /// Status flags of an article (_ArticleStatus.ArticleStatusID).
    /// </summary>
    [System.Flags]
    public enum ArticleStatusTypes
    {
        ArticleDeleted = 1
    }
}
