/*
 * Carries the finished download's Url and its total byte count.
 */
namespace Download.Models
{
    public class DownloadCompleteEventArgs
    {
        public string Url { get; set; }

        public long Total { get; set; }
    }
}
