namespace SearchTableWorks
{
    /// <summary>
    /// Result of a query on the search table. Names standing for the same outcome share one value.
    /// </summary>
    public enum QueryResult
    {
        /// <summary>
        /// Undefined stays apart from all outcome codes, so an unset result cannot be read as a
        /// failure code.
        /// </summary>
        Undefined = -100,
        Succeeded = 0,
        Ok = Succeeded,
        RowsAffected = Succeeded,
        NothingChanged = 1,
        Empty = 2,
        Failed = -1,
        Failure = Failed,
        ExceptionThrown = -2,
        IOEx = -3,
        OpenDBConnectionFailed = -4
    }
}
