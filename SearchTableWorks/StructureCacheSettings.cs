/*
 * Holds process-wide DBA cache options, set by the static constructor to full caching with limits
 * of Int64.MaxValue, and copies them onto a DBA in SetDbaCache; later changes reach only DBAs
 * configured afterwards.
 */
using System;
using Structure;

namespace SearchTableWorks
{
    /// <summary>
    /// Variables that control DBA caching during SearchTable creation.
    /// Defaults to maximum performance. Can be dicted by GUI settings.
    /// </summary>
    public static class StructureCacheSettings
    {
        static StructureCacheSettings()
        {
            UseCatalogueCache = true;
            ArticleCacheStrategy = DBA.CacheStrategy.Absolute;
            ItemCacheStrategy = DBA.CacheStrategy.Absolute;
            ItemCacheLimit = Int64.MaxValue;
            ArticleCacheLimit = Int64.MaxValue;
            FileCacheLimit = Int64.MaxValue;
        }

        public static bool UseCatalogueCache { get; set; }

        public static DBA.CacheStrategy ArticleCacheStrategy { get; set; }

        public static DBA.CacheStrategy ItemCacheStrategy { get; set; }

        public static Int64 ItemCacheLimit { get; set; }

        public static Int64 ArticleCacheLimit { get; set; }

        public static Int64 FileCacheLimit { get; set; }

        public static void SetDbaCache(DBA dba)
        {
            dba.UseCatalogueCache = UseCatalogueCache;
            dba.ArticleCacheStrategy = ArticleCacheStrategy;
            dba.ItemCacheStrategy = ItemCacheStrategy;
            dba.ItemCacheLimit = ItemCacheLimit;
            dba.ArticleCacheLimit = ArticleCacheLimit;
            // FileCacheLimit is set on the DBA type, not on dba, so this one assignment changes
            // the limit for every DBA instance at once.
            DBA.FileCacheLimit = FileCacheLimit;
        }
    }
}
