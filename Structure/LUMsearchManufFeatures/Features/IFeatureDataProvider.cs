namespace Structure.LUMsearchManufFeatures.Features
{
    /// <summary>
    /// Common base of all LUMsearch manufacturer feature data providers.
    /// </summary>
    public interface IFeatureDataProvider
    {
    }
}
