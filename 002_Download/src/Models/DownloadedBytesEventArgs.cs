namespace Download.Models
{
    /// <summary>
    /// Count is the size of this piece and equals Bytes.Length. DownloadedCount is the running sum
    /// of all pieces so far.
    /// </summary>
    public class DownloadedBytesEventArgs
    {
        public string Url { get; set; }

        /// <summary>
        /// 下载文件的总长度
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// 当前下载的长度
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// 已下载的长度
        /// </summary>
        public long DownloadedCount { get; set; }

        /// <summary>
        /// 本次下载数据
        /// </summary>
        public byte[] Bytes { get; set; }
    }
}
