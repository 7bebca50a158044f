namespace StructureEnums
{
    /// <summary>
    /// Events written to the database log.
    /// </summary>
    public enum LoggingEvent
    {
        OPENING,
        WARNING_OPENING,
        DatabaseChanged,
        HasAllArticleGuidsForUpdates,
        SetUpdateGuidNeverAttempted,
        SetUpdateGuidOK,
        SetUpdateGuidFailed,
        UpdateArticleUpdateGuidsSucceeded,
        UpdateArticleUpdateGuidsFailed
    }
}
