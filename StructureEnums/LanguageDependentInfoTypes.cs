namespace StructureEnums
{
    /// <summary>
    /// Language dependent information types (table LanguageDependentInfoType, LanguageDependentInfo.LanguageDependentInfoTypeID).
    /// </summary>
    public enum LanguageDependentInfoTypes
    {
        ArticleName = 0,
        Number = 1,
        Description = 3,
        Adress = 4,
        AdvertisementText = 5,
        ArticleSheetPrintOutOptions = 6,
        ArticleWebPublication = 7,
        ArticleWebPublicationOptions = 8,
        CountryName = 9,
        DesignGroupName = 10,
        DatabaseVersion = 11,
        DynamicAttributes = 22,
        EmailAdress = 23,
        LAMP_COLOR = 24,
        LabelDispName = 25,
        LdiRegionName = 37,
        ProjectLampReport = 38,
        ReleaseNote = 39,
        URL = 40,
        FilterDescription = Description,
        FilterName = ArticleName,
        FilterNumber = Number,
        LAMP_DESCRIPTION = Description,
        LAMP_NAME = ArticleName,
        LAMP_NUMBER = Number,
        LName = DesignGroupName,
        ObjectName = ArticleName,
        ldidescription = Description,
        ldiname = ArticleName,
        ldinumber = Number
    }
}
