/*
 * Maps a product to the web address of its manual or its product page. Each address is read from
 * the app's string resources through the application context. A product other than g2 or gminir,
 * such as none, gets an empty string.
 */
using Aid.AgriBusGTools;

namespace Aid.AgriBusConnect.Commons.Preferences
{
    /// <summary>
    /// Web addresses of each product's manual and product page, kept as app string resources.
    /// </summary>
    public static class Manual
    {
        public static string GetManualURL(AgriBusProduct product) => product switch
        {
            AgriBusProduct.g2 => Android.App.Application.Context.GetString(Resource.String.agribusgtools_url_manual_g2),
            AgriBusProduct.gminir => Android.App.Application.Context.GetString(Resource.String.agribusgtools_url_manual_gminir),
            _ => string.Empty,
        };
    }

    /// <summary>
    /// Mirrors Manual but for product pages. An empty result means no page is known for that
    /// product.
    /// </summary>
    public static class ProductDetails
    {
        public static string GetProductDetailsURL(AgriBusProduct product) => product switch
        {
            AgriBusProduct.g2 => Android.App.Application.Context.GetString(Resource.String.agribusgtools_url_product_g2),
            AgriBusProduct.gminir => Android.App.Application.Context.GetString(Resource.String.agribusgtools_url_product_gminir),
            _ => string.Empty,
        };
    }
}
