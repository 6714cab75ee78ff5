namespace Download.Models
{
    /// <summary>
    /// Carries one piece from the worker task to the event. Count equals Bytes.Length.
    /// </summary>
    public class DownloadedModel
    {
        public string Url { get; set; }

        /// <summary>
        /// 文件总的长度
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// 当前下载的大小
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// 下载的数据
        /// </summary>
        public byte[] Bytes { get; set; }
    }
}
