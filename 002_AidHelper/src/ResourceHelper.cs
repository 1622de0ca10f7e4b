/*
 * Looks up a string resource by ID through the application context.
 */
namespace Aid.Helper
{
    public static class ResourceHelper
    {
        public static string GetString(int c) => Android.App.Application.Context.GetString(c);
    }
}
