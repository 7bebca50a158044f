namespace SearchTableWorksEnums
{
    /// <summary>
    /// Kind of search table: the article (luminaire) search table or the lamp search table.
    /// Names of older versions stand as aliases.
    /// </summary>
    public enum SearchTableType
    {
        Default = 0,
        SearchTable = Default,
        Standard = Default,
        Conventional = Default,
        Articles = Default,
        TYP1 = Default,
        LampSearchTable = 1,
        Lamp = LampSearchTable,
        Luminaries = LampSearchTable,
        SearchTableWork = LampSearchTable
    }
}
