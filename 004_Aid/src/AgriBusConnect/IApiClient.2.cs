namespace Aid.AgriBusConnect
{
    /// <summary>
    /// Groups both clients so that callers depend on one entry point.
    /// </summary>
    public interface IApiClient
    {
        IGeoItemClient GeoItemClient { get; }
        IAgriBusManagerClient ManagerClient { get; }
    }
}
