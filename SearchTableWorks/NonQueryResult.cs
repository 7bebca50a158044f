namespace SearchTableWorks
{
    /// <summary>
    /// Result of a command that changes the search table. Names standing for the same outcome share one value.
    /// </summary>
    public enum NonQueryResult
    {
        /// <summary>
        /// Names in one group share a value. A switch can therefore hold only one name per group,
        /// and ToString returns a single name for the whole group.
        /// </summary>
        Succeeded = 0,
        Zero = Succeeded,
        Ok = Succeeded,
        QueryExecutedSuccessfull = Succeeded,
        NothingChanged = 1,
        Exists = 2,
        Failed = -1,
        MsgError = Failed,
        Aborted = -2,
        Exception = Aborted,
        NotOk = -3,
        Error = -4,
        ErrQueryFailed = Error,
        NotExecuted = -5,
        ErrGeneral = NotExecuted,
        NonCriticalError = -6,
        ErrorHasToCancelAllEntries = NonCriticalError,
        OpenDBConnectionFailed = -7
    }
}
