using Mobile.Core.ViewModels;
using Mobile.Core.Services;

namespace Mobile.Core.Caching
{
    public static class DataCacheExtensions
    {

        private static readonly IDataCache Service = new DataCacheService();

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
