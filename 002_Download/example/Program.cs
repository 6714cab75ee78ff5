/*
 * Downloads the file at the URL given first into the folder given second. It prints the size, each
 * progress report and the final total, then whether the download completed and where the file was
 * saved.
 */
using System;
using Download;

namespace DownloadExample
{
    /// <summary>
    /// 用法: DownloadExample.exe &lt;url&gt; &lt;保存目录&gt;
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            using (Downloader downloader = new Downloader(args[0], args[1]))
            {
                Console.WriteLine("FileSize " + downloader.FileSize);
                downloader.DownloadedBytes += (s, e) => Console.WriteLine("DownloadedBytes " + e.DownloadedCount + "/" + e.Total);
                downloader.DownloadComplete += (s, e) => Console.WriteLine("DownloadComplete " + e.Total);
                // Both handlers are attached before the download starts, so no report is missed;
                // Wait keeps Main, and the using block, open until the task ends.
                downloader.DownloadAsync().Wait();
                Console.WriteLine("IsComplete " + downloader.IsComplete);
                Console.WriteLine("FullName " + downloader.FullName);
            }
        }
    }
}
