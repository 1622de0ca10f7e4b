namespace Aid.AgriBusNavi;

/// <summary>The ORDER BY clause a store uses when it fetches all items of the marked kind.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class FetchOrderAttribute : Attribute
{
    public string OrderBySql { get; }

    public FetchOrderAttribute(string orderBySql)
    {
        OrderBySql = orderBySql;
    }
}
