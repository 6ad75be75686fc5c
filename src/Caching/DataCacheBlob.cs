using System;
using SQLite;

namespace Mobile.Core.Caching
{
    /// <summary>
    /// One cached value in the local SQLite store: Data is the value as JSON, TTL its lifetime in
    /// seconds from CreatedDate (0 or less: no expiry).
    /// </summary>
    [Table("DataCacheBlob")]
    public class DataCacheBlob
    {
        [PrimaryKey]
        public string BlobID { get; set; }
        public DateTime CreatedDate { get; set; }
        public long TTL { get; set; }
        public string Data { get; set; }
    }
}
