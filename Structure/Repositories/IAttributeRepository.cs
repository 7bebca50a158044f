namespace Structure.Repositories
{
    /// <summary>
    /// Repository of the dynamic attributes.
    /// </summary>
    internal interface IAttributeRepository
    {
    }
}
