/*
 * Extension methods give data services and view models the cache held in App.Cache, which is read
 * again on every call rather than stored here.
 */
using Mobile.Core.ViewModels;
using Mobile.Core.Services;

namespace Mobile.Core.Caching
{
    public static class DataCacheExtensions
    {

        private static IDataCache Service => App.Cache;

        public static IDataCache DataCache(this IDataService dataService)
        {
            return Service;
        }

        public static IDataCache DataCache(this ViewModel viewModel)
        {
            return Service;
        }

    }
}
