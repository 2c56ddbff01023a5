// Stand-in for the FFImageLoading cache kinds that CachedImage.CacheType takes (the pages set None).
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        None
    }
}
