/*
 * Wraps the process-wide ASP.NET HttpRuntime.Cache in static helpers that read, insert and remove
 * entries by string key, so all callers share one store.
 */
using System;
using System.Web;
using System.Web.Caching;

namespace CALVADOR.FrameWork.Cache
{
    /// <summary>
    /// 数据缓存类
    /// </summary>
    public class DataCache
    {
        /// <summary>
        /// 获取数据缓存
        /// </summary>
        /// <param name="CacheKey">键</param>
        public static object GetCache(string CacheKey)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // Returns null when the key is absent or its entry has expired, so callers must check
            // before casting.
            return objCache[CacheKey];
        }

        /// <summary>
        /// 设置数据缓存
        /// </summary>
        public static void SetCache(string CacheKey, object objObject)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // Insert with only key and value replaces any entry under the same key and sets no
            // expiration.
            objCache.Insert(CacheKey, objObject);
        }

        /// <summary>
        /// 设置数据缓存
        /// </summary>
        public static void SetCache(string CacheKey, object objObject, DateTime absoluteExpiration, TimeSpan slidingExpiration)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            // The null means no cache dependency; the runtime rejects a real absolute time
            // combined with a nonzero sliding span.
            objCache.Insert(CacheKey, objObject, null, absoluteExpiration, slidingExpiration);
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        /// <param name="key"></param>
        public static void RemoveCache(string key)
        {
            System.Web.Caching.Cache objCache = HttpRuntime.Cache;
            objCache.Remove(key);
        }
    }
}
