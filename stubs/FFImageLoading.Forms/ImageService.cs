// Stand-in for FFImageLoading's ImageService, CacheType and LoadingPriority: the image cache is the
// renderer's side, so there is no cache entry to drop here.
using System.Threading.Tasks;
using FFImageLoading.Cache;

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar) => Task.CompletedTask;
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        All,
        None
    }
}

namespace FFImageLoading.Work
{
    public enum LoadingPriority
    {
        Highest
    }
}
